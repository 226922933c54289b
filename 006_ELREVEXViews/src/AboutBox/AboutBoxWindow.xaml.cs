/*
 * Shows version and licence details in a draggable window. The constructor stores the container
 * and event aggregator, loads the XAML and binds the window to itself. It then fills
 * PublishVersion from the deployment version and LicenceInfo from the licence resolved out of the
 * container. Both are dependency properties, so bindings refresh when they are set, and each
 * change callback forwards to an empty virtual hook. Button handlers close the window or open the
 * support site through the shell.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Licensing;
using Prism.Events;
using System;
using System.Windows;
using System.Windows.Input;
using Unity;

namespace ELREVEX.Views.AboutBox
{

    /// <summary>
    /// Interaction logic for AboutBoxWindow.xaml
    /// </summary>
    public partial class AboutBoxWindow : Window
    {
        
        public AboutBoxWindow(Unity.IUnityContainer container, IEventAggregator eventAggregator)
        {
            Container = container;
            EventAggregator = eventAggregator;
           
            InitializeComponent();
            // Setting DataContext to the window itself lets XAML bindings resolve against its own
            // LicenceInfo and PublishVersion properties.
            this.DataContext = this;

            // Any exception while reading the deployment version is swallowed and "N/A" is shown
            // instead, so the window still opens.
            try
            {
                PublishVersion = ELREVEX.Infrastructure.ClickOnceHelpers.ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            }
            catch
            {
                this.PublishVersion = "N/A";
            }

            UpdateLicenceInfo();

            MouseDown += AboutBoxWindow_MouseDown;
        }

        Prism.Events.SubscriptionToken licenseEventToken;

        ~AboutBoxWindow()
        {
        }

        private void OnLicenseStatusChanged(LicenseStatusChangedEventArgs obj)
        {
            UpdateLicenceInfo();
        }


        /// <summary>
        /// Resolves ILicence from the container on every call and validates it, ignoring the
        /// message that comes back, then sets LicenceInfo from Information(). Any exception shows a
        /// message box and leaves LicenceInfo as it was.
        /// </summary>
        private void UpdateLicenceInfo()
        {
            try
            {
                ILicence licence = Container.Resolve<ILicence>();
                string validationMsg = "";
                licence.Validate(ref validationMsg);
                LicenceInfo = licence?.Information();
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("An error occurred updating the license information.");
            }
        }

        public Unity.IUnityContainer Container { get; }
        public IEventAggregator EventAggregator { get; }

        public string LicenceInfo
        {
            get { return (string)GetValue(LicenceInfoProperty); }
            set { SetValue(LicenceInfoProperty, value); }
        }

        // Using a DependencyProperty as the backing store for LicenceInfo.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LicenceInfoProperty =
            DependencyProperty.Register("LicenceInfo", typeof(string), typeof(AboutBoxWindow), new FrameworkPropertyMetadata("", OnLicenceInfoChanged));

        /// <summary>
        /// Static callback required by the dependency property system; it casts the sender back to
        /// this window and passes the old value and the current LicenceInfo to the virtual
        /// overload.
        /// </summary>
        private static void OnLicenceInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (AboutBoxWindow)d;
            var oldLicenceInfo = (string)e.OldValue;
            var newLicenceInfo = target.LicenceInfo;
            target.OnLicenceInfoChanged(oldLicenceInfo, newLicenceInfo);
        }

        protected virtual void OnLicenceInfoChanged(string oldLicenceInfo, string newLicenceInfo)
        {

        }


        public string PublishVersion
        {
            get { return (string)GetValue(PublishVersionProperty); }
            set { SetValue(PublishVersionProperty, value); }
        }

        /// <summary>
        /// The "2.x.x.x" default is not visible after construction, because the constructor always
        /// assigns either the deployment version or "N/A".
        /// </summary>
        public static readonly DependencyProperty PublishVersionProperty =
            DependencyProperty.Register("PublishVersion", typeof(string), typeof(AboutBoxWindow), new FrameworkPropertyMetadata("2.x.x.x", OnPublishVersionChanged));

        private static void OnPublishVersionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AboutBoxWindow)d).OnPublishVersionChanged(e);
        }

        protected virtual void OnPublishVersionChanged(DependencyPropertyChangedEventArgs e)
        {

        }

        #region Event handlers

        private void AboutBoxWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, so dragging starts only on a left
            // press with the right button released.
            if (e.LeftButton == MouseButtonState.Pressed && e.RightButton == MouseButtonState.Released)
            {
                DragMove();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SupportButton_Click(object sender, RoutedEventArgs e)
        {
            var url = Utils.SafeGetAppSetting("SupportSiteURL", "http://www.lanvotra.com");
            // UseShellExecute lets the operating system open the URL with its default handler,
            // because Process.Start cannot run a URL as an executable.
            var ps = new System.Diagnostics.ProcessStartInfo(url)
            {
                UseShellExecute = true
            };
            try
            {
                System.Diagnostics.Process.Start(ps);
            }
            catch (Exception ex) {
                // A launch failure is reported to the user with the exception message instead of
                // propagating.
                MessageBox.Show("Could not reach support site. \n\t" + ex.Message);
            }
        }

        #endregion
    }
}
