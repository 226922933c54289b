// Stand-in for Prism's region adapters, their mappings and region behaviors (Prism.Regions in
// Prism.Wpf): an adapter makes a region for one kind of control and keeps the control showing the
// region's views; the mappings pick the adapter by the control's type (or its nearest base type).
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Prism.Ioc;

namespace Prism.Regions
{
   /// <summary>Something attached to each region an adapter makes (keyed, built through the container).</summary>
   public interface IRegionBehavior
   {
      IRegion Region { get; set; }
      void Attach();
   }

   public interface IRegionBehaviorFactory : IEnumerable<string>
   {
      void AddIfMissing(string behaviorKey, Type behaviorType);
      bool ContainsKey(string behaviorKey);
      IRegionBehavior CreateFromKey(string key);
   }

   public class RegionBehaviorFactory : IRegionBehaviorFactory
   {
      private readonly IContainerProvider _container;
      private readonly Dictionary<string, Type> _behaviors = new Dictionary<string, Type>();

      public RegionBehaviorFactory(IContainerExtension container) { _container = container; }

      public void AddIfMissing(string behaviorKey, Type behaviorType)
      {
         if (!typeof(IRegionBehavior).IsAssignableFrom(behaviorType))
            throw new ArgumentException($"{behaviorType.Name} is not an IRegionBehavior.", nameof(behaviorType));
         _behaviors.TryAdd(behaviorKey, behaviorType);
      }

      public bool ContainsKey(string behaviorKey) => _behaviors.ContainsKey(behaviorKey);

      public IRegionBehavior CreateFromKey(string key) => (IRegionBehavior)_container.Resolve(_behaviors[key]);

      public IEnumerator<string> GetEnumerator() => _behaviors.Keys.ToList().GetEnumerator();
      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
   }

   public interface IRegionAdapter
   {
      IRegion Initialize(object regionTarget, string regionName);
   }

   public abstract class RegionAdapterBase<T> : IRegionAdapter where T : class
   {
      protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory)
      {
         RegionBehaviorFactory = regionBehaviorFactory;
      }

      protected IRegionBehaviorFactory RegionBehaviorFactory { get; }

      public IRegion Initialize(T regionTarget, string regionName)
      {
         if (regionTarget == null) throw new ArgumentNullException(nameof(regionTarget));
         var region = CreateRegion();
         region.Name = regionName ?? throw new ArgumentNullException(nameof(regionName));
         Adapt(region, regionTarget);
         // Each behavior is attached to the region directly and is never added to the region's
         // behavior collection. Prism adds each one to region.Behaviors under its key, skipping
         // keys that are already there.
         if (RegionBehaviorFactory != null)
         {
            foreach (var key in RegionBehaviorFactory)
            {
               var behavior = RegionBehaviorFactory.CreateFromKey(key);
               behavior.Region = region;
               behavior.Attach();
            }
         }
         return region;
      }

      IRegion IRegionAdapter.Initialize(object regionTarget, string regionName)
      {
         if (!(regionTarget is T target))
            throw new InvalidOperationException($"{GetType().Name} adapts {typeof(T).Name}, not {regionTarget?.GetType().Name}.");
         return Initialize(target, regionName);
      }

      protected abstract void Adapt(IRegion region, T regionTarget);
      protected abstract IRegion CreateRegion();
   }

   public class RegionAdapterMappings
   {
      private readonly Dictionary<Type, IRegionAdapter> _mappings = new Dictionary<Type, IRegionAdapter>();

      public void RegisterMapping(Type controlType, IRegionAdapter adapter)
      {
         if (controlType == null) throw new ArgumentNullException(nameof(controlType));
         if (adapter == null) throw new ArgumentNullException(nameof(adapter));
         if (_mappings.ContainsKey(controlType))
            throw new InvalidOperationException($"A region adapter for {controlType.Name} is already registered.");
         _mappings.Add(controlType, adapter);
      }

      /// <summary>The adapter of the control's type, else of its nearest base type.</summary>
      public IRegionAdapter GetMapping(Type controlType)
      {
         for (var type = controlType; type != null; type = type.BaseType)
         {
            if (_mappings.TryGetValue(type, out var adapter)) return adapter;
         }
         throw new KeyNotFoundException($"No region adapter is registered for {controlType.Name}.");
      }
   }

   /// <summary>Shows the region's one active view as the ContentControl's content.</summary>
   public class ContentControlRegionAdapter : RegionAdapterBase<ContentControl>
   {
      public ContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory) { }

      protected override void Adapt(IRegion region, ContentControl regionTarget)
      {
         if (regionTarget.Content != null)
            throw new InvalidOperationException($"The ContentControl of region {region.Name} already has content.");
         // Adding a view does not activate it here, so the content stays empty until something
         // activates a view. Prism's ContentControlRegionAdapter activates the first view added
         // while no view is active.
         region.ActiveViews.CollectionChanged += (s, e) => regionTarget.Content = region.ActiveViews.FirstOrDefault();
      }

      protected override IRegion CreateRegion() => new SingleActiveRegion();
   }

   /// <summary>Shows every view of the region as the ItemsControl's items.</summary>
   public class ItemsControlRegionAdapter : RegionAdapterBase<ItemsControl>
   {
      public ItemsControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory) { }

      protected override void Adapt(IRegion region, ItemsControl regionTarget) => ShowViewsAsItems(region, regionTarget);

      internal static void ShowViewsAsItems(IRegion region, ItemsControl regionTarget)
      {
         if (regionTarget.Items.Count > 0)
            throw new InvalidOperationException($"The {regionTarget.GetType().Name} of region {region.Name} already has items.");
         regionTarget.ItemsSource = region.Views;
      }

      /// <summary>
      /// Prism creates an AllActiveRegion for an ItemsControl, in which every view counts as
      /// active; this stub creates a plain Region instead.
      /// </summary>
      protected override IRegion CreateRegion() => new Region();
   }

   /// <summary>Shows the region's views as the Selector's items, its selection being the active view.</summary>
   public class SelectorRegionAdapter : RegionAdapterBase<Selector>
   {
      public SelectorRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory) { }

      protected override void Adapt(IRegion region, Selector regionTarget)
      {
         ItemsControlRegionAdapter.ShowViewsAsItems(region, regionTarget);
         region.ActiveViews.CollectionChanged += (s, e) =>
         {
            var active = region.ActiveViews.FirstOrDefault();
            if (regionTarget.SelectedItem != active) regionTarget.SelectedItem = active;
         };
         regionTarget.SelectionChanged += (s, e) =>
         {
            if (e.OriginalSource != regionTarget) return;
            if (regionTarget.SelectedItem != null && region.Views.Contains(regionTarget.SelectedItem))
               region.Activate(regionTarget.SelectedItem);
         };
      }

      protected override IRegion CreateRegion() => new SingleActiveRegion();
   }
}
