/*
 * Prism module that registers the data-access types in the injected Unity container and, on
 * initialization, resolves the shared DataAccessController and calls Run. Prism calls
 * RegisterTypes before OnInitialized, so the singleton registrations exist when Run is resolved.
 */
using ELREVEX.DataAccess.EFCore;
using ELREVEX.Infrastructure.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace ELREVEX.DataAccess
{
    public class DataAccessModule : IModule
    {
        private IUnityContainer _container;
        public DataAccessModule(IUnityContainer container)
        {
            this._container = container;
        }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            _container.Resolve<DataAccessController>().Run();
        }
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // An empty InjectionConstructor makes Unity build BOBDbContext with its parameterless
            // constructor, giving a new context on each resolve.
            _container.RegisterType<BOBDbContext>(new InjectionConstructor());
            // ContainerControlledLifetimeManager shares one storage instance per container, unlike
            // the marker and GPS storages, which are created anew on each resolve.
            _container.RegisterType<IMagStorage, MagStorage>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IMagReadingStorage, MagReadingStorage>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IMarkerStorage, MarkerStorage>();
            _container.RegisterType<IGPSStorage, GPSStorage>();
            // One controller: the one Run registers the database commands in is the one resolved
            // as IDataAccessController.
            _container.RegisterType<DataAccessController>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IDataAccessController, DataAccessController>();
        }
    }
}
