/*
 * Registers the application's views, presentation models, dialogs and view models in the Unity
 * container, then places the first views into named Prism regions. Prism calls RegisterTypes
 * first, which fills the injected Unity container through several private helpers and does not use
 * the registry it is given. OnInitialized then resolves and configures the menu, log table, mag
 * terminal, marker list, survey line list and plot views, adds them to their regions, and starts
 * ViewModuleController. The plots are built in a fixed order so the overview plot shares the now
 * plot's view selection model and the split plot holds the selected and now plots.
 */
#region Namespaces

using ELREVEX.DebugTools.SerialPortMonitor;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Model;
using ELREVEX.Views.Analysis;
using ELREVEX.Views.Attitude;
using ELREVEX.Views.BaseStationDataReview;
using ELREVEX.Views.Dialogs;
using ELREVEX.Views.Dialogs.MagArrayConfigurator;
using ELREVEX.Views.Dialogs.MagReadingImport;
using ELREVEX.Views.Dialogs.MainAltSelectDialog;
using ELREVEX.Views.Dialogs.SendDiagnostics;
using ELREVEX.Views.Dialogs.SerialPortSelect;
using ELREVEX.Views.Dialogs.SetPressureSensor;
using ELREVEX.Views.Error;
using ELREVEX.Views.ExportLog;
using ELREVEX.Views.FirmwareFlasher;
using ELREVEX.Views.GPS;
using ELREVEX.Views.GPS.DownloadGeoImage;
using ELREVEX.Views.GPS.GeoPlot;
using ELREVEX.Views.GPS.GPSPanel;
using ELREVEX.Views.GPS.NavAssist;
using ELREVEX.Views.Import;
using ELREVEX.Views.LogTable;
using ELREVEX.Views.MagPlot;
using ELREVEX.Views.MagView;
using ELREVEX.Views.MarkerList;
using ELREVEX.Views.MarkerPlot;
using ELREVEX.Views.Menu;
using ELREVEX.Views.Overview;
using ELREVEX.Views.Preferences;
using ELREVEX.Views.Setup;
using ELREVEX.Views.Setup.SetupWizard;
using ELREVEX.Views.Setup.MagArrayConfigurator.MultiPortComposer;
using ELREVEX.Views.Shared;
using ELREVEX.Views.SplitPlot;
using ELREVEX.Views.SurveyLineList;
using ELREVEX.Views.TargetList;
using ELREVEX.Views.TimeScale;
using ELREVEX.Views.TimeView;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Unity;
using Unity.Lifetime;
using ELREVEX.Views.Layback;
using ELREVEX.Views.SeriesSelector;
using ELREVEX.Views.SensorSelector;

#endregion

namespace ELREVEX.Views {
  /// <summary>
  /// Prism module whose two interface methods register the view types and then build the initial
  /// screen layout.
  /// </summary>
  public class ViewModule : IModule {
    #region Fields

    /// <summary>
    /// All registrations and resolves in this module go through this container directly, so they
    /// can be resolved from it by other code.
    /// </summary>
    private readonly IUnityContainer _container;
    private readonly IRegionManager _regionManager;
    private readonly IMag _mag;

    #endregion

    #region Properties

    public ILicence Licence { get; }

    #endregion

    #region Constructor

    public ViewModule(IUnityContainer container, IRegionManager regionManager, ILicence licence) {
      _container = container;
      _regionManager = regionManager;
      // IMag is resolved during construction, so it must already be registered in the container
      // before Prism creates this module.
      _mag = container.Resolve<IMag>();
      Licence = licence;
    }

    #endregion

    #region IModule Interface

    /// <summary>
    /// Order matters: RegisterInstances resolves ISensorSelectorPresentationModel, which only gets
    /// its mapping in RegisterTypes, so calling RegisterInstances first would leave the interface
    /// unmapped and the resolve would fail.
    /// </summary>
    public void RegisterTypes(IContainerRegistry containerRegistry) {
      RegisterTypes();
      RegisterGPSTypes();
      RegisterInstances();
      RegisterDialogs();
      RegisterViewModels();
      RegisterMagArrayTypes();
    }

    /// <summary>
    /// Views are added to their regions before the controller runs, so Run starts with the menu,
    /// log, terminal, list and plot views already in place.
    /// </summary>
    public void OnInitialized(IContainerProvider containerProvider) {
      AddViews();
      containerProvider.Resolve<ViewModuleController>().Run();
    }

