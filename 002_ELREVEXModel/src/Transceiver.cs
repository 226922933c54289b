/*
 * Holds the observable state of the connected transceiver as WPF dependency properties, so views
 * can bind to it. This state covers firmware and protocol versions, GPS availability and lock,
 * sync precision, power readings and clock values. Protocol and ProtocolVersion are kept in step
 * both ways: the Protocol setter writes ProtocolVersion, and the ProtocolVersion change callback
 * looks the protocol up again. A change of protocol or firmware version clears the GPS status.
 * Changes to HasLock or HasGps ask the attached SyncMaster, if there is one, to refresh its list
 * of sync devices. Most other change callbacks are empty virtual hooks.
 */
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events.Errors;
using Prism.Events;
using System;
using System.Windows;

namespace ELREVEX.Model
{
    /// <summary>
    /// As a DependencyObject it has thread affinity: its dependency properties can only be read and
    /// written on the thread that created the instance.
    /// </summary>
    public class Transceiver : DependencyObject, ITransceiver
    {

        public IEventAggregator EventAggregator { get; }
        public string NodeId { get; } = "0";

        /// <summary>
        /// Starts at the original transceiver protocol, while ProtocolVersion starts at its own
        /// default, an empty Version; the two only line up once one of them is changed.
        /// </summary>
        Infrastructure.Mag.Protocol _protocol = Infrastructure.Mag.Protocols.TxcvrOriginal;
        public ISyncMaster SyncMaster { get; set; }

        public Infrastructure.Mag.Protocol Protocol
        {
            get => _protocol;
            set
            {
                // _protocol is assigned before ProtocolVersion on purpose. Setting ProtocolVersion
                // runs OnProtocolVersionChanged, which sets Protocol again to the protocol looked
                // up for that version. When the lookup returns this same object, the inequality
                // check ends the re-entry.
                if (_protocol != value) {
                    _protocol = value;
                    ProtocolVersion = _protocol.Version;
                    ResetGpsStatus();
                    // Runs after the GPS reset with a null parameter, so handlers of the shared
                    // command already see the new Protocol and ProtocolVersion.
                    Infrastructure.Commands.CommunicationCommands.SetTxcvrApi.Execute(null);
                    User.Tell($"Changed to Transceiver Protocol {Protocol.Version}",MessageTypes.Information, false);
                }
            }
        }

            
        

        public Transceiver(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
        }




        /// <summary>
        /// Setting HasGps to null and HasLock to false fires their change callbacks when the values
        /// differ, which refreshes SyncMaster's device list. LastGpsSyncTime becomes
        /// DateTime.MinValue here, not its registered null default.
        /// </summary>
        private void ResetGpsStatus()
        {
            HasGps = null;
            HasLock = false;
            SyncPrecision = TimeSpan.Zero;
            LastGpsSyncTime = DateTime.MinValue;
        }




        public static readonly DependencyProperty ProtocolVersionProperty = DependencyProperty.Register(
            "ProtocolVersion",
            typeof(Version),
            typeof(Transceiver),
            new PropertyMetadata(new Version(), OnProtocolVersionChanged));

        public Version ProtocolVersion
        {
            get => (Version)GetValue(ProtocolVersionProperty);
            set => SetValue(ProtocolVersionProperty, value);
        }


        /// <summary>
        /// Each static callback casts the sender and forwards to a virtual instance handler, so
        /// subclasses can override the reaction; every property below follows this pattern.
        /// </summary>
        private static void OnProtocolVersionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((Transceiver)d).OnProtocolVersionChanged(e);


        protected virtual void OnProtocolVersionChanged(DependencyPropertyChangedEventArgs e)
        {
            // Version's == compares the version numbers, so a different Version object holding the
            // same numbers does not trigger a protocol lookup.
            if ((Version)e.NewValue != (Version)e.OldValue)
                Protocol = Protocols.GetTxcvrProtocolByVersion(ProtocolVersion);
        }





        public static readonly DependencyProperty FirmwareVersionProperty = DependencyProperty.Register(
            "FirmwareVersion",
            typeof(Version),
            typeof(Transceiver),
            new PropertyMetadata(FirmwareVersions.NoTxcvr, OnFirmwareVersionChanged));

        public Version FirmwareVersion
        {
            get => (Version)GetValue(FirmwareVersionProperty);
            set => SetValue(FirmwareVersionProperty, value);
        }


        private static void OnFirmwareVersionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((Transceiver)d).OnFirmwareVersionChanged(e);


        protected virtual void OnFirmwareVersionChanged(DependencyPropertyChangedEventArgs e)
        {
            // Any change of firmware version, including to or from NoTxcvr, puts HasGps, HasLock,
            // SyncPrecision and LastGpsSyncTime back to their reset values.
            if ((Version)e.NewValue != (Version)e.OldValue)
                ResetGpsStatus();
        }





        public static readonly DependencyProperty HasLockProperty = DependencyProperty.Register(
            "HasLock",
            typeof(bool),
            typeof(Transceiver),
            new PropertyMetadata(false, OnHasLockChanged));

        public bool HasLock
        {
            get => (bool)GetValue(HasLockProperty);
            set => SetValue(HasLockProperty, value);
        }


        private static void OnHasLockChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((Transceiver)d).OnHasLockChanged(e);


        protected virtual void OnHasLockChanged(DependencyPropertyChangedEventArgs e)
        {
            // With no SyncMaster attached the new value is only stored. Otherwise every change
            // triggers a refresh, including the drop to false inside ResetGpsStatus.
            SyncMaster?.UpdateAvailableSyncDevices();
        }





