/*
 * Shows clock-sync status for the mag and its transceiver and handles the buttons that set or read
 * the mag clock. Assigning Model sets the data context and hooks change notifications on the mag,
 * the sync master's SyncDevice and five transceiver properties. Each transceiver notification, and
 * each change of sync device, reruns UpdateTransceiverUi, which rebuilds the transceiver panel's
 * visibility, tooltip and status text from current values. The clock buttons and reference-clock
 * options check the sync device and the topside-timestamp setting against each other, asking for
 * confirmation or undoing an invalid choice before issuing mag commands.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Views.Shared;
using Prism.Events;
using Unity;

namespace ELREVEX.Views.Setup
{
    /// <summary>
    /// Interaction logic for SyncStatusPanel2.xaml
    /// </summary>
    public partial class SyncStatusPanel2 : UserControl
    {
        public SyncStatusPanel2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the model back from DataContext, so it is null until assigned or whenever the data
        /// context holds another type.
        /// </summary>
        public ISyncSetupPresentationModel Model
        {
            get { return DataContext as ISyncSetupPresentationModel; }
            set
            {
                // DataContext is set first because the following lines read the model through the
                // getter, which takes it from DataContext.
                DataContext = value; 
                ShowClocksAndDeltas(Model.SyncMaster.SyncDevice);
                Model.Mag.PropertyChanged += Mag_PropertyChanged;
                
                // AddValueChanged attaches to the given instance, so only the SyncMaster and
                // Transceiver present at assignment are watched; the null-conditional skips
                // registration when no descriptor is found.
                DependencyPropertyDescriptor.FromProperty(SyncMaster.SyncDeviceProperty, typeof(SyncMaster))?.AddValueChanged(Model.SyncMaster, OnSyncDeviceChanged);
                DependencyPropertyDescriptor.FromProperty(Transceiver.FirmwareVersionProperty, typeof(Transceiver))?.AddValueChanged(Model.Transceiver, OnFirmwareVersionProperty);
                DependencyPropertyDescriptor.FromProperty(Transceiver.ProtocolVersionProperty, typeof(Transceiver))?.AddValueChanged(Model.Transceiver, OnTxcvrProtocolVersionProperty);
                DependencyPropertyDescriptor.FromProperty(Transceiver.HasGpsProperty, typeof(Transceiver))?.AddValueChanged(Model.Transceiver, OnTxcvrHasGpsChanged);
                DependencyPropertyDescriptor.FromProperty(Transceiver.HasLockProperty, typeof(Transceiver))?.AddValueChanged(Model.Transceiver, OnTxcvrHasLockChanged);
                DependencyPropertyDescriptor.FromProperty(Transceiver.SyncPrecisionProperty, typeof(Transceiver))?.AddValueChanged(Model.Transceiver, OnTxcvrSyncPrecisionChanged);
            }
        }

        private void OnFirmwareVersionProperty(object sender, EventArgs e)
        {
            UpdateTransceiverUi();
        }

        private void OnTxcvrProtocolVersionProperty(object sender, EventArgs e)
        {
            UpdateTransceiverUi();
        }

        private void OnTxcvrSyncPrecisionChanged(object sender, EventArgs e)
        {
            UpdateTransceiverUi();
        }

        private void OnTxcvrHasLockChanged(object sender, EventArgs e)
        {
            UpdateTransceiverUi();
        }

        private void OnTxcvrHasGpsChanged(object sender, EventArgs e)
        {
            UpdateTransceiverUi();
        }

        

        /// <summary>
        /// Rebuilds the whole transceiver display from current values rather than from the property
        /// that changed, which lets all five notifications share it.
        /// </summary>
        private void UpdateTransceiverUi()
        {
            TransceiverTypeTB.ToolTip = $"Transceiver v{Model.Transceiver.FirmwareVersion} using protocol {Model.Transceiver.Protocol?.Version}";
            // A missing transceiver firmware or the null protocol hides the panel, but the status
            // text below is still recomputed.
            if (Model.Transceiver.FirmwareVersion == FirmwareVersions.NoTxcvr || Model.Transceiver.Protocol?.Id == Protocols.TxcvrNull.Id)
            {
                TransceiverPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                TransceiverPanel.Visibility = Visibility.Visible;
                TransceiverTypeTB.Text = "Transceiver ";
                TransceiverStatusTB.Foreground = Brushes.Black;
            }
            
            // Comparing with true treats any value other than true as having no GPS.
            if (Model.Transceiver.HasGps == true)
            {
                if (Model.Transceiver.HasLock)
                {
                    // For example, a SyncPrecision of 2.5 ms yields "Satellite synced (2.5ms)".
                    double qualityMs = Model.Transceiver.SyncPrecision.TotalMilliseconds;
                    TransceiverStatusTB.Text = $"Satellite synced ({qualityMs}ms)";
                    TransceiverStatusTB.Foreground = Brushes.Black;
                }
                else
                {
                    TransceiverStatusTB.Text = "No satellite lock";
                    TransceiverStatusTB.Foreground = Brushes.Red;
                }
            }
            else
            {
                // Foreground is not set here; it is black if the visible-panel branch above ran,
                // otherwise it keeps whatever colour it had.
                TransceiverStatusTB.Text = "Satellite sync n/a";
            }
        }

        private void OnSyncDeviceChanged(object sender, EventArgs e)
        {
            ShowClocksAndDeltas(Model.SyncMaster.SyncDevice);
            UpdateTransceiverUi();
        }

        /// <summary>
        /// Only a change of Structure triggers a refresh; other mag property changes are ignored.
        /// </summary>
        void Mag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Structure")
            {
                ShowClocksAndDeltas(Model.SyncMaster.SyncDevice);
            }
        }

        private void ShowClocksAndDeltas(SyncDevices syncDevice)
        {
            bool hasInternalGps = Model.Mag.Structure.HasInternalGPS;
        }

        private void SetClockManuallyButton_Click(object sender, RoutedEventArgs e)
        {
            Model.SetTimeManually();
        }

        /// <summary>
        /// Checks run in a fixed order: the topside-timestamp prompt, then manual sync, which sets
        /// the time by hand and stops, then the transceiver GPS prompt; answering No to either
        /// prompt cancels before SynchronizeMag runs.
        /// </summary>
        private void SetClockButton_Click(object sender, RoutedEventArgs e)
        {
            if (Model.Mag.UseTopsideTimestamp)
            {
                if (MessageBox.Show(
                    "BOB is topside time-stamping and ignores the mag clock.\nWould you like to set the mag clock anyway?",
                    "Set Mag Clock",
                    MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
            }

            if (Model.SyncMaster.SyncDevice == SyncDevices.Manual)
            {
                Model.SetTimeManually();
                return;
            }

            if (Model.Transceiver.HasGps == true)
            {
                if (MessageBox.Show(
                    "Transceiver is set to auto-sync the mag. Setting the clock will be overridden next time the transceiver receives a fix." +
                    "\r\nContinue?",
                    "Set Mag Clock",
                    MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
            }

            MagCommands.SynchronizeMag.Execute(null);
        }

        /// <summary>
        /// Topside timestamping needs a reference clock, so choosing no reference clock while it is
        /// on is undone by switching the sync device back to Transceiver.
        /// </summary>
        private void NoRefClockRB_OnChecked(object sender, RoutedEventArgs e)
        {
            if (Model.Mag.UseTopsideTimestamp)
            {
                MessageBox.Show(
                    "You must have a reference clock to use topside timestamping.",
                    "Option not valid",
                    MessageBoxButton.OK);
                Model.SyncMaster.SyncDevice = SyncDevices.Transceiver;
            }
        }

        /// <summary>
        /// The reverse of the check above: with a manual sync device the topside timestamp checkbox
        /// is unchecked again.
        /// </summary>
        private void UseTopsideTimingCB_OnChecked(object sender, RoutedEventArgs e)
        {
            if (Model.SyncMaster.SyncDevice == SyncDevices.Manual)
            {
                MessageBox.Show(
                    "You must have a reference clock to use topside timestamping.",
                    "Option not valid",
                    MessageBoxButton.OK);
                UseTopsideTimingCB.IsChecked = false;
            }
        }

        private void CheckStatusButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Every connection status except Disconnected, including intermediate ones, sends the
            // status request.
            if (Model.Mag.Connection.ConnectionStatus  != DeviceConnectionStatus.Disconnected)
            {
                TxcvrCommands.GetTxcvrStatus.Execute(null);
            }
            else
            {
                User.Tell("Status not available\nMag disconnected");
            }
        }

        private void RefreshTime_OnClick(object sender, RoutedEventArgs e)
        {
            MagCommands.GetTime.Execute(null);
        }
    }
}