    #endregion

    #region Private Functions

    private void RegisterInstances() {
      // configure this singleton instance here, rather than in the regular registration
      // section, because it may get resolved earlier in the program, and this will apply the
      // correct settings when it gets created
      ISensorSelectorPresentationModel currentSeriesSelector =
        _container.Resolve<ISensorSelectorPresentationModel>();
      // The resolve above builds a new object, because the mapping made in RegisterTypes has no
      // lifetime manager; only this named copy gets the name.
      currentSeriesSelector.Name = "Current";
      // Registering the configured object under "Current" with a container-controlled lifetime
      // makes every resolve by that name return this same instance, while unnamed resolves still
      // create fresh selectors.
      _container.RegisterInstance("Current", currentSeriesSelector,
        new ContainerControlledLifetimeManager());
    }

    private void RegisterTypes() {
      _container.RegisterType<IMagPresenter, MagPresenter>();
      _container.RegisterType<IMagView, MainMagPanel>();
      _container.RegisterType<IAttitudeView, AttitudeWindow>();
      _container.RegisterType<IAttitudePresentationModel, AttitudePresentationModel>();
      _container.RegisterType<IMenuPresentationModel, MenuPresentationModel>();
      _container.RegisterType<IMenuView, MenuButtonPanel>();
      
      // Each name has its own container-controlled registration, so "BaseStation", "Now" and the
      // unnamed default are three separate singletons that never share state.
      _container.RegisterType<IViewSelectionModel, ViewSelectionModel>("BaseStation", new ContainerControlledLifetimeManager());
      _container.RegisterType<IViewSelectionModel, ViewSelectionModel>("Now", new ContainerControlledLifetimeManager());
      _container.RegisterType<IViewSelectionModel, ViewSelectionModel>(new ContainerControlledLifetimeManager());

      _container.RegisterType<ISerialPortSelectorPresentationModel, SerialPortSelectorPresentationModel>();
      // The three selector views are told apart only by name and there is no unnamed mapping, so
      // callers must ask for "UserControl", "RepeaterControl" or "WideControl".
      _container.RegisterType<ISerialPortSelector, SerialPortSelectView>("UserControl");
      _container.RegisterType<ISerialPortSelector, RepeaterPortSelectorView>("RepeaterControl");
      _container.RegisterType<ISerialPortSelector, SerialPortSelectorWide>("WideControl");

      _container.RegisterType<ISensorSelectorPresentationModel, SensorSelectorPresentationModel>();

      _container.RegisterType<ITimeViewPresentationModel, TimeViewPresentationModel>();
      _container.RegisterType<ITimeViewWindow, TimeViewWindow>();

      _container.RegisterType<IOverviewPresentationModel, OverviewPresentationModel>();
      _container.RegisterType<IOverviewView, OverviewView>();

      _container.RegisterType<IMagPlotPresentationModel, SelectedPlotPresentationModel>();
      _container.RegisterType<IMagPlotView, MagPlotView>();
      _container.RegisterType<IBaseStationMagPlotView, BaseStationMagPlotView>();
      _container.RegisterType<INowMagPlotPresentationModel, NowMagPlotPresentationModel>();
      // A single split plot instance is kept, so the object BuildPlotViews initialises is the one
      // later resolves receive.
      _container.RegisterType<ISplitPlotPresentationModel, SplitPlotPresentationModel>(new ContainerControlledLifetimeManager());
      _container.RegisterType<ISplitPlotView, SplitPlotView>();
      _container.RegisterType<IBaseStationMagPlotPresentationModel, BaseStationMagPlotPresentationModel>();

      // The default series selector is a singleton, but the "BaseStation" registration has no
      // lifetime manager, so each resolve by that name builds a new
      // BaseStationSeriesSelectorPresentationModel.
      _container.RegisterType<ISeriesSelectorPresentationModel, SeriesSelectorPresentationModel>(new ContainerControlledLifetimeManager());
      _container.RegisterType<ISeriesSelectorPresentationModel, BaseStationSeriesSelectorPresentationModel>("BaseStation");
      _container.RegisterType<ISeriesSelectorView, SeriesSelectorView>();
      _container.RegisterType<IMagPlotControlLayer, MagPlotControlLayer>();
      _container.RegisterType<IBaseStationMagPlotControlLayer, BaseStationMagPlotControlLayer>();

      _container.RegisterType<IMagGraphPresentationModel, MagGraphPresentationModel>();
      _container.RegisterType<IMagGraphView, MagGraphView>();

      _container.RegisterType<IMarkerPlotPresentationModel, MarkerPlotPresentationModel>();
      _container.RegisterType<IMarkerPlotView, MarkerPlotView>();

      _container.RegisterType<ITimelineViewPresentationModel, TimelineViewPresentationModel>();
      _container.RegisterType<ITimelineView, TimelineView>();

      _container.RegisterType<IMagLogTablePresentationModel, MagLogTablePresentationModel>();
      _container.RegisterType<IMagLogTableView, MagLogTableView>();

      _container.RegisterType<ISurveyLineListPresentationModel, SurveyLineListPresentationModel>();
      _container.RegisterType<ITargetListPresentationModel, TargetListPresentationModel>();
      _container.RegisterType<ISurveyLineListView, SurveyLineListView>();
      _container.RegisterType<ITargetListView, TargetListView>();

      _container.RegisterType<IMagStatusPresentationModel, MagStatusPresentationModel>();
      _container.RegisterType<IMagStatusView, MagStatusView2>();

      _container.RegisterType<IBaseStationReviewView, BaseStationReviewWindow>();
      _container.RegisterType<IBaseStationReviewPresentationModel, BaseStationReviewPresentationModel>();

      _container.RegisterType<IMagReadingImportView, MagReadingImportView>();
      _container.RegisterType<MagReadingImportViewModel>();

      // One singleton import view is kept per file type name plus the unnamed one below; with two
      // file types, for example, the container can hold three separate FileImportView instances.
      foreach (string fileType in FileImportProgressEventArgs.FileTypes) {
        _container.RegisterType<IFileImportView, FileImportView>(fileType, new ContainerControlledLifetimeManager());
      }
      _container.RegisterType<IFileImportView, FileImportView>(new ContainerControlledLifetimeManager());

      // Setup, setup view and error monitor types are singletons, so the view AddViews assigns to
      // the setup presentation model stays attached for later resolves.
      _container.RegisterType<ISetupPresentationModel, SetupPresentationModel>(new ContainerControlledLifetimeManager());
      _container.RegisterType<ISetupView, SetupWizardView>(new ContainerControlledLifetimeManager());
      _container.RegisterType<IErrorMonitorView, ErrorMonitorView>(new ContainerControlledLifetimeManager());
      _container.RegisterType<IErrorMonitorPresentationModel, ErrorMonitorPresentationModel>(new ContainerControlledLifetimeManager());
      _container.RegisterType<IErrorNotificationView, WarningBadgeView>();

      _container.RegisterType<ISendDiagnosticsView, SendDiagnosticsView>();
      _container.RegisterType<Settings.ISettingsWindow, Settings.SettingsWindow>();

      // UTM projection is transient; each resolve of IProjection gets a new ProjectionUtm.
      _container.RegisterType<IProjection, ProjectionUtm>();
      _container.RegisterType<IFirmwareFlasherPresentationModel, FirmwareFlasherPresentationModel>();
      _container.RegisterType<IFirmwareFlasherView, FirmwareFlasherView>();
      _container.RegisterType<IMarkerListView, MarkerListView>();

      _container.RegisterType<MainAltSelect>();

      // One UniversalImportViewModel is kept; when the view model locator resolves through this
      // container, every import wizard page mapped in RegisterViewModels binds to this same object
      // and so shares its state.
      _container.RegisterSingleton<UniversalImportViewModel>();

      // The composer window is kept as one instance, so reopening it returns the same window
      // object.
      _container.RegisterType<MultiPortComposerWindow>(new ContainerControlledLifetimeManager());

      // The guide grid factories and controllers are each registered as a singleton mapped from
      // its interface.
      _container.RegisterSingleton<IGuideGridDialogFactory, GuideGridDialogFactory>();
      _container.RegisterSingleton<IGuideGridAvatarController, GuideGridAvatarController>();
      _container.RegisterSingleton<IGuideGridEditSessionFactory, GuideGridEditSessionFactory>();
      _container.RegisterSingleton<IGuideGridDialogController, GuideGridDialogController>();
    }

