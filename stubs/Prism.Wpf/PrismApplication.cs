// Stand-in for Prism.Unity's PrismApplication (Prism.Unity.Wpf): the WPF application that starts a
// Prism program on a Unity container. At start-up it builds the container and registers Prism's own
// services, lets the program register its types, builds the module catalog, maps the region adapters,
// makes the Shell (the main window, with its region manager), initialises the modules and finally
// calls OnInitialized, which shows the Shell unless the program does otherwise.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsPrefix("http://prismlibrary.com/", "prism")]

namespace Prism.Unity
{
   public abstract class PrismApplication : Application
   {
      private IContainerExtension _containerExtension;

      public IContainerProvider Container => _containerExtension;

      protected override void OnStartup(StartupEventArgs e)
      {
         base.OnStartup(e);
         Initialize();
      }

      protected virtual void Initialize()
      {
         _containerExtension = CreateContainerExtension();
         ViewModelLocationProvider.SetDefaultViewModelFactory(type => _containerExtension.Resolve(type));
         RegisterRequiredTypes(_containerExtension);
         RegisterTypes(_containerExtension);
         _containerExtension.RegisterInstance(typeof(IModuleCatalog), CreateModuleCatalog());
         ConfigureRegionAdapterMappings(_containerExtension.Resolve<RegionAdapterMappings>());

         var shell = CreateShell();
         if (shell != null)
         {
            RegionManager.SetRegionManager(shell, _containerExtension.Resolve<IRegionManager>());
            RegionManager.UpdateRegions();
            MainWindow = shell;
         }

         InitializeModules();
         OnInitialized();
      }

      protected virtual IContainerExtension CreateContainerExtension() => new UnityContainerExtension();

      /// <summary>
      /// Prism's services, one of each for the whole program. The event aggregator is made here, on
      /// the UI thread, so that ThreadOption.UIThread subscribers are called on it.
      /// </summary>
      protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
      {
         containerRegistry.RegisterInstance<IEventAggregator>(new EventAggregator());
         containerRegistry.RegisterSingleton<RegionAdapterMappings>();
         containerRegistry.RegisterSingleton<IRegionBehaviorFactory, RegionBehaviorFactory>();
         containerRegistry.RegisterSingleton<IRegionManager, RegionManager>();
         containerRegistry.RegisterSingleton<IModuleManager, ModuleManager>();
      }

      protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

      protected virtual IModuleCatalog CreateModuleCatalog() => new ModuleCatalog();

      /// <summary>The adapters for the controls the Shell and the views mark as regions.</summary>
      protected virtual void ConfigureRegionAdapterMappings(RegionAdapterMappings regionAdapterMappings)
      {
         if (regionAdapterMappings == null) return;
         regionAdapterMappings.RegisterMapping(typeof(Selector), _containerExtension.Resolve<SelectorRegionAdapter>());
         regionAdapterMappings.RegisterMapping(typeof(ItemsControl), _containerExtension.Resolve<ItemsControlRegionAdapter>());
         regionAdapterMappings.RegisterMapping(typeof(ContentControl), _containerExtension.Resolve<ContentControlRegionAdapter>());
      }

      protected abstract Window CreateShell();

      protected virtual void InitializeModules()
      {
         _containerExtension.Resolve<IModuleManager>().Run();
      }

      protected virtual void OnInitialized()
      {
         MainWindow?.Show();
      }
   }
}
