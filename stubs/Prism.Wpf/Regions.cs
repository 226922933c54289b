// Stand-in for Prism's regions (Prism.Regions in Prism.Wpf): named places in the Shell (and in the
// views put into it) that modules fill with views. An element marked with the RegionManager.RegionName
// attached property becomes a region of the region manager found on it or on an element above it,
// made by the region adapter mapped to the element's type.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media;

namespace Prism.Regions
{
   /// <summary>
   /// This stub's IRegion has only names, views and activation; Prism's IRegion also has named
   /// views with GetView, behaviors, a context, sort comparison and a navigation service, none of
   /// which exist here.
   /// </summary>
   public interface IRegion
   {
      string Name { get; set; }
      IRegionManager RegionManager { get; set; }
      IViewsCollection Views { get; }
      IViewsCollection ActiveViews { get; }
      IRegionManager Add(object view);
      void Remove(object view);
      void RemoveAll();
      void Activate(object view);
      void Deactivate(object view);
   }

   /// <summary>The views of a region, in the order they were added, with change notification.</summary>
   public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
   {
      bool Contains(object value);
   }

   internal sealed class ViewsCollection : ReadOnlyObservableCollection<object>, IViewsCollection
   {
      public ViewsCollection(ObservableCollection<object> list) : base(list) { }
   }

   /// <summary>
   /// A region in which each added view is active at once (an ItemsControl shows them all). The
   /// region hands its region manager on to each view it takes, so regions inside the view join the
   /// same manager.
   /// </summary>
   public class Region : IRegion
   {
      private readonly ObservableCollection<object> _views = new ObservableCollection<object>();
      private readonly ObservableCollection<object> _activeViews = new ObservableCollection<object>();

      public Region()
      {
         Views = new ViewsCollection(_views);
         ActiveViews = new ViewsCollection(_activeViews);
      }

      public string Name { get; set; }
      public IRegionManager RegionManager { get; set; }
      public IViewsCollection Views { get; }
      public IViewsCollection ActiveViews { get; }

      public virtual IRegionManager Add(object view)
      {
         if (view == null) throw new ArgumentNullException(nameof(view));
         if (_views.Contains(view))
            throw new InvalidOperationException($"The view is already in region {Name}.");
         if (view is DependencyObject element && Regions.RegionManager.GetRegionManager(element) == null && RegionManager != null)
            Regions.RegionManager.SetRegionManager(element, RegionManager);
         _views.Add(view);
         OnViewAdded(view);
         return RegionManager;
      }

      protected virtual void OnViewAdded(object view) => Activate(view);

      public virtual void Remove(object view)
      {
         if (!_views.Contains(view))
            throw new ArgumentException($"The view is not in region {Name}.", nameof(view));
         _activeViews.Remove(view);
         _views.Remove(view);
      }

      public void RemoveAll()
      {
         foreach (var view in _views.ToList())
            Remove(view);
      }

      public virtual void Activate(object view)
      {
         if (!_views.Contains(view))
            throw new ArgumentException($"The view is not in region {Name}.", nameof(view));
         if (!_activeViews.Contains(view))
            _activeViews.Add(view);
      }

      public virtual void Deactivate(object view) => _activeViews.Remove(view);
   }

   /// <summary>A region that shows one view at a time (a ContentControl or a Selector's selection).</summary>
   public class SingleActiveRegion : Region
   {
      protected override void OnViewAdded(object view)
      {
         if (!ActiveViews.Any()) Activate(view);
      }

      public override void Activate(object view)
      {
         foreach (var active in ActiveViews.Where(v => v != view).ToList())
            Deactivate(active);
         base.Activate(view);
      }

      public override void Remove(object view)
      {
         var wasActive = ActiveViews.Contains(view);
         base.Remove(view);
         if (wasActive && Views.Any()) Activate(Views.First());
      }
   }

   public interface IRegionCollection : IEnumerable<IRegion>
   {
      IRegion this[string regionName] { get; }
      bool ContainsRegionWithName(string regionName);
      void Add(IRegion region);
      bool Remove(string regionName);
   }

   /// <summary>
   /// Prism's IRegionManager also offers CreateRegionManager, AddToRegion, RegisterViewWithRegion
   /// and RequestNavigate; this stub gives only the region collection, so views can only be placed
   /// by calling Add on a region.
   /// </summary>
   public interface IRegionManager
   {
      IRegionCollection Regions { get; }
   }