    /// <summary>
    /// Dialog types and their view models are registered without a lifetime manager, so each
    /// resolve yields a new dialog.
    /// </summary>
    private void RegisterDialogs() {
      _container.RegisterType<ISetPressureSensorDialogVM, SetPressureSensorDialogVM>();
      _container.RegisterType<ISetPressureSensorDialog, SetPressureSensorDialog>();
      _container.RegisterType<IExportLogView, SurveyExportView>();
      _container.RegisterType<SurveyExportViewModel>();
      _container.RegisterType<IAnalysisDialog, AnalysisDialog>();
      _container.RegisterType<IAnalysisPresentationModel, AnalysisPresentationModel>();
      _container.RegisterType<IPreferencesDialogPresentationModel, PreferencesDialogPresentationModel>();
      _container.RegisterType<IPreferencesDialogView, PreferencesDialogView>();
    }

    /// <summary>
    /// Maps view types to the view model types Prism's view model locator should attach;
    /// registrations with a lambda resolve the view model from the container each time a view is
    /// wired.
    /// </summary>
    private void RegisterViewModels() {
      ViewModelLocationProvider.Register<MagReadingImportView, MagReadingImportViewModel>();
      ViewModelLocationProvider.Register<Import.Wizard.UniversalImportWizardWindow, UniversalImportViewModel>();
      ViewModelLocationProvider.Register<Import.FileSelectPage, UniversalImportViewModel>();
      ViewModelLocationProvider.Register<Import.RowSelectPage, UniversalImportViewModel>();
      ViewModelLocationProvider.Register<Import.MappingPage, UniversalImportViewModel>();
      ViewModelLocationProvider.Register<Import.FilterAndAdjustmentsPage, UniversalImportViewModel>();
      ViewModelLocationProvider.Register<Import.PresetPicker, UniversalImportViewModel>();
      ViewModelLocationProvider.Register<Import.DateTimeMappingPage, UniversalImportViewModel>();
      ViewModelLocationProvider.Register<Import.MagReadingMappingPage, UniversalImportViewModel>();

      _container.RegisterType<IChangeMarkerView, ChangeMarkerView>();
      ViewModelLocationProvider.Register<ChangeMarkerView, ChangeMarkerViewModel>();

      _container.RegisterType<IChangeSurveyLineView, ChangeSurveyLineView>();
      ViewModelLocationProvider.Register<ChangeSurveyLineView, ChangeSurveyLineViewModel>();

      _container.RegisterType<ILineSplitterDialog, LineSplitterDialog>();
      ViewModelLocationProvider.Register<LineSplitterDialog, LineSplitterViewModel>();

      _container.RegisterType<IChangeTargetView, ChangeTargetView>();
      ViewModelLocationProvider.Register<ChangeTargetView, ChangeTargetViewModel>();

      ViewModelLocationProvider.Register<MainAltSelect, MainAltimeterSelectVM>();

      ViewModelLocationProvider.Register<LaybackHistoryGrid>(() => _container.Resolve<LaybackHistoryVM>());

      ViewModelLocationProvider.Register<MultiPortComposerWindow>(() => _container.Resolve<MultiPortComposerVM>());
    }

