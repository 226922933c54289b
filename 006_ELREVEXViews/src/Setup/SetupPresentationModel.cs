/*
 * Presentation model behind the setup screens. It gathers the mag, GPS, repeater, base station,
 * survey and sync services handed in by the container, copies the mag's structure into bindable
 * dependency properties, and drives survey creation. The constructor stores the services, attaches
 * itself to the view, then subscribes to aggregator events (delivered on the UI thread) and to
 * PropertyChanged of the mag, its connection and the GPS. Structure changes flow through
 * UpdateFromMagStructure into Protocol, Vehicle, port-count and GPS flags, and some of those
 * setters publish NewMagStructureSelected. CreateSurvey validates the input, runs the new-survey
 * command on a worker task behind a modal progress dialog, then checks the result.
 */
using ELREVEX.Infrastructure;
using ClickOnceHelpers = ELREVEX.Infrastructure.ClickOnceHelpers;
using ELREVEX.Infrastructure.Commands;
using static ELREVEX.Infrastructure.Commands.ModelCommands;
using static ELREVEX.Infrastructure.Commands.SurveyCommands;
using ELREVEX.Infrastructure.Device;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Views.GPS;
using ELREVEX.Views.MagView;
using ELREVEX.Views.Setup.SetupWizard;
using Prism.Events;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Unity;

namespace ELREVEX.Views.Setup
{
    /// <summary>
    /// Derives from DependencyObject so that its state can be bound as dependency properties. This
    /// ties every instance to the thread that created it, so its setters must run on that
    /// dispatcher thread.
    /// </summary>
    public class SetupPresentationModel : DependencyObject, ISetupPresentationModel, GPS.GPSWindow.IGPSLinkAvatarModel, ISyncSetupPresentationModel
    {
        /// <summary>
        /// Backing field for View. It is written only through the View setter, which also points
        /// the view's Model back at this instance.
        /// </summary>
        private ISetupView _view;
        /// <summary>
        /// A plain property, not a dependency property, so changing it raises no change
        /// notification. It starts as Protocols.Original and is overwritten whenever
        /// UpdateFromMagStructure receives a non-null structure.
        /// </summary>
        public Protocol Protocol { get; set; } = Protocols.Original;
        #region Construction

        public SetupPresentationModel(IUnityContainer container,
                                      IEventAggregator eventAggregator,
                                      ISyncMaster syncMaster,
                                      ITransceiver transceiver,
                                      ISetupView view,
                                      IDeviceConnection repeater,
                                      IMag mag,
                                      IGPS gps,
                                      IFishGPS fishGPS,
                                      ISurvey survey,
                                      ISurveyController surveryController,
                                      IMagStatusPresentationModel magStatusModel,
                                      Dialogs.SerialPortSelect.ISerialPortSelectorPresentationModel repeaterConfigModel,
                                      SensorSelector.ISensorSelectorPresentationModel magStructureEditorModel,
                                      IBaseStation baseStation,
                                      IViewSelectionModel vsm
                                      )
        {
            Container = container;
            EventAggregator = eventAggregator;

            ViewSelectionModel = vsm;

            SyncMaster = syncMaster;
            Transceiver = transceiver;
            Repeater = repeater;
            // Assigning Mag runs OnMagChanged, so the flags derived from the structure (Protocol,
            // Vehicle, ports, HasInternalGps, IsMagArray) are filled in here, during construction.
            Mag = mag;
            GPS = gps;
            FishGPS = fishGPS;
            Survey = survey;
            SurveyController = surveryController;

            // Two separate container resolutions: the one registered under "Current" and the
            // unnamed registration. NewStructureModel is the one that CanCreateSurvey and
            // CreateSurvey read.
            CurrentStructureModel = container.Resolve<SensorSelector.ISensorSelectorPresentationModel>("Current");
            NewStructureModel = container.Resolve<SensorSelector.ISensorSelectorPresentationModel>();
            NewSurvey = new SurveyVM();
            MagStatusModel = magStatusModel;
            RepeaterConfigModel = repeaterConfigModel;
            BaseStation = baseStation;

            // Set before SubscribeToEvents, because the event handlers call View.GPSDataPulse and
            // View.OnSurveyLoaded as soon as events arrive.
            View = view;

            // Must follow the assignment of Mag and GPS, since it dereferences Mag, Mag.Connection
            // and GPS to attach handlers.
            SubscribeToEvents();

            // Both controllers receive this instance after every service, view and subscription is
            // in place; only Layback is assigned after them.
            NavigationController = new NavigationController(this, eventAggregator, mag);
            TestSamplingController = new TestSamplingController(this, eventAggregator, mag);
            Layback = container.Resolve<ILayback>("Main");
        }

