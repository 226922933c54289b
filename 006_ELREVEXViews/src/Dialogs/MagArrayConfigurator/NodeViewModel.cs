/*
 * Wraps a mag-array Node for a configuration dialog. The constructor copies the serial number and
 * a derived type label, and UpdateFromNode refreshes status and per-sensor flags from the node.
 * Sensor toggles go through SetSensor, which builds a new enabled-sensor bitmask from the node's
 * current flags and sends it through MagCommands without changing the node itself. Slot assignment
 * is two-way: setting SlotVM unlinks both previous partners, links the new pair and revalidates.
 * Save copies the chosen slot back to the node, and IsDirty compares the two. NullNode and
 * SlotViewModel.NullSlot stand for "no link".
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Mag;

using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace ELREVEX.Views.Dialogs.MagArrayConfigurator
{
    public partial class NodeViewModel : ObservableValidator
    {
        public Node? Node { get; set; }
        public bool IsConfigurable { get; set; }

        // Constructor
        public NodeViewModel(Node? node, bool isConfigurable = true)
        {
            // A null node leaves every property at its default, with IsConfigurable false;
            // NullNode is built this way, so nothing below may dereference node.
            if (node is null)
                return;

            Node = node;
            IsConfigurable = isConfigurable;

            SerialNumber = node.SerialNumber;
            // A node with a mag sensor plus any other sensor is "AiO", mag alone is "Mag", and no
            // mag is "Acc"; for example, mag and tilt give a count of 2, so "AiO".
            if (node.Sensors.Has(SensorType.Mag))
            {
                if (node.Sensors.Count > 1)
                    Type = "AiO";
                else
                    Type = "Mag";
            }
            else
            {
                Type = "Acc";
            }

            UpdateFromNode(node, isConfigurable);
        }

        public void UpdateFromNode(Node? node, bool isConfigurable = true)
        {
            // Needs a non-null node; a null argument throws here.
            IsMaster = node!.IsMaster;
            IsConfigurable = isConfigurable;

            IsOnline = node.IsOnline;
            IsPowerOn = node.IsPowerOn;
            IsTerminatorOn = node.IsTerminatorOn;

            HasMag = node.Sensors.Has(SensorType.Mag);
            // A sensor counts as enabled only while the node is online; when the sensor is absent,
            // its enabled flag keeps whatever value it had before.
            if (HasMag)
                IsMagEnabled = IsOnline && node.EnabledSensorTypes.Contains(SensorType.Mag);

            HasDepth = node.Sensors.Has(SensorType.Pressure);
            if (HasDepth)
                IsDepthEnabled = IsOnline && node.EnabledSensorTypes.Contains(SensorType.Pressure);

            HasTilt = node.Sensors.Has(SensorType.Tilt);
            if (HasTilt)
                IsTiltEnabled = IsOnline && node.EnabledSensorTypes.Contains(SensorType.Tilt);

            HasAltimeter = node.Sensors.Has(SensorType.Altimeter);
            if (HasAltimeter)
                AltimeterIsEnabled = IsOnline && node.EnabledSensorTypes.Contains(SensorType.Altimeter);
        }

        /// <summary>
        /// Equals treats two nulls as equal, so a node with no stored slot and a null slot view
        /// model is not dirty.
        /// </summary>
        public bool IsDirty => !Equals(SlotVM?.Slot, Node?.Slot);

        public static NodeViewModel NullNode = new NodeViewModel(null);

        /// <summary>
        /// Runs for SlotVM: an online node must have a real slot, and an offline node passes
        /// without one. It assumes the validated object is a NodeViewModel.
        /// </summary>
        public static ValidationResult? ValidateSlot(SlotViewModel? slotVM, ValidationContext context)
        {
            var nodeVM = context.ObjectInstance as NodeViewModel;
            if(nodeVM!.IsOnline)
            {
                if (slotVM is null || ReferenceEquals(slotVM, SlotViewModel.NullSlot))
                    return new ValidationResult("Module location not set.");
            }
            return ValidationResult.Success;
        }
        public void Validate()
        {
            ValidateAllProperties();
        }

        [RelayCommand]
        private void ResetNode()
        {
            MagCommands.ResetMagArrayNode.Execute(SerialNumber);
        }

        // Methods
        public void Save()
        {
            // Stores the chosen slot, or null when SlotVM is null; Node must be set.
            Node!.Slot = SlotVM?.Slot;
        }
        public void CancelEdit()
        { }

        public void SetMag(bool isEnabled)
        {
            SetSensor(isEnabled, SensorType.Mag, MagArraySensorFlag.Mag);
        }
        public void SetTilt(bool isEnabled)
        {
            SetSensor(isEnabled, SensorType.Tilt, MagArraySensorFlag.Tilt);
        }
        public void SetDepth(bool isEnabled)
        {
            SetSensor(isEnabled, SensorType.Pressure, MagArraySensorFlag.Depth);
        }
        public void SetAltimeter(bool isEnabled)
        {
            SetSensor(isEnabled, SensorType.Altimeter, MagArraySensorFlag.Altimeter);
        }

        private void SetSensor(bool isEnabled, SensorType sensorType, byte sensorFlag)
        {
            // A node that is not configurable shows the explanation, runs GetMagArrayNodeIds and
            // returns without sending any sensor change.
            if (!IsConfigurable)
            {
                User.ShowMessageBox("Without a transceiver, sensors are configurable only on the master node.\r\n"
                                + "You must connect the serial port to this node to make it master, or to a transceiver.", "Enabling/Disabling Sensor");
                MagCommands.GetMagArrayNodeIds.Execute(null);
                return;
            }

            if (!Node!.Sensors.Has(sensorType))
            {
                User.Tell($"No {sensorType} sensor to activate on node {SerialNumber}", false);
                return;
            }

            // Starts from the node's current mask so other sensors keep their state; for example,
            // flags 0b0101 with bit 0b0010 enabled give 0b0111, sent as hex "7".
            byte sensorFlags = Node!.EnabledSensorFlag;
            if (isEnabled)
                sensorFlags |= sensorFlag;
            else
                sensorFlags &= (byte)~sensorFlag;

            var args = new ConfigureSensorCommandArgs()
            {
                NodeId = SerialNumber,
                SensorFlag = sensorFlags.ToString("X1")
            };
            // The node's own flags and the Is...Enabled properties do not change here; they change
            // only on a later UpdateFromNode.
            MagCommands.ConfigureSensors.Execute(args);
        }

        public void Clear()
        {
            // Writes the backing field directly, so no change notification or OnSlotVMChanging
            // linking runs, and the slot may still point at this view model.
            _slotVM = null;
            Node = null;
        }
    }

    partial class NodeViewModel
    {
        [ObservableProperty]
        private string _serialNumber = string.Empty;
        [ObservableProperty]
        private string _name = string.Empty;
        [ObservableProperty]
        private string _type = string.Empty;
        [ObservableProperty]
        private string _description = string.Empty;

        /// <summary>
        /// Every change is validated through ValidateSlot; the default is NullSlot, not null.
        /// </summary>
        [ObservableProperty]
        [NotifyDataErrorInfo]
        [CustomValidation(typeof(NodeViewModel), nameof(ValidateSlot))]
        private SlotViewModel? _slotVM = SlotViewModel.NullSlot;

        [ObservableProperty]
        private bool _isMaster;
        [ObservableProperty]
        private bool _isSelected;
        [ObservableProperty]
        private bool _isOnline;
        [ObservableProperty]
        private bool? _isPowerOn;
        [ObservableProperty]
        private bool _isTerminatorOn;
        [ObservableProperty]
        private bool _hasChangedProperty;
        [ObservableProperty]
        private bool _hasMag;
        [ObservableProperty]
        private bool _isMagEnabled;
        [ObservableProperty]
        private bool _hasTilt;
        [ObservableProperty]
        private bool _isTiltEnabled;
        [ObservableProperty]
        private bool _hasDepth;
        [ObservableProperty]
        private bool _isDepthEnabled;
        [ObservableProperty]
        private bool _hasAltimeter;
        [ObservableProperty]
        private bool _altimeterIsEnabled;
        [ObservableProperty]
        private bool _isMasterAltimeter;
        [ObservableProperty]
        private double? _latency;

        /// <summary>
        /// Keeps the linked slot's selection in step with the node.
        /// </summary>
        partial void OnIsSelectedChanged(bool value)
        {
            if (SlotVM is not null)
                SlotVM.IsSelected = value;
        }
        partial void OnIsPowerOnChanged(bool? value)
        {
        }
        partial void OnIsTerminatorOnChanged(bool value)
        {
        }
        /// <summary>
        /// Runs before the new value is stored, so SlotVM here is still the old slot.
        /// </summary>
        partial void OnSlotVMChanging(SlotViewModel? value)
        {
            if (value is null)
                return;
            if(value.NodeVM is null)
                value.NodeVM = NullNode;
            // A real node holding the incoming slot is given NullSlot, which reruns this handler
            // on that node and resets the slot's NodeVM to NullNode.
            if (!ReferenceEquals(value.NodeVM, NullNode))
                value.NodeVM.SlotVM = SlotViewModel.NullSlot;

            var oldSlot = SlotVM;
            // When the previous slot is null, the handler returns before the new slot is linked to
            // this node.
            if (oldSlot is null)
                return;

            oldSlot.IsSelected = false;
            oldSlot.NodeVM = NullNode;

            value.IsSelected = this.IsSelected;
            value.NodeVM = this;
            this.Validate();
        }
    }
}