   public class RegionManager : IRegionManager
   {
      private static readonly List<WeakReference<DependencyObject>> PendingTargets = new List<WeakReference<DependencyObject>>();

      public RegionManager(RegionAdapterMappings regionAdapterMappings)
      {
         AdapterMappings = regionAdapterMappings;
         Regions = new RegionCollection(this);
      }

      public RegionAdapterMappings AdapterMappings { get; }

      public IRegionCollection Regions { get; }

      #region Attached properties

      public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
         "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

      public static string GetRegionName(DependencyObject regionTarget) => (string)regionTarget.GetValue(RegionNameProperty);
      public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

      public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
         "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null, OnRegionManagerChanged));

      public static IRegionManager GetRegionManager(DependencyObject target) => (IRegionManager)target.GetValue(RegionManagerProperty);
      public static void SetRegionManager(DependencyObject target, IRegionManager value) => target.SetValue(RegionManagerProperty, value);

      private static void OnRegionNameChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
      {
         if (e.NewValue == null) return;
         lock (PendingTargets)
            PendingTargets.Add(new WeakReference<DependencyObject>(target));
         // An element that joins the tree under a region manager later becomes a region when it loads.
         if (target is FrameworkElement element)
            element.Loaded += (s, a) => UpdateRegions();
         UpdateRegions();
      }

      private static void OnRegionManagerChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
      {
         if (e.NewValue != null) UpdateRegions();
      }

      #endregion

      /// <summary>
      /// Makes a region of every marked element that now has a region manager on itself or above it
      /// in the element tree; the others wait for a later call.
      /// </summary>
      public static void UpdateRegions()
      {
         List<DependencyObject> targets;
         lock (PendingTargets)
         {
            PendingTargets.RemoveAll(r => !r.TryGetTarget(out _));
            targets = PendingTargets.Select(r => r.TryGetTarget(out var t) ? t : null).Where(t => t != null).ToList();
         }
         // An element is only looked at on its own thread; the others wait for a call there.
         foreach (var target in targets.Where(t => t.CheckAccess()))
         {
            if (!(FindRegionManager(target) is RegionManager manager)) continue;
            lock (PendingTargets)
               PendingTargets.RemoveAll(r => !r.TryGetTarget(out var t) || t == target);
            manager.CreateRegion(target, GetRegionName(target));
         }
      }

      private static IRegionManager FindRegionManager(DependencyObject element)
      {
         while (element != null)
         {
            var manager = GetRegionManager(element);
            if (manager != null) return manager;
            element = LogicalTreeHelper.GetParent(element)
                      ?? (element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : null);
         }
         return null;
      }

      private void CreateRegion(DependencyObject target, string regionName)
      {
         if (AdapterMappings == null)
            throw new InvalidOperationException($"No region adapter mappings to make region {regionName} with.");
         var region = AdapterMappings.GetMapping(target.GetType()).Initialize(target, regionName);
         Regions.Add(region);
      }

      private sealed class RegionCollection : IRegionCollection
      {
         private readonly RegionManager _manager;
         private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();

         public RegionCollection(RegionManager manager) { _manager = manager; }

         public IRegion this[string regionName]
         {
            get
            {
               UpdateRegions();
               lock (_regions)
               {
                  if (_regions.TryGetValue(regionName, out var region)) return region;
               }
               throw new KeyNotFoundException($"The region manager does not contain the region {regionName}.");
            }
         }

         public bool ContainsRegionWithName(string regionName)
         {
            UpdateRegions();
            lock (_regions) return _regions.ContainsKey(regionName);
         }

         public void Add(IRegion region)
         {
            if (region.Name == null) throw new InvalidOperationException("A region needs a name to join a region manager.");
            lock (_regions)
            {
               if (_regions.ContainsKey(region.Name))
                  throw new ArgumentException($"Region {region.Name} is already registered in the region manager.");
               _regions.Add(region.Name, region);
            }
            region.RegionManager = _manager;
         }

         public bool Remove(string regionName)
         {
            IRegion region;
            lock (_regions)
            {
               if (!_regions.TryGetValue(regionName, out region)) return false;
               _regions.Remove(regionName);
            }
            region.RegionManager = null;
            return true;
         }

         public IEnumerator<IRegion> GetEnumerator()
         {
            UpdateRegions();
            lock (_regions) return _regions.Values.ToList().GetEnumerator();
         }

         System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
      }
   }
}
