/*
 * Registers geodesy, licensing and device services in the Unity container, then loads application
 * settings and validates the licence once the module is initialized. The constructor first gives
 * the event aggregator to the static User, AppSettings and ConnectionSettingsBase.
 * InfrastructureModuleController runs the licence check against the container's single Licence
 * instance.
 */
using ELREVEX.Infrastructure.Device;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.Licensing;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Unity;

namespace ELREVEX.Infrastructure;

public class InfrastructureModule : IModule
{
    private IUnityContainer _container;

    public InfrastructureModule(IUnityContainer container, IEventAggregator eventAggregator)
    {
        _container = container;
        User.Initialize(eventAggregator);
        AppSettings.EventAggregator = eventAggregator;
        ConnectionSettingsBase.EventAggregator = eventAggregator;
    }

    public void OnInitialized(IContainerProvider containerProvider)
    {
        // Loading happens after the constructor has set AppSettings.EventAggregator.
        AppSettings.Load();
        _container.Resolve<InfrastructureModuleController>().Run();
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        _container.RegisterType<IGeoCalculator, GeoCalculatorVincenty>();
        _container.RegisterType<IUtmConvert, UtmConverterKarney>(TypeLifetime.ContainerControlled);
        // The converter is container-controlled, so the static UtmConvert holds the same instance
        // every later resolution returns.
        UtmConvert.UtmConverter = _container.Resolve<IUtmConvert>();
        // A single Licence instance is shared, so the instance Run validates is the one other code
        // resolves.
        _container.RegisterType<ILicence, Licence>(TypeLifetime.ContainerControlled);
        _container.RegisterType<IDeviceDescriptor, DeviceDescriptor>();
    }
}

public class InfrastructureModuleController
{
    public InfrastructureModuleController(IUnityContainer container)
    {
        Container = container;
    }

	private IUnityContainer Container { get; set; }

	public void Run()
	{
            var licenceService = Container.Resolve<ILicence>();
        string message = "";
        licenceService.Validate(ref message);
	}

}
