// Stand-in for PrismExtensions' WindowRegionAdapter: a Prism region adapter for a Window region in
// which each view added to the region is shown in a window of its own (owned by the region's window,
// styled by WindowStyle). Closing that window takes the view out of the region; taking the view out
// closes its window; activating the view brings its window forward.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Interop;
using Prism.Regions;

namespace PrismExtensions
{
   public class WindowRegionAdapter : RegionAdapterBase<Window>
   {
      public WindowRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory) { }

      /// <summary>The style of the windows made for the views (a view that is itself a Window keeps its own).</summary>
      public Style WindowStyle { get; set; }

      protected override IRegion CreateRegion() => new Region();

      protected override void Adapt(IRegion region, Window regionTarget)
      {
         var windows = new Dictionary<object, Window>();

         region.Views.CollectionChanged += (s, e) =>
         {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
               foreach (var view in windows.Keys.Where(v => !region.Views.Contains(v)).ToList())
                  CloseWindow(windows, view);
            }
            foreach (var view in e.OldItems?.Cast<object>() ?? Enumerable.Empty<object>())
               CloseWindow(windows, view);
            foreach (var view in e.NewItems?.Cast<object>() ?? Enumerable.Empty<object>())
               ShowWindow(windows, region, regionTarget, view);
         };

         region.ActiveViews.CollectionChanged += (s, e) =>
         {
            foreach (var view in e.NewItems?.Cast<object>() ?? Enumerable.Empty<object>())
            {
               if (windows.TryGetValue(view, out var window)) window.Activate();
            }
         };
      }

      private void ShowWindow(Dictionary<object, Window> windows, IRegion region, Window owner, object view)
      {
         var window = view as Window ?? new Window { Content = view, Style = WindowStyle };
         // A window can only be owned by a window that has been shown.
         if (window != owner && new WindowInteropHelper(owner).Handle != IntPtr.Zero)
            window.Owner = owner;
         windows[view] = window;
         window.Closed += (s, e) =>
         {
            windows.Remove(view);
            if (region.Views.Contains(view)) region.Remove(view);
         };
         window.Show();
      }

      private static void CloseWindow(Dictionary<object, Window> windows, object view)
      {
         if (!windows.Remove(view, out var window)) return;
         window.Close();
      }
   }
}