        /// <summary>
        /// Subscriptions attach to the Mag, Mag.Connection and GPS instances present at this
        /// moment. Setting those properties later does not move the handlers to the new instances.
        /// </summary>
        private void SubscribeToEvents()
        {
            // ThreadOption.UIThread makes Prism invoke these handlers on the UI thread. They write
            // dependency properties, which must be set on the thread that owns this object.
            EventAggregator.GetEvent<MagReadingReceivedEvent>().Subscribe(OnMagReadingReceived, ThreadOption.UIThread);
            EventAggregator.GetEvent<SerialPortReceivedDataEvent>().Subscribe(OnGPSDataReceived, ThreadOption.UIThread);
            EventAggregator.GetEvent<Infrastructure.Events.ReloadSurveyEvent>().Subscribe(OnReloadSurvey, ThreadOption.UIThread);

            Mag.PropertyChanged += Mag_PropertyChanged;
            Mag.Connection.PropertyChanged += Connection_PropertyChanged;
            // The GPS object itself is watched here, not GPS.Connection.
            // Connection_PropertyChanged reacts only to the "ConnectionStatus" and
            // "ConnectionName" property names, whichever object raises them.
            GPS.PropertyChanged += Connection_PropertyChanged;
        }

        #endregion


        #region Dependency Properties

        public bool IsFourPortTxcvr
        {
            get { return (bool)GetValue(IsFourPortTxcvrProperty); }
            set { SetValue(IsFourPortTxcvrProperty, value); }
        }
        public static readonly DependencyProperty IsFourPortTxcvrProperty =
          DependencyProperty.Register(nameof(IsFourPortTxcvr), typeof(bool), typeof(SetupPresentationModel), new PropertyMetadata(false));

        public ILayback Layback
        {
            get { return (ILayback)GetValue(LaybackProperty); }
            set { SetValue(LaybackProperty, value); }
        }
        public static readonly DependencyProperty LaybackProperty =
          DependencyProperty.Register(nameof(Layback), typeof(ILayback), typeof(SetupPresentationModel), new FrameworkPropertyMetadata(null, OnLaybackChanged));

        /// <summary>
        /// Standard pattern used for each property below: the static WPF callback casts the sender
        /// to this class and forwards to a protected virtual instance hook. WPF invokes the
        /// callback only when the effective value actually changes, so setting the same value again
        /// does nothing. Several of the hooks are empty and exist only for overriding.
        /// </summary>
        private static void OnLaybackChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetupPresentationModel t = (SetupPresentationModel)d;
            ILayback oldValue = (ILayback)e.OldValue;
            ILayback newValue = t.Layback;
            t.OnLaybackChanged(oldValue, newValue);
        }
        protected virtual void OnLaybackChanged(ILayback oldLayback, ILayback newLayback)
        {
        }
        public bool IsDebug { get; set; }

        public int MagReadingsCount
        {
            get { return (int)GetValue(MagReadingsCountProperty); }
            set { SetValue(MagReadingsCountProperty, value); }
        }
        public static readonly DependencyProperty MagReadingsCountProperty =
          DependencyProperty.Register(nameof(MagReadingsCount), typeof(int), typeof(SetupPresentationModel), new FrameworkPropertyMetadata(0, OnMagReadingsCountChanged));

