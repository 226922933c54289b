// Stand-in for Prism's modularity (Prism.Modularity): a catalog of module types that the module
// manager builds through the container, then asks each in turn to register its types and
// initialise.
using Prism.Ioc;

namespace Prism.Modularity
{
   public interface IModule
   {
      void RegisterTypes(IContainerRegistry containerRegistry);
      void OnInitialized(IContainerProvider containerProvider);
   }

   public enum InitializationMode { WhenAvailable, OnDemand }

   public class ModuleInfo
   {
      public ModuleInfo(Type moduleType)
      {
         ModuleType = moduleType;
         ModuleName = moduleType.Name;
      }

      public string ModuleName { get; set; }
      public Type ModuleType { get; }
      public InitializationMode InitializationMode { get; set; }
      public bool IsInitialized { get; set; }
   }

   public interface IModuleCatalog
   {
      IEnumerable<ModuleInfo> Modules { get; }
      IModuleCatalog AddModule(ModuleInfo moduleInfo);
      void Initialize();
   }

   public class ModuleCatalog : IModuleCatalog
   {
      private readonly List<ModuleInfo> _modules = new List<ModuleInfo>();

      public IEnumerable<ModuleInfo> Modules => _modules;

      public ModuleCatalog AddModule(Type moduleType)
      {
         if (_modules.Any(m => m.ModuleType == moduleType))
            throw new InvalidOperationException($"Module {moduleType.Name} is already in the catalog.");
         _modules.Add(new ModuleInfo(moduleType));
         return this;
      }

      IModuleCatalog IModuleCatalog.AddModule(ModuleInfo moduleInfo)
      {
         _modules.Add(moduleInfo);
         return this;
      }

      public virtual void Initialize() { }
   }

   public interface IModuleManager
   {
      void Run();
   }

   /// <summary>
   /// Builds each module of the catalog through the container, in catalog order, and lets it register
   /// its types; only when every module has registered are they initialised, in the same order, so a
   /// module may resolve what a later one registers.
   /// </summary>
   public class ModuleManager : IModuleManager
   {
      private readonly IModuleCatalog _catalog;
      private readonly IContainerExtension _container;

      public ModuleManager(IModuleCatalog catalog, IContainerExtension container)
      {
         _catalog = catalog;
         _container = container;
      }

      public void Run()
      {
         _catalog.Initialize();
         var modules = new List<(ModuleInfo Info, IModule Module)>();
         foreach (var info in _catalog.Modules.Where(m => m.InitializationMode == InitializationMode.WhenAvailable && !m.IsInitialized).ToList())
         {
            var module = (IModule)_container.Resolve(info.ModuleType);
            module.RegisterTypes(_container);
            modules.Add((info, module));
         }
         foreach (var (info, module) in modules)
         {
            module.OnInitialized(_container);
            info.IsInitialized = true;
         }
      }
   }
}