    /// <summary>
    /// The GPS window and its presentation model are singletons, so every resolve returns the same
    /// window.
    /// </summary>
    private void RegisterGPSTypes() {
      _container.RegisterType<IGPSWindowPresentationModel, GPSWindowPresentationModel>(
        new ContainerControlledLifetimeManager());
      _container.RegisterType<IGPSWindowView, GPSWindowView>(new ContainerControlledLifetimeManager());

      _container.RegisterType<INavAssistPresentationModel, NavAssistPresentationModel>();
      _container.RegisterType<INavAssistView, NavAssistPanel>();

      _container.RegisterType<IGPSPanelPresentationModel, GPSPanelPresentationModel>();
      _container.RegisterType<IGPSPanelView, GPSPanelView2>();
      _container.RegisterType<IGeoPlotView, GeoPlotView>();

      _container.RegisterType<IMapMeasurement, MapMeasurement>(new ContainerControlledLifetimeManager());
      _container.RegisterType<IGeoPlotPresentationModel, GeoPlotPresentationModel>(new ContainerControlledLifetimeManager());

      // The projection context is produced by resolving the geo plot presentation model, so both
      // interfaces hand out the same singleton object.
      _container.RegisterFactory<IProjectionContext>(c => c.Resolve<IGeoPlotPresentationModel>());

      // This mapping has no lifetime manager, so IGeoPlotFileModel resolves to a newly built
      // GeoPlotPresentationModel rather than the singleton registered for
      // IGeoPlotPresentationModel.
      _container.RegisterType<IGeoPlotFileModel, GeoPlotPresentationModel>();
      _container.RegisterType<IGeoPlotControlPanelView, GeoPlotControlPanelView>();

      _container.RegisterType<IGeoImagePresentationModel, GeoImagePresentationModel>();
      _container.RegisterType<IDownloadGeoImageDialog, DownloadGeoImageDialog>();
    }

