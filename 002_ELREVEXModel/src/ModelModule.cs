/*
 * Wires the model layer into the Unity container of a Prism application: RegisterTypes maps each
 * model interface to its implementation, mostly as shared singletons, and OnInitialized then
 * resolves ModelController and starts it. Prism calls RegisterTypes before OnInitialized, so every
 * mapping exists by the time the controller is built. The first two types go through the Prism
 * registry and the rest through the injected IUnityContainer, and the ILayback step needs both
 * handles to reach the same container.
 */
using System;
using System.Diagnostics;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using Prism.Ioc;
using Prism.Modularity;
using Unity;
using Unity.Lifetime;

namespace ELREVEX.Model;

public class ModelModule : IModule
{
    /// <summary>
    /// Used for named registrations, lifetime managers and resolving, which go straight to Unity.
    /// </summary>
    private readonly IUnityContainer _container;
    public Dictionary<int, MarkerGroup>? MarkerGroupList;

    public ModelModule(IUnityContainer container)
    {
        _container = container;
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // No lifetime is given, so each resolve gets its own stopwatch.
        containerRegistry.Register<IStopwatch, MyStopwatch>();

        containerRegistry.Register<ILayback, Layback>();
        // Resolving here only works because the registration just above is already visible through
        // _container; that one object is then stored under "Main", so resolving ILayback by "Main"
        // always returns it while unnamed resolves keep building new ones.
        var layback = _container.Resolve<ILayback>();
        _container.RegisterInstance("Main", layback, new ContainerControlledLifetimeManager());

        _container.RegisterSingleton<IMultiDeviceConnection, MultiDeviceConnection>();

        // Types with a ContainerControlledLifetimeManager are created on first resolve and shared
        // afterwards; entries without one, such as the data accumulators, ITimeline, IGeoPlotCache
        // and the guide line, survey line and target exporters, give a fresh object on every
        // resolve.
        _container.RegisterType<IAnalysis, Analysis.Analysis>(new ContainerControlledLifetimeManager());
        _container.RegisterType<ISeriesController, SeriesController>(new ContainerControlledLifetimeManager());
        _container.RegisterType<IBaseStation, BaseStation>(new ContainerControlledLifetimeManager());
        _container.RegisterType<IDataAccessController, DataAccessController>(new ContainerControlledLifetimeManager());
        _container.RegisterType<IDataAccumulatorGPSReading, DataAccumulatorGPSReading>();
        _container.RegisterType<IDataAccumulatorMagReading, DataAccumulatorMagReading>();
        _container.RegisterType<IDeviceConnection, Repeater>(new ContainerControlledLifetimeManager());
        _container.RegisterType<IExportController, Export.ExportController>(new ContainerControlledLifetimeManager());
        _container.RegisterType<IFishGPS, FishGPS>(new ContainerControlledLifetimeManager());
        _container.RegisterType<IGeoImageModel, GeoImageModel>();
        // Both IGeoImageModel mappings are transient, so the Background name only selects the
        // registration, not a shared object.
        _container.RegisterType<IGeoImageModel, GeoImageModel>(GeoImageTypes.Background.Name);
        _container.RegisterType<IGeoPlotCache, GeoPlotCache>();
        _container.RegisterType<IGPS, GPS>(new ContainerControlledLifetimeManager());
        _container.RegisterType<IGuideLine, GuideLine>(new ContainerControlledLifetimeManager());
        _container.RegisterType<IGuideLineExporter, Export.GuideGridExporter>();
        _container.RegisterType<ILaybackHistory, LaybackHistory>(new ContainerControlledLifetimeManager());
        _container.RegisterType<IMag, Model.Gradiometer>(new ContainerControlledLifetimeManager());
        _container.RegisterType<IMarker, Marker>(new ContainerControlledLifetimeManager());
        _container.RegisterType<Export.IMarkerExporter, Export.MarkerExporter>(new ContainerControlledLifetimeManager());
        _container.RegisterType<IMarkerGroup, MarkerGroup>(new ContainerControlledLifetimeManager());
        // Each GeoImageTypes name gets its own shared MultiGeoImageModel, and consumers must
        // resolve by that name to reach it.
        _container.RegisterType<IMultiGeoImageModel, MultiGeoImageModel>(GeoImageTypes.Background.Name, new ContainerControlledLifetimeManager());
        _container.RegisterType<IMultiGeoImageModel, MultiGeoImageModel>(GeoImageTypes.Field.Name, new ContainerControlledLifetimeManager());
        _container.RegisterType<IMultiGeoImageModel, MultiGeoImageModel>(GeoImageTypes.Gradient.Name, new ContainerControlledLifetimeManager());
        _container.RegisterType<IMultiGeoImageModel, MultiGeoImageModel>(GeoImageTypes.PartialGradient.Name, new ContainerControlledLifetimeManager());
        _container.RegisterType<IMultiGeoImageModel, MultiGeoImageModel>(GeoImageTypes.CustomSeries.Name, new ContainerControlledLifetimeManager());
        _container.RegisterType<IMultiPortSyncMonitor, MultiPortSyncMonitor>(new ContainerControlledLifetimeManager());
        _container.RegisterType<IPowerMonitor, PowerMonitor>(new ContainerControlledLifetimeManager());
        _container.RegisterType<IPrintStatus, PrintStatus>(new ContainerControlledLifetimeManager());
        // Registered only under this name, so consumers must ask for "MagSamplingDetector".
        _container.RegisterType<ISamplingDetector, MagSamplingDetector>("MagSamplingDetector", new ContainerControlledLifetimeManager());
        _container.RegisterType<ISurvey, Survey>(new ContainerControlledLifetimeManager());
        _container.RegisterType<ISurveyController, SurveyController>(new ContainerControlledLifetimeManager());
        _container.RegisterType<Export.ISurveyExporter, Export.Survey.SurveyCsvExporter>(new ContainerControlledLifetimeManager());
        _container.RegisterType<ISurveyLine, SurveyLine>(new ContainerControlledLifetimeManager());
        _container.RegisterType<Export.ISurveyLineExporter, Export.SurveyLineExporter>();
        _container.RegisterType<ISyncMaster, SyncMaster>(new ContainerControlledLifetimeManager());
        _container.RegisterType<ITarget, Target>(new ContainerControlledLifetimeManager());
        _container.RegisterType<Export.ITargetExporter, Export.TargetCsvExporter>();
        _container.RegisterType<ITimeline, Timeline>();
        _container.RegisterType<ITransceiver, Transceiver>(new ContainerControlledLifetimeManager());
        _container.RegisterType<IUtmZoneMaster, UtmZoneMaster>(new ContainerControlledLifetimeManager());
    }

    public void OnInitialized(IContainerProvider containerProvider)
    {
        // Resolves the concrete class through Unity, so its dependencies come from the
        // registrations above.
        var modelController = _container.Resolve<ModelController>();
        modelController.Run();
    }
}

/// <summary>
/// Forwards each IStopwatch member to the inherited Stopwatch member; a new instance is not running
/// until Restart is called.
/// </summary>
internal class MyStopwatch : Stopwatch, IStopwatch
{
    // Need to explicitly declare members from Stopwatch being
    //  used in the Interface since Stopwatch
    //  does not explicitly implement `IStopwatch`
    long IStopwatch.ElapsedTicks => ElapsedTicks;

    void IStopwatch.Restart()
    {
        Restart();
    }

    TimeSpan IStopwatch.Elapsed => Elapsed;
}
