using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Model;
using ELREVEX.Views.Dialogs.MagArrayConfigurator;
using Prism.Events;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using Unity;

namespace ELREVEX.Views.Setup.MagArrayConfigurator.MultiPortComposer
{
    public partial class PortToSlotMappingVM : ObservableObject
    {
        #region Private fields
        private readonly IUnityContainer _container;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMag _mag;

        /// <summary>
        /// Fill colours for the status light: dark gray while not initialized, green once
        /// initialized.
        /// </summary>
        private static readonly Brush _offlineBrush = Brushes.DarkGray;
        private static readonly Brush _onlineBrush = Brushes.LawnGreen;
        #endregion

        [ObservableProperty]
        [NotNull]
        private Brush? statusFillBrush = _offlineBrush;

        [ObservableProperty]
        [NotNull]
        private Brush? statusStrokeBrush = Brushes.Black;

        [ObservableProperty]
        [NotNull]
        private Brush? statusTextBrush = Brushes.Black;

        [ObservableProperty]
        [NotNull]
        private string? portName;

        [ObservableProperty]
        private IDeviceConnection? deviceConnection;

        /// <summary>
        /// Starts as the null slot rather than null, so the binding to SlotVM.Name and the
        /// null-slot checks have an object to work with.
        /// </summary>
        [ObservableProperty]
        [NotNull]
        private SlotViewModel? _slotVM = SlotViewModel.NullSlot;

        /// <summary>
        /// Called when the mapping is updated; reset to a no-op on unsubscribe so no stale callback
        /// stays held.
        /// </summary>
        public Action OnMappingUpdated { get; set; } = () => { };

        /// <summary>
        /// Runs on every property change of the connection, not only status changes; the slot and
        /// light refresh always runs.
        /// </summary>
        private void DeviceConnection_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ConnectionStatus")
            {
                // Only the step from Disconnected to Connected asks for the array node ids and
                // sets the array master; other moves into Connected do not.
                if (DeviceConnection is not null && (DeviceConnection.ConnectionStatus == DeviceConnectionStatus.Connected && DeviceConnection.PreviousConnectionStatus == DeviceConnectionStatus.Disconnected))
                {
                    MagCommands.GetMagArrayNodeIds.Execute(null);
                    MagCommands.SetMagArrayMaster.Execute("");
                }
                else if (DeviceConnection is not null && DeviceConnection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
                {
                    // The null node is left untouched so the shared placeholder is never marked
                    // offline.
                    if (SlotVM?.NodeVM is not null && SlotVM.NodeVM != NodeViewModel.NullNode)
                    {
                        SlotVM.NodeVM.IsOnline = false;
                    }
                }
            }

            SlotVM ??= SlotViewModel.NullSlot;

            // A real slot on a connected, named connection takes that name and writes its slot id
            // to the descriptor; every other case clears the slot's connection name.
            if (SlotVM != SlotViewModel.NullSlot && DeviceConnection is not null && DeviceConnection.IsConnected && DeviceConnection.ConnectionName is not null)
            {
                SlotVM.ConnectionName = DeviceConnection.ConnectionName;
                AssignSlotToConnection();
            }
            else
            {
                SlotVM.ConnectionName = string.Empty;
            }

            if (DeviceConnection is not null)
            {
                switch (DeviceConnection.ConnectionStatus)
                {
                    case DeviceConnectionStatus.Connected:
                        {
                            StatusFillBrush = _onlineBrush;
                            StatusStrokeBrush = Brushes.DimGray;
                            StatusTextBrush = Brushes.White;
                            break;
                        }
                    default:
                        {
                            StatusFillBrush = _offlineBrush;
                            StatusStrokeBrush = Brushes.Black;
                            StatusTextBrush = Brushes.Black;
                            break;
                        }
                }
            }
        }

        public PortToSlotMappingVM(IUnityContainer container, IEventAggregator eventAggregator, IMag mag)
        {
            _container = container;
            _eventAggregator = eventAggregator;
            _mag = mag;
        }

        /// <summary>
        /// The finalizer can only run once nothing references this object, so detaching here does
        /// not stop a live connection from keeping it alive.
        /// </summary>
        ~PortToSlotMappingVM()
        {
            UnsubscribeFromEvents();
        }

        // We have to do this explicitly rather than rely on the "weak event listener" pattern.
        // Something weird happens under the hood with the management of the property change subscriptions.
        // Whatever the default timing is for property change listeners, this class is greatly impacted by that timing (why I don't know).
        // Depending on that timing, there should be a blink where the "test" connection has disappeared before any device connections are available,
        // but really it should disappear after all the device connections have been created.
        // If you delay calling UnsubscribeFromEvents() (that is DO NOT unsubscribe), until the property change is finished (which I think happens on a background thread or something),
        // then you will see a delay as the "test" connection is disappeared and the device connections are available.
        // If you unsubscribe here, explicitly, we get the precise timing we want regardless of the underlying observable property event timing.
        // TL;DR: Please don't remove this method.
        public void UnsubscribeFromEvents()
        {
            if (deviceConnection != null)
            {
                deviceConnection.PropertyChanged -= DeviceConnection_PropertyChanged;
            }
            OnMappingUpdated = () => { };
        }

        /// <summary>
        /// Writes the slot id to the descriptor, or -1 when SlotVM has no Slot.
        /// </summary>
        public void AssignSlotToConnection()
        {
            if (DeviceConnection is not null)
            {
                DeviceConnection.DeviceDescriptor.SlotId = SlotVM?.Slot?.Id ?? -1; // -1: no Slot
            }
        }

        /// <summary>
        /// Runs before the field changes, so deviceConnection still holds the old connection to
        /// detach from while the new one is attached.
        /// </summary>
        partial void OnDeviceConnectionChanging(IDeviceConnection? value)
        {
            if (deviceConnection is not null)
            {
                deviceConnection.PropertyChanged -= DeviceConnection_PropertyChanged;
            }

            if (value is not null)
            {
                value.PropertyChanged += DeviceConnection_PropertyChanged;
            }
        }

        /// <summary>
        /// A null slot or no connection changes nothing; the null slot or a slot without Slot
        /// writes -1 to the descriptor.
        /// </summary>
        partial void OnSlotVMChanged(SlotViewModel? value)
        {
            if (value is null || DeviceConnection is null)
            {
                return;
            }

            if (value is not null && value != SlotViewModel.NullSlot && value.Slot is not null)
            {
                DeviceConnection.DeviceDescriptor.SlotId = value.Slot.Id;
            }
            else
            {
                DeviceConnection.DeviceDescriptor.SlotId = SlotId.None;
            }
        }
    }
}
