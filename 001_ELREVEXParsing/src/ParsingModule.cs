/*
 * Prism module for parsing: RegisterTypes maps IParser to Parser in the Unity container passed to
 * the constructor, and OnInitialized resolves a ModuleController and calls its Run.
 */
using Prism.Ioc;
using Prism.Modularity;
using Unity;

namespace ELREVEX.Parsing
{
    public class ParsingModule : IModule
    {
        public ParsingModule(IUnityContainer container)
        {
            _container = container;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            _container.Resolve<ModuleController>().Run();
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            _container.RegisterType<IParser, Parser>();
        }

        private IUnityContainer _container;
    }
}