        public static readonly DependencyProperty HasGpsProperty = DependencyProperty.Register(
            "HasGps",
            typeof(bool?),
            typeof(Transceiver),
            new PropertyMetadata(null, OnHasGpsChanged));

        public bool? HasGps
        {
            get => (bool?)GetValue(HasGpsProperty);
            set => SetValue(HasGpsProperty, value);
        }


        private static void OnHasGpsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((Transceiver)d).OnHasGpsChanged(e);


        protected virtual void OnHasGpsChanged(DependencyPropertyChangedEventArgs e)
        {
            // Same refresh as for HasLock; a reset back to null also triggers it whenever the
            // previous value was true or false.
            SyncMaster?.UpdateAvailableSyncDevices();
        }





        public static readonly DependencyProperty SyncPrecisionProperty = DependencyProperty.Register(
            "SyncPrecision",
            typeof(TimeSpan),
            typeof(Transceiver),
            new PropertyMetadata(TimeSpan.Zero, OnSyncPrecisionChanged));

        public TimeSpan SyncPrecision
        {
            get => (TimeSpan)GetValue(SyncPrecisionProperty);
            set => SetValue(SyncPrecisionProperty, value);
        }


        private static void OnSyncPrecisionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((Transceiver)d).OnSyncPrecisionChanged(e);


        protected virtual void OnSyncPrecisionChanged(DependencyPropertyChangedEventArgs e)
        {
        }





        public static readonly DependencyProperty LastGpsSyncTimeProperty = DependencyProperty.Register(
            "LastGpsSyncTime",
            typeof(DateTime?),
            typeof(Transceiver),
            new PropertyMetadata(null, OnLastGpsSyncTimeChanged));

        public DateTime? LastGpsSyncTime
        {
            get => (DateTime?)GetValue(LastGpsSyncTimeProperty);
            set => SetValue(LastGpsSyncTimeProperty, value);
        }


        private static void OnLastGpsSyncTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((Transceiver)d).OnLastGpsSyncTimeChanged(e);


        protected virtual void OnLastGpsSyncTimeChanged(DependencyPropertyChangedEventArgs e)
        {
        }





        public static readonly DependencyProperty VoltageProperty = DependencyProperty.Register(
            "Voltage",
             typeof(double?),
            typeof(Transceiver),
            new PropertyMetadata(0d, OnVoltageChanged));

        public double? Voltage
        {
            get => (double?)GetValue(VoltageProperty);
            set => SetValue(VoltageProperty, value);
        }


        private static void OnVoltageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((Transceiver)d).OnVoltageChanged(e);


        protected virtual void OnVoltageChanged(DependencyPropertyChangedEventArgs e)
        {
        }




        public static readonly DependencyProperty AmperageProperty = DependencyProperty.Register(
            "Amperage",
            typeof(double?),
            typeof(Transceiver),
            new PropertyMetadata(0d, OnAmperageChanged));

        public double? Amperage
        {
            get => (double?)GetValue(AmperageProperty);
            set => SetValue(AmperageProperty, value);
        }


        private static void OnAmperageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((Transceiver)d).OnAmperageChanged(e);


        protected virtual void OnAmperageChanged(DependencyPropertyChangedEventArgs e)
        {
        }


        public static readonly DependencyProperty WattageProperty = DependencyProperty.Register(
            "Wattage",
            typeof(double?),
            typeof(Transceiver),
            new PropertyMetadata(0d, OnWattageChanged));

        public double? Wattage
        {
            get => (double?)GetValue(WattageProperty);
            set => SetValue(WattageProperty, value);
        }


        private static void OnWattageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((Transceiver)d).OnWattageChanged(e);


        protected virtual void OnWattageChanged(DependencyPropertyChangedEventArgs e)
        {
        }





        public static readonly DependencyProperty FirmwareChecksumProperty = DependencyProperty.Register(
            "FirmwareChecksum",
            typeof(string),
            typeof(Transceiver),
            new PropertyMetadata(null, OnFirmwareChecksumChanged));

        public string FirmwareChecksum
        {
            get => (string)GetValue(FirmwareChecksumProperty);
            set => SetValue(FirmwareChecksumProperty, value);
        }


        private static void OnFirmwareChecksumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((Transceiver)d).OnFirmwareChecksumChanged(e);


        protected virtual void OnFirmwareChecksumChanged(DependencyPropertyChangedEventArgs e)
        {
        }




        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register(
            "Time",
            typeof(DateTime),
            typeof(Transceiver),
            new PropertyMetadata(new DateTime(), OnTimeChanged));

        public DateTime Time
        {
            get => (DateTime)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }


        private static void OnTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((Transceiver)d).OnTimeChanged(e);


        protected virtual void OnTimeChanged(DependencyPropertyChangedEventArgs e)
        {
        }



        public static readonly DependencyProperty TimeUpdatedProperty = DependencyProperty.Register(
            "TimeUpdated",
            typeof(DateTime),
            typeof(Transceiver),
            new PropertyMetadata(new DateTime(), OnTimeUpdatedChanged));

        public DateTime TimeUpdated
        {
            get => (DateTime)GetValue(TimeUpdatedProperty);
            set => SetValue(TimeUpdatedProperty, value);
        }


        private static void OnTimeUpdatedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((Transceiver)d).OnTimeUpdatedChanged(e);


        protected virtual void OnTimeUpdatedChanged(DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
