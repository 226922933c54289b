/*
 * Modal dialog that shows application update progress when the app is network deployed. Three
 * dependency properties, Percent, CheckingPercent and UpdateStatus, are bound from the XAML with
 * the dialog itself as data context. Each change callback passes the old and new values to a
 * protected virtual hook that subclasses can override. UpdateApplication starts the installer in
 * the background and then blocks in ShowDialog until the dialog closes, returning its result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Update;

namespace ELREVEX.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for AppUpdateDialog.xaml
    /// </summary>
    public partial class AppUpdateDialog
    {
        private const string INIT_STAGE = "Initial";
        private const string COMPLETED_STAGE = "Completed";
        private const string UPDATE_STAGE = "Update";
        private const string CHECKING_STAGE = "Checking";

        /// <summary>
        /// Defaults to 0.0, and OnPercentChanged runs only when the value actually changes, not for
        /// the initial default.
        /// </summary>
        public static readonly DependencyProperty PercentProperty = DependencyProperty.Register("Percent",
            typeof(double), typeof(AppUpdateDialog), new FrameworkPropertyMetadata(0.0, OnPercentChanged));

        public static readonly DependencyProperty CheckingPercentProperty =
            DependencyProperty.Register("CheckingPercent",
                typeof(double), typeof(AppUpdateDialog), new FrameworkPropertyMetadata(0.0, OnCheckingPercentChanged));

        public static readonly DependencyProperty UpdateStatusProperty = DependencyProperty.Register("UpdateStatus",
            typeof(string), typeof(AppUpdateDialog), new FrameworkPropertyMetadata("", OnUpdateStatusChanged));

        public AppUpdateDialog()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this window's own dependency properties.
            DataContext = this;
            Closed += AppUpdateDialog_Closed;
        }

        /// <summary>
        /// Unsubscribing uses the same network-deployment check that UpdateApplication uses before
        /// it starts the install.
        /// </summary>
        private void AppUpdateDialog_Closed(object sender, EventArgs e)
        {
            if (AppPath.IsNetworkDeployed())
            {
                UnsubscribeFromEvents();
            }
        }

        private void UnsubscribeFromEvents()
        {}

        public double Percent
        {
            get => (double)GetValue(PercentProperty);
            set => SetValue(PercentProperty, value);
        }

        private static void OnPercentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the property is registered with AppUpdateDialog as its owner
            // type, and the new value read back through the CLR getter equals e.NewValue.
            var appUpdateDialog = (AppUpdateDialog)d;
            var oldPercent = (double)e.OldValue;
            var newPercent = appUpdateDialog.Percent;
            appUpdateDialog.OnPercentChanged(oldPercent, newPercent);
        }

        protected virtual void OnPercentChanged(double oldPercent, double newPercent)
        {
        }

        public double CheckingPercent
        {
            get => (double)GetValue(CheckingPercentProperty);
            set => SetValue(CheckingPercentProperty, value);
        }

        private static void OnCheckingPercentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var appUpdateDialog = (AppUpdateDialog)d;
            var oldCheckingPercent = (double)e.OldValue;
            var newCheckingPercent = appUpdateDialog.CheckingPercent;
            appUpdateDialog.OnCheckingPercentChanged(oldCheckingPercent, newCheckingPercent);
        }

        protected virtual void OnCheckingPercentChanged(double oldCheckingPercent, double newCheckingPercent)
        {
        }

        public string UpdateStatus
        {
            get => (string)GetValue(UpdateStatusProperty);
            set => SetValue(UpdateStatusProperty, value);
        }

        private static void OnUpdateStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var appUpdateDialog = (AppUpdateDialog)d;
            var oldUpdateStatus = (string)e.OldValue;
            var newUpdateStatus = appUpdateDialog.UpdateStatus;
            appUpdateDialog.OnUpdateStatusChanged(oldUpdateStatus, newUpdateStatus);
        }

        protected virtual void OnUpdateStatusChanged(string oldUpdateStatus, string newUpdateStatus)
        {
        }

        /// <summary>
        /// Returns true only when the dialog ends with DialogResult true, and GetValueOrDefault
        /// turns a null result into false. Without network deployment the user sees a message and
        /// no dialog opens.
        /// </summary>
        public bool UpdateApplication()
        {
            if (AppPath.IsNetworkDeployed())
            {
                // The returned task is not awaited, so install work runs on the thread pool while
                // ShowDialog below blocks the caller. The cast picks the Task.Run overload that
                // takes a task-returning delegate.
                System.Threading.Tasks.Task.Run((Func<System.Threading.Tasks.Task?>)AppUpdater.TryInstall);
            }
            else
            {
                MessageBox.Show("Updates are not enabled for this application", "Application Updater");
                return false;
            }

            return ShowDialog().GetValueOrDefault();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
