/*
 * Acts as the menu's view model. The constructor makes itself the view's Model, which sets the
 * view's DataContext, and it listens for mag property changes. When the mag's Structure changes,
 * it recomputes the IMU, AUV and array flags, which are dependency properties the menu XAML can
 * bind to. The other methods are actions the view calls directly: opening a serial terminal,
 * showing the About box, opening the update page and running the update dialog.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Unity;
using ELREVEX.Infrastructure;
using ELREVEX.Model;
using ELREVEX.Views.Dialogs;
using ELREVEX.Views.Setup;
using Prism.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Infrastructure.Mag;
using System.Diagnostics;
using ELREVEX.Views.AboutBox;
using ELREVEX.DebugTools.SerialPortMonitor;

namespace ELREVEX.Views.Menu
{
    public class MenuPresentationModel : DependencyObject, IMenuPresentationModel 
    {
        #region properties


        /// <summary>
        /// Used to resolve the serial port monitor on each call and passed on to the About box.
        /// </summary>
        private IUnityContainer Container { get; set; }
        public IEventAggregator EventAggregator { get; }
        public IMag Mag { get; set; }
        #endregion

        #region constructors
        public MenuPresentationModel(IUnityContainer container,
            IEventAggregator eventAggregator, IMenuView view, IPrintStatus printStatus, IMag mag)
        {
            Container = container;
            EventAggregator = eventAggregator;
            View = view;
            // This goes through the view's Model setter, which assigns this object to the view's
            // DataContext.
            View.Model = this;
            Mag = mag;
            // The three flags keep their default of false until the first Structure change
            // notification; the constructor does not compute them itself.
            Mag.PropertyChanged += mag_PropertyChanged;
            // Assigns the same value as the property's registered default of false.
            IsWebServerEnabled = false; 

        }


        private void mag_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any other property name is ignored; a Structure change recomputes all three flags
            // from the current Structure.
            if (e.PropertyName == nameof(Mag.Structure))
            {
                // Both conditions are required: a structure with an IMU sensor but no vector mag
                // gives false.
                ShowImuOptions = Mag.Structure.Has(SensorType.Imu) && Mag.Structure.HasVectorMag;
                ShowAuvOptions = Mag.Structure.Vehicle.IsAutonomous;
                // IsMagArray is true only for the PodArray mag type.
                IsMagArray = Mag.Structure.MagType == MagType.PodArray;
            }
        }

        #endregion


        #region dependency properties

        public bool IsWebServerEnabled
        {
            get { return (bool)GetValue(IsWebServerEnabledProperty); }
            set { SetValue(IsWebServerEnabledProperty, value); }
        }
        /// <summary>
        /// The static callback casts the sender and forwards the old and new values to the virtual
        /// instance method, so a subclass can react by overriding it; the AUV and IMU properties
        /// below use the same pattern.
        /// </summary>
        public static readonly DependencyProperty IsWebServerEnabledProperty =
            DependencyProperty.Register("IsWebServerEnabled", typeof(bool),
                    typeof(MenuPresentationModel),
                        new FrameworkPropertyMetadata(false,
                            new PropertyChangedCallback(OnIsWebServerEnabledChanged)));
        private static void OnIsWebServerEnabledChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs e)
        {
            MenuPresentationModel target = (MenuPresentationModel)d;
            bool oldIsWebServerEnabled = (bool)e.OldValue;
            // The new value is read back through the property getter rather than from e.NewValue.
            bool newIsWebServerEnabled = target.IsWebServerEnabled;
            target.OnIsWebServerEnabledChanged(oldIsWebServerEnabled, newIsWebServerEnabled);
        }

        protected virtual void OnIsWebServerEnabledChanged(bool oldIsWebServerEnabled, bool newIsWebServerEnabled)
        {
        }

        public bool IsMagArray
        {
            get { return (bool)GetValue(IsMagArrayProperty); }
            set { SetValue(IsMagArrayProperty, value); }
        }
        /// <summary>
        /// Registered without a change callback, so only bindings observe changes to it.
        /// </summary>
        public static readonly DependencyProperty IsMagArrayProperty =
            DependencyProperty.Register("IsMagArray", typeof(bool), typeof(MenuPresentationModel), new PropertyMetadata(false));

        public bool ShowAuvOptions
        {
            get { return (bool)GetValue(ShowAuvOptionsProperty); }
            set { SetValue(ShowAuvOptionsProperty, value); }
        }
        public static readonly DependencyProperty ShowAuvOptionsProperty =
            DependencyProperty.Register("ShowAuvOptions", typeof(bool),
                    typeof(MenuPresentationModel),
                        new FrameworkPropertyMetadata(false,
                            new PropertyChangedCallback(OnShowAuvOptionsChanged)));
        private static void OnShowAuvOptionsChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs e)
        {
            MenuPresentationModel target = (MenuPresentationModel)d;
            bool oldShowAuvOptions = (bool)e.OldValue;
            bool newShowAuvOptions = target.ShowAuvOptions;
            target.OnShowAuvOptionsChanged(oldShowAuvOptions, newShowAuvOptions);
        }

        protected virtual void OnShowAuvOptionsChanged(bool oldShowAuvOptions, bool newShowAuvOptions)
        {
        }

        public bool ShowImuOptions
        {
            get { return (bool)GetValue(ShowImuOptionsProperty); }
            set { SetValue(ShowImuOptionsProperty, value); }
        }
        public static readonly DependencyProperty ShowImuOptionsProperty =
            DependencyProperty.Register("ShowImuOptions", typeof(bool),
                    typeof(MenuPresentationModel),
                        new FrameworkPropertyMetadata(false,
                            new PropertyChangedCallback(OnShowImuOptionsChanged)));
        private static void OnShowImuOptionsChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs e)
        {
            MenuPresentationModel target = (MenuPresentationModel)d;
            bool oldShowImuOptions = (bool)e.OldValue;
            bool newShowImuOptions = target.ShowImuOptions;
            target.OnShowImuOptionsChanged(oldShowImuOptions, newShowImuOptions);
        }

        protected virtual void OnShowImuOptionsChanged(bool oldShowImuOptions, bool newShowImuOptions)
        {
        }

        #endregion


        #region methods


        public IMenuView View { get; set; }

        public void OpenDeviceTerminal(DeviceType device, string title)
        {

            // Resolved from the container on each call; the monitor is configured before it is
            // shown.
            var presentationModel = Container.Resolve<ISerialPortMonitorPresentationModel>();

            presentationModel.DeviceType = device;
            // Only the mag terminal allows two-way traffic; the GPS terminal keeps the
            // monitor's default.
            if (presentationModel.DeviceType == DeviceType.Mag)
            {
                presentationModel.AllowTwoWay = true;
            }
            presentationModel.Title = title;
            // Called last, so the window opens with the device type, direction and title already
            // set.
            presentationModel.ShowInWindow();



        }

        public void InstallUpdate()
        {
            var appUpdateDialog = new AppUpdateDialog();
            // The dialog's boolean result only chooses which message is shown.
            if (appUpdateDialog.UpdateApplication())
            {
                User.Tell("Application updates installed.", MessageTypes.Information,false);
            }
            else
            {
                User.Tell("Application was not updated.", MessageTypes.Information,false);
            }
        }

        public void  GoToUpdateSite()
        {
           // Reads the "UpdateUrl" app setting and falls back to the built-in default when the
           // setting is missing.
           var  updateSiteUrl = 
                Utils.SafeGetAppSetting("UpdateUrl", "https://vendor.example/install/bobx/public/default.htm");
            try
            {
                Process.Start(new ProcessStartInfo(updateSiteUrl) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                // A failure to open the page is shown in a message box instead of propagating to
                // the menu click.
                MessageBox.Show("Could not reach update installation page. \n\t" + e.Message);
            }




        }

        public async Task InstallUpdateBlockingAsync()
        {
        }

        #endregion
        public void ShowAboutBox()
        {
            var aboutBox = new AboutBoxWindow(Container, EventAggregator);
            // ShowDialog is modal, so the call returns only when the About box closes.
            aboutBox.ShowDialog();
        }
    }
}