        private static void OnMagReadingsCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetupPresentationModel t = (SetupPresentationModel)d;
            int oldValue = (int)e.OldValue;
            int newValue = t.MagReadingsCount;
            t.OnMagReadingsCountChanged(oldValue, newValue);
        }
        protected virtual void OnMagReadingsCountChanged(int oldMagReadingsCount, int newMagReadingsCount)
        {
        }

        public bool MagHasTwoPorts
        {
            get { return (bool)GetValue(MagHasTwoPortsProperty); }
            set { SetValue(MagHasTwoPortsProperty, value); }
        }
        public static readonly DependencyProperty MagHasTwoPortsProperty =
          DependencyProperty.Register(nameof(MagHasTwoPorts), typeof(bool), typeof(SetupPresentationModel), new FrameworkPropertyMetadata(false, OnMagHasTwoPortsChanged));

        private static void OnMagHasTwoPortsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetupPresentationModel t = (SetupPresentationModel)d;
            bool oldValue = (bool)e.OldValue;
            bool newValue = t.MagHasTwoPorts;
            t.OnMagHasTwoPortsChanged(oldValue, newValue);
        }
        /// <summary>
        /// Runs only when the two-port flag flips. Every subscriber receives this model in the
        /// event args and can read the updated flags from it.
        /// </summary>
        protected virtual void OnMagHasTwoPortsChanged(bool oldMagHasTwoPorts, bool newMagHasTwoPorts)
        {
            EventAggregator.GetEvent<Events.NewMagStructureSelected>().Publish(new Events.NewMagStructureSelectedArgs(this));
        }
        public bool IsMultiPortConnection
        {
            get { return (bool)GetValue(IsMultiPortConnectionProperty); }
            set { SetValue(IsMultiPortConnectionProperty, value); }
        }
        public static readonly DependencyProperty IsMultiPortConnectionProperty =
          DependencyProperty.Register(nameof(IsMultiPortConnection), typeof(bool), typeof(SetupPresentationModel), new PropertyMetadata(false));

        public bool HasAuv
        {
            get { return (bool)GetValue(HasAuvProperty); }
            set { SetValue(HasAuvProperty, value); }
        }
        public static readonly DependencyProperty HasAuvProperty =
          DependencyProperty.Register(nameof(HasAuv), typeof(bool), typeof(SetupPresentationModel), new FrameworkPropertyMetadata(false, OnHasAuvChanged));

        private static void OnHasAuvChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetupPresentationModel t = (SetupPresentationModel)d;
            bool oldValue = (bool)e.OldValue;
            bool newValue = t.HasAuv;
            t.OnHasAuvChanged(oldValue, newValue);
        }
        protected virtual void OnHasAuvChanged(bool oldHasAuv, bool newHasAuv)
        {
        }
        public Vehicle Vehicle
        {
            get { return (Vehicle)GetValue(VehicleProperty); }
            set { SetValue(VehicleProperty, value); }
        }
        public static readonly DependencyProperty VehicleProperty =
          DependencyProperty.Register(nameof(Vehicle), typeof(Vehicle), typeof(SetupPresentationModel), new FrameworkPropertyMetadata(Vehicle.Boat, OnVehicleChanged));

        private static void OnVehicleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetupPresentationModel t = (SetupPresentationModel)d;
            Vehicle oldValue = (Vehicle)e.OldValue;
            Vehicle newValue = t.Vehicle;
            t.OnVehicleChanged(oldValue, newValue);
        }
        /// <summary>
        /// HasAuv is derived from the new vehicle before the event is published, so subscribers
        /// already see the matching HasAuv value. Because the default is Vehicle.Boat, a structure
        /// whose vehicle is Boat raises no publish from here.
        /// </summary>
        protected virtual void OnVehicleChanged(Vehicle oldVehicle, Vehicle newVehicle)
        {
            HasAuv = newVehicle.IsAutonomous;
            EventAggregator.GetEvent<Events.NewMagStructureSelected>().Publish(new Events.NewMagStructureSelectedArgs(this));
        }
        public IBaseStation BaseStation
        {
            get { return (IBaseStation)GetValue(BaseStationProperty); }
            set { SetValue(BaseStationProperty, value); }
        }
        public static readonly DependencyProperty BaseStationProperty =
          DependencyProperty.Register(nameof(BaseStation), typeof(IBaseStation), typeof(SetupPresentationModel), new FrameworkPropertyMetadata(null, OnBaseStationChanged));

        private static void OnBaseStationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetupPresentationModel t = (SetupPresentationModel)d;
            IBaseStation oldValue = (IBaseStation)e.OldValue;
            IBaseStation newValue = t.BaseStation;
            t.OnBaseStationChanged(oldValue, newValue);
        }
        protected virtual void OnBaseStationChanged(IBaseStation oldBaseStation, IBaseStation newBaseStation)
        {
        }

        public IDeviceConnection Repeater
        {
            get { return (IDeviceConnection)GetValue(RepeaterProperty); }
            set { SetValue(RepeaterProperty, value); }
        }
        public static readonly DependencyProperty RepeaterProperty =
          DependencyProperty.Register(nameof(Repeater), typeof(IDeviceConnection), typeof(SetupPresentationModel), new FrameworkPropertyMetadata(null, OnRepeaterChanged));

        private static void OnRepeaterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetupPresentationModel t = (SetupPresentationModel)d;
            t.OnRepeaterChanged(e);
        }
        protected virtual void OnRepeaterChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        public IFishGPS FishGPS
        {
            get { return (IFishGPS)GetValue(FishGPSProperty); }
            set { SetValue(FishGPSProperty, value); }
        }
        public static readonly DependencyProperty FishGPSProperty =
          DependencyProperty.Register(nameof(FishGPS), typeof(IFishGPS), typeof(SetupPresentationModel), new FrameworkPropertyMetadata(null, OnFishGPSChanged));

        private static void OnFishGPSChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetupPresentationModel t = (SetupPresentationModel)d;
            t.OnFishGPSChanged(e);
        }
        protected virtual void OnFishGPSChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public IGPS GPS
        {
            get { return (IGPS)GetValue(GPSProperty); }
            set { SetValue(GPSProperty, value); }
        }
        public static readonly DependencyProperty GPSProperty =
          DependencyProperty.Register(nameof(GPS), typeof(IGPS), typeof(SetupPresentationModel), new FrameworkPropertyMetadata(null, OnGPSChanged));

        private static void OnGPSChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetupPresentationModel t = (SetupPresentationModel)d;
            t.OnGPSChanged(e);
        }
        protected virtual void OnGPSChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public string GPSPortWarningMessage
        {
            get { return (string)GetValue(GPSPortWarningMessageProperty); }
            set { SetValue(GPSPortWarningMessageProperty, value); }
        }
        public static readonly DependencyProperty GPSPortWarningMessageProperty =
          DependencyProperty.Register(nameof(GPSPortWarningMessage), typeof(string), typeof(SetupPresentationModel), new FrameworkPropertyMetadata("Testing GPS Port Warning Message"));

        public IMag Mag
        {
            get { return (IMag)GetValue(MagProperty); }
            set { SetValue(MagProperty, value); }
        }
        public static readonly DependencyProperty MagProperty =
          DependencyProperty.Register(nameof(Mag), typeof(IMag), typeof(SetupPresentationModel), new FrameworkPropertyMetadata(null, OnMagChanged));

        private static void OnMagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetupPresentationModel t = (SetupPresentationModel)d;
            t.OnMagChanged(e);
        }
        /// <summary>
        /// Keeps the derived flags in step when the Mag instance itself is replaced.
        /// Mag_PropertyChanged covers structure changes on the same instance.
        /// </summary>
        protected virtual void OnMagChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateFromMagStructure(Mag.Structure);
        }

        public string MagPortWarningMessage
        {
            get { return (string)GetValue(MagPortWarningMessageProperty); }
            set { SetValue(MagPortWarningMessageProperty, value); }
        }
        public static readonly DependencyProperty MagPortWarningMessageProperty =
          DependencyProperty.Register(nameof(MagPortWarningMessage), typeof(string), typeof(SetupPresentationModel), new FrameworkPropertyMetadata("Testing Mag Port Warning Message"));

        #endregion

        #region Properties

        public IUnityContainer Container { get; set; }
        public IEventAggregator EventAggregator { get; }
        public SensorSelector.ISensorSelectorPresentationModel NewStructureModel { get; }

        public ISurvey Survey { get; set; }
        public SurveyVM NewSurvey { get; set; }
        public ISurveyController SurveyController { get; set; }
        public ISyncMaster SyncMaster { get; set; }
        public ITransceiver Transceiver { get; }
        #endregion


        #region Property Chaneged Event Handlers



        #endregion

        #region Properties

        #region Mag Structure Models


        /// <summary>
        /// Model resolved under the "Current" registration in the constructor. Nothing in this
        /// class reads it; it is exposed for binding.
        /// </summary>
        public SensorSelector.ISensorSelectorPresentationModel CurrentStructureModel { get; set; }

        #endregion

        #region Setup Wizard Models

        public IMagStatusPresentationModel MagStatusModel { get; set; }
        public IViewSelectionModel ViewSelectionModel { get; set; }

        public SetupWizard.NavigationController NavigationController { get; }
        public TestSamplingController TestSamplingController { get; }

        #endregion

        #region Serial Port Selection Models

        public Dialogs.SerialPortSelect.ISerialPortSelectorPresentationModel RepeaterConfigModel { get; set; }
        #endregion

        #endregion
        #region Methods
        /// <summary>
        /// A new presenter is resolved from the container on each call, and ShowTools is turned off
        /// before it is handed out for the setup panel.
        /// </summary>
        public IMagPresenter GetMagPanelModel()
        {
            IMagPresenter magPanelModel = Container.Resolve<IMagPresenter>();
            magPanelModel.ShowTools = false;
            return magPanelModel;
        }

        /// <summary>
        /// Chooses which device descriptor the view selection model treats as the terminal target.
        /// Mag and GPS anchors take their connection's descriptor; any other anchor gets whatever
        /// descriptor the container resolves, with no connection attached here.
        /// </summary>
        public void SetCurrentTerminalDevice(SetupAnchor next)
        {
            if(next == SetupAnchor.Mag)
            {
                this.ViewSelectionModel.SelectedTerminalDevice = this.Mag.Connection.DeviceDescriptor;
            }
            else if(next == SetupAnchor.GPS)
            {
                ViewSelectionModel.SelectedTerminalDevice = this.GPS.Connection.DeviceDescriptor;
            }
            else
            {
                this.ViewSelectionModel.SelectedTerminalDevice = Container.Resolve<IDeviceDescriptor>();
            }
        }
        #endregion

        #region Version Tools
        public string PublishVersion
        {
            // The null-conditional operator yields null when there is no current deployment, and
            // interpolating null produces an empty string, so the result is "" rather than an
            // exception.
            get { return $@"{ClickOnceHelpers.ApplicationDeployment.CurrentDeployment?.CurrentVersion}"; }
        }
        
        public string AssemblyVersion
        {
            get { return $@"{Application.ResourceAssembly.GetName().Version}"; }
        }
        #endregion

        #region View
        public ISetupView View
        {
            get { return _view; }
            // Setting View also sets the view's Model to this instance, so the view and this model
            // always point at each other. A null value would throw on the Model assignment.
            set
            {
                // Contract: we need to update the View property of the view to this model, too:
                _view = value;
                _view.Model = this;
            }
        }

        #endregion

        #region Show and Hide
        public void Show() => View.ShowView();
        /// <summary>
        /// Swapping in NullSetupView drops this model's reference to the real view, and through the
        /// View setter the null view's Model points back here. Later event handlers then call into
        /// the null view instead of the closed window.
        /// </summary>
        public void WindowClosing() => View = new NullSetupView(); // Prevents memory leak
        public void Hide() => View.HideView();
        #endregion

        /// <summary>
        /// Read live from the connection on every access. No change notification is raised from
        /// this class when the status changes.
        /// </summary>
        public DeviceConnectionStatus MagConnectionStatus { get { return Mag.Connection.ConnectionStatus; } }
        public DeviceConnectionStatus GPSConnectionStatus { get { return GPS.Connection.ConnectionStatus; } }

        /// <summary>
        /// Delegates to the statically imported UpdateSurveyCommand, passing the edited survey as
        /// the command parameter.
        /// </summary>
        public void UpdateSurvey(SurveyVO editedSurvey) => UpdateSurveyCommand.Execute(editedSurvey);
        public void GotoPage(SetupAnchor page) => View.GotoAnchor(page);

        #region Event Handlers

        /// <summary>
        /// The serial-data event carries data for several device types, so only Gps traffic
        /// refreshes GPSIsConnected and pulses the view's GPS indicator.
        /// </summary>
        private void OnGPSDataReceived(SerialPortDataEventArgs args)
        {
            if (args.DeviceType == DeviceType.Gps)
            {
                UpdateGPSIsConnected();
                View.GPSDataPulse();
            }
        }
        /// <summary>
        /// Only the after-load phase of a reload is acted on. The reading count is refreshed before
        /// the view is told the survey is loaded, so the view sees the new count.
        /// </summary>
        private void OnReloadSurvey(ReloadSurveyEventArgs args)
        {
            if(args.IsAfterLoad)
            {
                this.MagReadingsCount = Mag.MagReadings.Count;
                View.OnSurveyLoaded();
            }
        }
        #region Mag

        /// <summary>
        /// Copies the collection's count rather than incrementing, so the value stays correct even
        /// if readings were added or removed elsewhere.
        /// </summary>
        private void OnMagReadingReceived(MagDataEventArgs ev) => MagReadingsCount = Mag.MagReadings.Count;
        #endregion

        #region GPS
        private void Connection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property names are compared as literal strings, so renaming either property on
            // the connection or GPS type would silently stop these updates.
            if ((e.PropertyName == "ConnectionStatus") || (e.PropertyName == "ConnectionName"))
                UpdateGPSIsConnected();
        }
        #endregion
        #endregion

        #region Mag Event Handlers
        /// <summary>
        /// A structure change can toggle HasInternalGps, so GPSIsConnected is recomputed after the
        /// structure flags are refreshed, not before.
        /// </summary>
        private void Mag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Structure")
            {
                UpdateFromMagStructure(Mag.Structure);
                UpdateGPSIsConnected();
            }
        }
        /// <summary>
        /// A null structure leaves every derived value as it was. ConnectionCount maps as follows:
        /// 1 sets both port flags false, 2 sets MagHasTwoPorts true, and 3 or more sets
        /// IsMultiPortConnection true. Setting Vehicle and MagHasTwoPorts can publish
        /// NewMagStructureSelected.
        /// </summary>
        public void UpdateFromMagStructure(MagStructure stru)
        {
            if (stru != null)
            {
                Protocol = stru.Protocol;
                Vehicle = stru.Vehicle;
                MagHasTwoPorts = stru.ConnectionCount == 2;
                IsMultiPortConnection = stru.ConnectionCount > 2;
                HasInternalGps = stru.HasInternalGPS;
                IsMagArray = stru.MagType == MagType.PodArray;
            }
        }


        #endregion

        #region GPS
        private void UpdateGPSIsConnected()
        {
            // && binds tighter than ||, so GPS counts as connected when the mag is connected and
            // has an internal GPS, or when the external GPS is connected. For example, a connected
            // mag with no internal GPS and a disconnected GPS gives false, while a disconnected
            // mag with a connected GPS gives true.
            GPSIsConnected = Mag.Connection.IsConnected && HasInternalGps
                                    || GPS.Connection.IsConnected;
        }
        #endregion

        #region Survey and Mag Events
        // Other Survey and Mag events
        public bool CanCreateSurvey()
        {
            // Cannot create a new Survey while sampling
            if (Mag.IsTestSampling())
            {
                // The checks run in a fixed order: test sampling, sampling state, survey name, mag
                // preset, then validation errors. Only the first failure is reported, with its own
                // message box, before returning false.
                MessageBox.Show("Please ensure sampling is off before creating a new survey.", "Cannot create survey while sampling");
                return false;
            }

            if (Mag.SamplingState != SamplingState.Off)
            {
                MessageBox.Show("Please stop sampling before creating a new survey.", "Cannot create survey while sampling");
                return false;
            }

            // Survey Name cannot be empty
            if (string.IsNullOrWhiteSpace(NewSurvey.SurveyName))
            {
                MessageBox.Show("Please enter a survey name.", "Cannot create survey");
                return false;
            }

            // A null preset means no mag has been chosen in the new-structure selector, which
            // CreateSurvey needs in order to build the structure.
            if (NewStructureModel.SelectedMagPreset == null)
            {
                MessageBox.Show("Please select a mag.", "Cannot create survey");
                return false;
            }

            if (NewStructureModel.HasErrors)
            {
                MessageBox.Show("Please correct errors.", "Cannot create survey");
                return false;
            }

            return true;
        }

        public bool CreateSurvey()
        {
            if (!CanCreateSurvey())
                return false;

            // An already loaded survey is updated before the new one is created, so its state is
            // written out first.
            if (Survey.IsLoaded)
                Survey.UpdateSurvey();

            (View as FrameworkElement).Cursor = Cursors.Wait;
            User.Tell("Creating new survey...", MessageTypes.Information);
            // The VO is captured before the name is cleared on success. The same object goes into
            // the command args and is inspected afterwards.
            SurveyVO newSurveyVO = NewSurvey.ToSurveyVo();

            // Turned off before the structure is built, so the new-structure selector keeps the
            // values entered for the new survey instead of following the connected mag.
            NewStructureModel.KeepUpdatedWithMag = false;
            var structure = NewStructureModel.CreateStructureFromProperties();

            // Returns only when the modal progress dialog closes, so the checks below run after
            // the command has finished or failed.
            CreateSurvey(newSurveyVO, structure);

            // If create survey failed, reset cursor
            if (newSurveyVO == null || string.IsNullOrWhiteSpace(newSurveyVO.DatabaseName))
            {
                (View as FrameworkElement).Cursor = Cursors.Arrow;
                // Success is judged by whether DatabaseName on the VO passed to the command is
                // filled in. A blank name leads here, restores the arrow cursor and returns false.
                User.Tell("Could not create new survey database", MessageTypes.Warning);
                MessageBox.Show("Server may be busy.\nPlease try again.", "Could not create a survey.");
                return false;
            }

            // Reset the survey name
            NewSurvey.SurveyName = "";

            // Force an update on layback path, transect and total lines
            Mag.InitCurrentLayback();

            //Back to normal cursor
            (View as FrameworkElement).Cursor = Cursors.Arrow;
            return true;
        }
        /// <summary>
        /// The modal dialog supplies both the progress sink and the cancellation token for the
        /// command, which lets it report and cancel the background work.
        /// </summary>
        public void CreateSurvey(SurveyVO surveyVO, MagStructure structure)
        {
            Dialogs.ProgressReporterDialog progressDialog = new Dialogs.ProgressReporterDialog
            {
                Title = "Creating Survey"
            };
            NewSurveyArgs args = new NewSurveyArgs
            {
                SurveyVO = surveyVO,
                MagStructure = structure,
                Progress = progressDialog.Progress,
                CancellationToken = progressDialog.CancellationTokenSource.Token
            };

            // NewCommand runs on a thread-pool task so that the UI thread stays free to run the
            // modal dialog. FromCurrentSynchronizationContext captures the calling UI thread, so
            // the continuation can safely close the dialog and notify the user.
            Task.Run(() => NewCommand.Execute(args)).ContinueWith(t =>
            {
                // Only a faulted task closes the dialog here. GetBaseException unwraps the
                // AggregateException, so the user sees the innermost message.
                if (t.IsFaulted)
                {
                    User.Tell(t.Exception.GetBaseException().Message, MessageTypes.Warning);
                    progressDialog.Close();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());

            // ShowDialog blocks this method and keeps pumping UI messages. The UI-thread
            // continuation above can therefore run while the dialog is open.
            progressDialog.ShowDialog();
        }
        #endregion

        /// <summary>
        /// Recomputed by UpdateGPSIsConnected from the mag connection, HasInternalGps and the GPS
        /// connection. It is not set directly elsewhere in this class.
        /// </summary>
        public bool GPSIsConnected
        {
            get { return (bool)GetValue(GPSIsConnectedProperty); }
            set { SetValue(GPSIsConnectedProperty, value); }
        }
        public static readonly DependencyProperty GPSIsConnectedProperty =
          DependencyProperty.Register(nameof(GPSIsConnected), typeof(bool), typeof(SetupPresentationModel), new FrameworkPropertyMetadata(false, OnGPSIsConnectedChanged));

        private static void OnGPSIsConnectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetupPresentationModel t = (SetupPresentationModel)d;
            t.OnGPSIsConnectedChanged(e);
        }
        protected virtual void OnGPSIsConnectedChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Set from the structure's HasInternalGPS in UpdateFromMagStructure. UpdateGPSIsConnected
        /// reads it when deciding whether a connected mag alone counts as a GPS source.
        /// </summary>
        public bool HasInternalGps
        {
            get { return (bool)GetValue(HasInternalGpsProperty); }
            set { SetValue(HasInternalGpsProperty, value); }
        }
        public static readonly DependencyProperty HasInternalGpsProperty =
          DependencyProperty.Register(
            nameof(HasInternalGps),
            typeof(bool),
            typeof(SetupPresentationModel),
            new FrameworkPropertyMetadata(false, OnHasInternalGpsChanged));

        private static void OnHasInternalGpsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetupPresentationModel t = (SetupPresentationModel)d;
            t.OnHasInternalGpsChanged(e);
        }
        protected virtual void OnHasInternalGpsChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// True only when the structure's MagType is PodArray.
        /// </summary>
        public bool IsMagArray
        {
            get { return (bool)GetValue(IsMagArrayProperty); }
            set { SetValue(IsMagArrayProperty, value); }
        }
        public static readonly DependencyProperty IsMagArrayProperty =
          DependencyProperty.Register(nameof(IsMagArray), typeof(bool), typeof(SetupPresentationModel), new PropertyMetadata(false));


        public void SetTimeManually()
        {
            // Only the Disconnected status blocks the dialog. Any other connection status opens
            // it.
            if (Mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
            {
                User.Tell("Mag disconnected.\n Can't set time.", false);
                return;
            }

            // The time dialog is resolved from the container on each call and shown modally, so
            // this method returns only after the dialog closes.
            var vw = Container.Resolve<Dialogs.SetTime.SetTimeView>();
            vw.ShowDialog();
        }
    }
}
