/*
 * Drives a WPF panel that shows which device the sync master uses as its clock source and lets the
 * user set the mag's clock. Setting Model stores it as the DataContext, binds the clock combo box
 * to the sync master's SyncDevice, and subscribes to sync-device and Mag.Structure changes, each
 * of which reruns ShowClocksAndDeltas. A combo box selection change rebinds the two clock fields
 * to whichever model object the chosen device reads from. The Set Clock button either sends a date
 * and time built from the manual fields or asks the mag to synchronize. Model must be assigned
 * before any of these handlers run, because each one dereferences it.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Model;
using ELREVEX.Views.Shared;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ELREVEX.Views.Setup
{
    public partial class SyncStatusPanel : UserControl
    {
        public TimeSpan TimeSpanZero => TimeSpan.Zero;

        public SyncStatusPanel()
        {
            this.InitializeComponent();
        }

        public ISyncSetupPresentationModel Model
        {
            // A DataContext of another type makes this cast throw, and no DataContext makes it
            // return null.
            get => (ISyncSetupPresentationModel)this.DataContext;
            set
            {
                this.DataContext = value;
                // Selector.SelectedItem binds two-way by default, so choosing an item writes
                // SyncDevice back, and that change reaches OnSyncDeviceChanged through the
                // descriptor hook added below.
                this.Bind(this.Model.SyncMaster, nameof(ELREVEX.Model.SyncMaster.SyncDevice), this.ClockComboBox, ComboBox.SelectedItemProperty);
                // Pushes the current SyncDevice into the combo box now rather than when the
                // binding engine next updates it.
                this.ClockComboBox.GetBindingExpression(ComboBox.SelectedItemProperty)?.UpdateTarget();
                this.ShowClocksAndDeltas(this.Model.SyncMaster.SyncDevice);
                this.Model.Mag.PropertyChanged += this.Mag_PropertyChanged;
                // DependencyPropertyDescriptor gives change notification for a dependency property
                // from outside its owner; FromProperty can return null, hence the null-conditional
                // call.
                DependencyPropertyDescriptor.FromProperty(ELREVEX.Model.SyncMaster.SyncDeviceProperty, typeof(ELREVEX.Model.SyncMaster))?.AddValueChanged(this.Model.SyncMaster, OnSyncDeviceChanged);
                DependencyPropertyDescriptor.FromProperty(Transceiver.HasGpsProperty, typeof(Transceiver))?.AddValueChanged(this.Model.Transceiver, this.OnTransceiverHasGpsChanged);
            }
        }

        /// <summary>
        /// Subscribed to Transceiver.HasGps changes but takes no action.
        /// </summary>
        private void OnTransceiverHasGpsChanged(object sender, System.EventArgs e)
        {
        }

        private void OnSyncDeviceChanged(object sender, EventArgs e)
        {
            this.ShowClocksAndDeltas(this.Model.SyncMaster.SyncDevice);
        }

        private void Mag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to Structure, because HasInternalGPS on the structure decides whether
            // the combo box panel is enabled.
            if (e.PropertyName == nameof(ELREVEX.Model.Mag.Structure))
            {
                this.ShowClocksAndDeltas(this.Model.SyncMaster.SyncDevice);
            }
        }

        private void ClockComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs before the bindings change, so the panel's enabled state and the manual panel's
            // visibility follow the new device even when the switch binds nothing.
            this.ShowClocksAndDeltas(this.Model.SyncMaster.SyncDevice);
            // SetBinding replaces any earlier binding on the same property, so each case only has
            // to set what it uses. IntegratedGPS and Nothing bind nothing, so whatever the
            // previous source bound stays in place.
            switch (this.Model.SyncMaster.SyncDevice)
            {
                case SyncDevices.GPS:
                    // GPS: both fields take their offset from GPSTimeOffset and count as live only
                    // while the GPS connection reports IsConnected.
                    this.Bind(this.Model.GPS, nameof(ELREVEX.Model.GPS.GPSTimeOffset), SyncDeviceClock, ClockField.TimeOffsetProperty);
                    this.Bind(this.Model.GPS, nameof(ELREVEX.Model.GPS.GPSTimeOffset), SyncDeviceClockDate, ClockField.TimeOffsetProperty);
                    this.Bind(this.Model.GPS.Connection, nameof(ELREVEX.Model.DeviceConnection.IsConnected), SyncDeviceClock, ClockField.IsLiveProperty);
                    this.Bind(this.Model.GPS.Connection, nameof(ELREVEX.Model.DeviceConnection.IsConnected), SyncDeviceClockDate, ClockField.IsLiveProperty);
                    break;

                case SyncDevices.Computer:
                    // Computer: fixed local values instead of bindings, giving a zero offset and a
                    // field that always counts as live.
                    this.SyncDeviceClock.TimeOffset = TimeSpan.Zero;
                    this.SyncDeviceClockDate.TimeOffset = TimeSpan.Zero;
                    this.SyncDeviceClock.IsLive = true;
                    this.SyncDeviceClockDate.IsLive = true;
                    break;

                case SyncDevices.Transceiver:
                    // Transceiver binds only IsLive, so TimeOffset keeps whatever the previously
                    // selected device set.
                    this.Bind(this.Model.Mag.Connection, nameof(ELREVEX.Model.DeviceConnection.IsConnected), SyncDeviceClock, ClockField.IsLiveProperty);
                    this.Bind(this.Model.Mag.Connection, nameof(ELREVEX.Model.DeviceConnection.IsConnected), SyncDeviceClockDate, ClockField.IsLiveProperty);
                    break;

                case SyncDevices.IntegratedGPS:
                case SyncDevices.Nothing:
                    break;

                case SyncDevices.Manual:
                    this.Bind(this.Model.Mag, nameof(ELREVEX.Model.Mag.MagTimeOffset), this.SyncDeviceClock, ClockField.TimeOffsetProperty);
                    this.Bind(this.Model.Mag, nameof(ELREVEX.Model.Mag.MagTimeOffset), this.SyncDeviceClockDate, ClockField.TimeOffsetProperty);
                    this.Bind(this.Model.Mag.Connection, nameof(ELREVEX.Model.DeviceConnection.IsConnected), this.SyncDeviceClock, ClockField.IsLiveProperty);
                    this.Bind(this.Model.Mag.Connection, nameof(ELREVEX.Model.DeviceConnection.IsConnected), this.SyncDeviceClockDate, ClockField.IsLiveProperty);

                    // If clock drops to manual then set current time
                    var time = DateTime.UtcNow;

                    // Fills the manual fields with the current UTC time as 24-hour two-digit
                    // parts, so 14:05:09 UTC gives "14", "05" and "09".
                    this.DatePicker.SelectedDate = time.Date;
                    this.HoursTextBox.Text = time.ToString("HH");
                    this.MinutesTextBox.Text = time.ToString("mm");
                    this.SecondsTextBox.Text = time.ToString("ss");
                    break;
            }
        }

        /// <summary>
        /// Only the manual panel depends on syncDevice; the combo box panel depends on the mag
        /// structure alone.
        /// </summary>
        private void ShowClocksAndDeltas(ELREVEX.Infrastructure.SyncDevices syncDevice)
        {
            // GPS is required on master devices with Internal GPS
            this.ClockComboBoxPanel.IsEnabled = !this.Model.Mag.Structure.HasInternalGPS;

            // The Manual Clock panel
            this.ManualTimePanel.Visibility = (syncDevice == SyncDevices.Manual).ToVisibility();
        }

        /// <summary>
        /// Builds a binding whose path is prop1 on the plain object dp1 and attaches it to prop2 on
        /// dp2, replacing any binding already there; the binding mode is the target property's
        /// default.
        /// </summary>
        private void Bind(object dp1, string prop1, DependencyObject dp2, DependencyProperty prop2)
        {
            var binding = new Binding(prop1)
            {
                Source = dp1,
            };

            BindingOperations.SetBinding(dp2, prop2, binding);
        }

        public bool IsMagDateShowing
        {
            get { return (bool)this.GetValue(IsMagDateShowingProperty); }
            set { this.SetValue(IsMagDateShowingProperty, value); }
        }

        /// <summary>
        /// Defaults to true; each change is forwarded to the virtual hook below.
        /// </summary>
        public static readonly DependencyProperty IsMagDateShowingProperty =
            DependencyProperty.Register(nameof(IsMagDateShowing), typeof(bool), typeof(SyncStatusPanel),
                new FrameworkPropertyMetadata(true, OnIsMagDateShowingChanged)
            );

        private static void OnIsMagDateShowingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (SyncStatusPanel)d;
            var oldIsMagDateShowing = (bool)e.OldValue;
            // Reads the new value back through the property, which inside the callback matches
            // e.NewValue.
            var newIsMagDateShowing = m.IsMagDateShowing;
            m.OnIsMagDateShowingChanged(oldIsMagDateShowing, newIsMagDateShowing);
        }

        /// <summary>
        /// Empty hook that a derived class can override to react to the change.
        /// </summary>
        protected virtual void OnIsMagDateShowingChanged(
            bool oldIsMagDateShowing, bool newIsMagDateShowing)
        {
        }

        public bool IsSetClockButtonHighlighted
        {
            get { return (bool)this.GetValue(IsSetClockButtonHighlightedProperty); }
            set { this.SetValue(IsSetClockButtonHighlightedProperty, value); }
        }

        /// <summary>
        /// Same pattern as IsMagDateShowing: default true, forwarded to a virtual hook.
        /// </summary>
        public static readonly DependencyProperty IsSetClockButtonHighlightedProperty =
            DependencyProperty.Register(nameof(IsSetClockButtonHighlighted), typeof(bool), typeof(SyncStatusPanel),
                new FrameworkPropertyMetadata(true, OnIsSetClockButtonHighlightedChanged)
            );

        private static void OnIsSetClockButtonHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (SyncStatusPanel)d;
            var oldIsSetClockButtonHighlighted = (bool)e.OldValue;
            var newIsSetClockButtonHighlighted = m.IsSetClockButtonHighlighted;
            m.OnIsSetClockButtonHighlightedChanged(oldIsSetClockButtonHighlighted, newIsSetClockButtonHighlighted);
        }

        protected virtual void OnIsSetClockButtonHighlightedChanged(
            bool oldIsSetClockButtonHighlighted, bool newIsSetClockButtonHighlighted)
        {
        }

        private void SetClockButton_Click(object sender, RoutedEventArgs e)
        {
            // When the mag clock is being ignored, Yes clears that flag, No continues with the
            // flag unchanged, and Cancel aborts without setting any clock.
            if (this.Model.Mag.UseTopsideTimestamp)
            {
                var result = MessageBox.Show("BOB is set to ignore the mag clock.\nWould you like to use the mag clock instead?", "Set Mag Clock", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Yes)
                {
                    Model.Mag.UseTopsideTimestamp = false;
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            // Manual mode sends a user-entered date and time; any other device sends
            // SynchronizeMag with no parameter.
            if (this.Model.SyncMaster.SyncDevice == SyncDevices.Manual)
            {
                // An empty date picker stops here, before the time fields are read.
                if (DatePicker.SelectedDate is null)
                {
                    MessageBox.Show("You must enter a valid date", "Error setting Mag time manually", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Time from UI
                if (!this.ValidateTime(out var time))
                {
                    MessageBox.Show("You must enter a valid time", "Error setting Mag time manually", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Add to Date Part
                var newDateTime = DatePicker.SelectedDate.Value;
                // The picked date is at midnight, so adding a parsed 13:45:30 gives that day at
                // 13:45:30.
                newDateTime = newDateTime.Add(time);
                MagCommands.SetTimeManually.Execute(newDateTime);
            }
            else
            {
                // Tell the mag to set it's clock
                MagCommands.SynchronizeMag.Execute(null);
            }
        }

        /// <summary>
        /// Selecting all on focus means typing replaces the old two-digit value instead of
        /// appending to it.
        /// </summary>
        private void TimeTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }

        private bool ValidateTime(out TimeSpan time)
        {
            try
            {
                // Joins the three boxes as "h:m:s", so "14", "05", "09" parse to 14 h 5 min 9 s;
                // an empty box gives something like "14::09", which fails to parse.
                time = TimeSpan.Parse(this.HoursTextBox.Text + ":" + this.MinutesTextBox.Text + ":" + this.SecondsTextBox.Text);
            }
            catch (Exception)
            {
                // The out parameter must be assigned on every path, so a failure also yields a
                // zero span alongside false.
                time = TimeSpan.Parse("00:00:00");
                return false;
            }

            return true;
        }

        private void TopsideTimeWarning_OnMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the help topic on topside timing when the warning is clicked.
            ViewCommands.ShowHelp.Execute(ELREVEX.Infrastructure.Help.HelpId.TopsideTiming);
        }
    }
}
