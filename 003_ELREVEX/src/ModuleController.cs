/*
 * Keeps the injected Unity container; Run does no work.
 */
using Unity;

namespace ELREVEX.SerialCom
{
	public class ModuleController
	{
		private IUnityContainer Container { get; set; }

		public ModuleController(IUnityContainer container)
		{
			Container = container;
		}

		public void Run()
		{
		}
	}
}