    private void RegisterMagArrayTypes() {
      // A single configurator view model is kept for the whole container.
      _container.RegisterSingleton<MagArrayConfiguratorViewModel>();
    }

    private void AddViews() {
      // Both types are singletons, so attaching the view here links the shared presentation model
      // to the shared setup view.
      _container.Resolve<ISetupPresentationModel>().View =
        _container.Resolve<ISetupView>();

      IMenuPresentationModel menu = _container.Resolve<IMenuPresentationModel>();
      // Each region name must exist in the shell; Prism's region collection throws when asked for
      // a name it does not hold.
      _regionManager.Regions["MenuRegion"].Add(menu.View);

      IMagLogTablePresentationModel magLogTable = _container.Resolve<IMagLogTablePresentationModel>();

      // The log table is switched to now mode before its view is placed in the log region.
      magLogTable.IsNowMode = true;
      _regionManager.Regions["LogRegion"].Add(magLogTable.View);

      // build this as a mag terminal
      ISerialPortMonitorPresentationModel magTerminal = _container.Resolve<ISerialPortMonitorPresentationModel>();
      // Configured as a mag device with two-way traffic before its view is shown.
      magTerminal.DeviceType = DeviceType.Mag;
      magTerminal.AllowTwoWay = true;
      _regionManager.Regions["MagTerminalRegion"].Add(magTerminal.View);


      // This mapping must be in place before the view is resolved below, because the locator
      // attaches the view model while the view is being built.
      ViewModelLocationProvider.Register<MarkerListView, MarkerListViewModel>();
      IMarkerListView markerList = _container.Resolve<IMarkerListView>();
      // The marker list view itself goes into the region, whereas the other entries add a
      // presentation model's View.
      _regionManager.Regions["MarkerRegion"].Add(markerList);

      ISurveyLineListPresentationModel surveyLineList = _container.Resolve<ISurveyLineListPresentationModel>();
      _regionManager.Regions["SurveyLineRegion"].Add(surveyLineList.View);

      BuildPlotViews(out ISplitPlotPresentationModel splitPlot, out IOverviewPresentationModel overviewPlot);

      // SelectedPlot and NowPlot are the models passed to InitializeView in BuildPlotViews, so
      // these regions show those same plots.
      _regionManager.Regions["SplitPlotRegion"].Add(splitPlot.View);
      _regionManager.Regions["SelectedPlotRegion"].Add(splitPlot.SelectedPlot.View);
      _regionManager.Regions["NowPlotRegion"].Add(splitPlot.NowPlot.View);
      _regionManager.Regions["OverviewPlotRegion"].Add(overviewPlot.View);
    }

    /// <summary>
    /// Builds the plots in dependency order: the now plot first, the overview using its view
    /// selection model, then the selected plot, and finally the split plot that takes both.
    /// </summary>
    private void BuildPlotViews(out ISplitPlotPresentationModel splitPlot,
      out IOverviewPresentationModel overviewPlot) {
      INowMagPlotPresentationModel nowPlot = _container.Resolve<INowMagPlotPresentationModel>();
      nowPlot.InitializeView();

      overviewPlot = _container.Resolve<IOverviewPresentationModel>();
      // The overview reads the now plot's ViewSelectionModel, so nowPlot must be initialised
      // before this call.
      overviewPlot.InitializeView(nowPlot.ViewSelectionModel);

      IMagPlotPresentationModel selectedPlot = _container.Resolve<IMagPlotPresentationModel>();
      selectedPlot.InitializeView();

      splitPlot = _container.Resolve<ISplitPlotPresentationModel>();
      // The split plot receives the already initialised selected and now plots, which AddViews
      // then reads back through its properties.
      splitPlot.InitializeView(selectedPlot, nowPlot);
    }

    #endregion
  }
}
