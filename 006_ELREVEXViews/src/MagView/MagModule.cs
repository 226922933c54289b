/*
 * Prism module whose only work happens on initialization: it resolves the mag presenter from the
 * Unity container, runs it, and places the presenter's view in the region named "MagRegion".
 * RegisterTypes adds nothing.
 */
using Prism.Modularity;
using Prism.Regions;
using Unity;

namespace ELREVEX.Views.MagView
{
	public class MagModule : IModule
	{
		public MagModule
		(
			IUnityContainer container,
			IRegionManager regionManager
		)
		{
			Container     = container;
			RegionManager = regionManager;
		}

		public IUnityContainer  Container     { get; private set; }
		public IRegionManager RegionManager { get; private set; }

		public void RegisterTypes
			(
				Prism.Ioc.IContainerRegistry containerRegistry
			)
		{
		}

		public void OnInitialized
			(
				Prism.Ioc.IContainerProvider containerProvider
			)
		{
		AddViews();
		}

		void AddViews()
		{
			IMagPresenter  magPresenter = Container.Resolve<IMagPresenter>();

			magPresenter.Run();
			RegionManager.Regions[ "MagRegion" ].Add( magPresenter.View );
		}
	}
}
