/*
 * Coordinates the GPS window: it wires the window view to the geo plot, GPS panel and terminal
 * models, and keeps the window title and a GPS connection flag up to date. The constructor stores
 * the collaborators, sets the internal-GPS flag, binds the view to this model, and then subscribes
 * to aggregator events and property-change notifications. Serial data, mag readings and connection
 * changes all go through UpdateGPSIsConnected, so the flag reflects either the external GPS or a
 * mag that carries its own GPS. Changes to the mag structure re-evaluate the internal-GPS flag and
 * add or drop the mag-reading subscription to match.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using ELREVEX.DebugTools.SerialPortMonitor;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Model;
using Prism.Events;

namespace ELREVEX.Views.GPS
{
    public class GPSWindowPresentationModel : DependencyObject, IGPSWindowPresentationModel, IGPSPresentationModel, GPSWindow.IGPSLinkAvatarModel
    {
        #region Contructors

        /// <summary>
        /// The order matters: HasInternalGps must be set before the panel's ShowFishGPS copies it,
        /// and the view must be assigned before SetWindowTitle writes to View.Title.
        /// </summary>
        public GPSWindowPresentationModel(IEventAggregator eventAggregator, IGPS gps, IMag mag, ISurvey survey, IFishGPS fishGPS, IGPSWindowView view,
            IGeoPlotPresentationModel geoPlotModel, IGPSPanelPresentationModel gpsPanelModel, IViewSelectionModel viewSelectionModel,
            ISerialPortMonitorPresentationModel gpsTerminalModel)
        {
            this.EventAggregator = eventAggregator;
            this.GeoPlotModel = geoPlotModel;
            this.GPSTerminalModel = gpsTerminalModel;
            this.GPS = gps;
            this.FishGPS = fishGPS;
            this.Mag = mag;
            this.HasInternalGps = this.Mag.Structure.Has(SensorType.GPS);
            this.Survey = survey;
            this.GPSPanelModel = gpsPanelModel;
            this.ViewSelectionModel = viewSelectionModel;
            // The fish GPS section of the panel is shown only when the mag reports a GPS sensor in
            // its structure.
            this.GPSPanelModel.ShowFishGPS = this.HasInternalGps;            

            // Takes the GPS's reading list by reference rather than copying it, so readings added
            // later to that list show up here too.
            this.GPSReadings = this.GPS.GPSReadings.Readings;

            this.View = view;
            // Setting the view's Model makes this object its DataContext and triggers the view to
            // inject its child panels, which read GeoPlotModel, GPSPanelModel and
            // GPSTerminalModel, so those must already be assigned.
            this.View.Model = this;

            this.SetWindowTitle(survey.SurveyName);

            this.SubscribeToEvents();
        }

        #endregion

        #region Properties/Fields

        public IMag Mag { get; set; }
        public ISurvey Survey { get; set; }
        private IEventAggregator EventAggregator { get; set; }

        public IFishGPS FishGPS { get; set; }
        public IGPSPanelPresentationModel GPSPanelModel { get; set; }

        public IViewSelectionModel ViewSelectionModel { get; }

        public IGeoPlotPresentationModel GeoPlotModel { get; set; }

        public ISerialPortMonitorPresentationModel GPSTerminalModel { get; set; }

        public IGPS GPS { get; set; }

        public List<Infrastructure.VO.GPSReadingVO> GPSReadings { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Brings the window up again after it was hidden by closing, restores it if minimized, and
        /// turns plot drawing back on because the view disables drawing while minimized or hidden.
        /// </summary>
        public void Show()
        {
            if (this.View == null)
            {
                return;
            }

            var window = this.View as Window;
            window.Show();
            window.Activate();

            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }

            GeoPlotModel.EnableDrawing();
        }

        public IGPSWindowView View { get; set; }

        private void SubscribeToEvents()
        {
            // UIThread delivery is needed because the handler sets a dependency property and
            // pulses a UI indicator, and both must run on the dispatcher thread.
            this.EventAggregator.GetEvent<SerialPortReceivedDataEvent>().
                Subscribe(this.OnGPSDataReceived, ThreadOption.UIThread);

            this.EventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(this.OnReloadSurvey);

            this.GPS.PropertyChanged += this.GPS_PropertyChanged;

            this.GPS.Connection.PropertyChanged += this.GpsConnection_PropertyChanged;

            this.Mag.PropertyChanged += this.Mag_PropertyChanged;
            this.Mag.Connection.PropertyChanged += this.MagConnection_PropertyChanged;

            // Survey name is a dependency property, so its changes are observed through a property
            // descriptor rather than PropertyChanged.
            DependencyPropertyDescriptor.FromProperty(ELREVEX.Model.Survey.SurveyNameProperty,
                typeof(Survey)).AddValueChanged(this.Survey, this.OnSurveyNameChanged);
        }

        /// <summary>
        /// The finalizer removes the aggregator subscriptions and the survey-name value-changed
        /// handler added during construction and on mag structure changes.
        /// </summary>
        ~GPSWindowPresentationModel()
        {
            this.EventAggregator.GetEvent<SerialPortReceivedDataEvent>().
                Unsubscribe(this.OnGPSDataReceived);

            this.EventAggregator.GetEvent<MagReadingReceivedEvent>().
                Unsubscribe(this.OnMagDataReceived);

            this.EventAggregator.GetEvent<ReloadSurveyEvent>().Unsubscribe(this.OnReloadSurvey);

            DependencyPropertyDescriptor.FromProperty(ELREVEX.Model.Survey.SurveyNameProperty,
                typeof(Survey)).RemoveValueChanged(this.Survey, this.OnSurveyNameChanged);
        }

        private void OnSurveyNameChanged(object survey, System.EventArgs args)
        {
            SetWindowTitle(this.Survey.SurveyName);
        }

        /// <summary>
        /// Holds the mag-reading subscription while the mag has an internal GPS; null means no
        /// subscription is active, which keeps the subscription from being added twice.
        /// </summary>
        SubscriptionToken magReadingEventToken;

        /// <summary>
        /// Mag readings count as GPS activity only when the mag structure reports an internal GPS.
        /// </summary>
        private void OnMagDataReceived(MagDataEventArgs args)
        {
            if (this.Mag.Structure.HasInternalGPS)
            {
                UpdateGPSIsConnected();
                this.View.DataPulse();
            }
        }
        /// <summary>
        /// The serial monitor event carries data from every device, so only GPS traffic updates the
        /// flag and pulses the indicator.
        /// </summary>
        private void OnGPSDataReceived(SerialPortDataEventArgs args)
        {
            if(args.DeviceType == DeviceType.Gps)
            {
                UpdateGPSIsConnected();
                this.View.DataPulse();
            }
        }

        private void GPS_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Only IsConnected changes matter; other connection property changes are ignored.
        /// </summary>
        private void GpsConnection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GPS.Connection.IsConnected))
            {
                UpdateGPSIsConnected();
            }
        }

        private void MagConnection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Mag.Connection.IsConnected))
            {
                UpdateGPSIsConnected();
            }
        }

        /// <summary>
        /// When the mag structure is replaced, the internal-GPS flag, panel visibility and
        /// mag-reading subscription are brought in line with the new structure.
        /// </summary>
        private void Mag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Mag.Structure))
            {
                this.HasInternalGps = this.Mag.Structure.Has(SensorType.GPS);
                this.GPSPanelModel.ShowFishGPS = this.HasInternalGps;

                if (this.HasInternalGps)
                {
                    // Subscribes only when no token exists, so repeated structure changes with an
                    // internal GPS leave one subscription.
                    if (this.magReadingEventToken == null)
                    {
                        magReadingEventToken = this.EventAggregator.GetEvent<MagReadingReceivedEvent>().
                            Subscribe(this.OnMagDataReceived);
                    }
                }
                else
                {
                    // Unsubscribes by token and clears it so a later structure with a GPS can
                    // subscribe again.
                    if (this.magReadingEventToken != null)
                    {
                        this.EventAggregator.GetEvent<MagReadingReceivedEvent>().
                            Unsubscribe(magReadingEventToken);
                        this.magReadingEventToken = null;
                    }
                }

                // Recomputed here because the flag depends on HasInternalGps, which may just have
                // changed.
                UpdateGPSIsConnected();
            }
        }

        /// <summary>
        /// Before a survey loads the title shows a placeholder; after the load it shows the new
        /// survey's name.
        /// </summary>
        private void OnReloadSurvey(ReloadSurveyEventArgs args)
        {
            if (args.IsBeforeLoad)
            {
                this.SetWindowTitle("No Survey");
                return;
            }

            this.SetWindowTitle(args.Survey.SurveyName);
        }

        private void SetWindowTitle(string surveyName)
        {
            this.View.Title = "BOB :: Geo Plot - " + surveyName;
        }

        private void UpdateGPSIsConnected()
        {
            // Example: mag connected with internal GPS and external GPS disconnected gives true;
            // the same mag without an internal GPS gives false unless the external GPS is
            // connected.
            this.GPSIsConnected = (this.Mag.Connection.IsConnected && this.HasInternalGps) ||
                this.GPS.Connection.IsConnected;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Registered with a change callback; WPF invokes it only when the stored value actually
        /// changes.
        /// </summary>
        public static readonly DependencyProperty HasInternalGpsProperty =
            DependencyProperty.Register(nameof(HasInternalGps), typeof(bool), typeof(GPSWindowPresentationModel),
            new FrameworkPropertyMetadata(false,
            OnHasInternalGpsChanged));

        public bool HasInternalGps
        {
            get => (bool)this.GetValue(HasInternalGpsProperty);
            set => this.SetValue(HasInternalGpsProperty, value);
        }

        /// <summary>
        /// Forwards the static property callback to the instance so subclasses can react by
        /// overriding the virtual hook.
        /// </summary>
        private static void OnHasInternalGpsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GPSWindowPresentationModel)d).OnHasInternalGpsChanged(e);
        }
        /// <summary>
        /// Empty by default; it exists only as an override point.
        /// </summary>
        protected virtual void OnHasInternalGpsChanged(DependencyPropertyChangedEventArgs e) {}

        /// <summary>
        /// Defaults to false until the first connection check runs.
        /// </summary>
        public static readonly DependencyProperty GPSIsConnectedProperty =
            DependencyProperty.Register(nameof(GPSIsConnected), typeof(bool), typeof(GPSWindowPresentationModel),
            new FrameworkPropertyMetadata(false, OnGPSIsConnectedChanged));
        public bool GPSIsConnected
        {
            get => (bool)this.GetValue(GPSIsConnectedProperty);
            set => this.SetValue(GPSIsConnectedProperty, value);
        }
        private static void OnGPSIsConnectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GPSWindowPresentationModel)d).OnGPSIsConnectedChanged(e);
        }
        protected virtual void OnGPSIsConnectedChanged(DependencyPropertyChangedEventArgs e) {}

        #endregion        
    }
}
