/*
 * Keeps the Unity container it is given; Run, which is called when the parsing module initializes,
 * does nothing.
 */
using Unity;

namespace ELREVEX.Parsing
{
    public class ModuleController
    {
        public ModuleController(IUnityContainer container)
        {
            Container = container;
        }

        private IUnityContainer Container { get; set; }

        public void Run()
        {
        }
    }
}
