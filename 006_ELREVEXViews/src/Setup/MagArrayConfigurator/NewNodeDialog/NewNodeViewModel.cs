/*
 * Collects input for a new node through a NodeViewModel that wraps a fresh Node. On save, it
 * copies the serial number, online flag, sensors and any selected slot onto the node. It then adds
 * the node to the mag structure, rebuilds the structure's sensor list, announces the node-list
 * change and asks the view to close.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Views.Dialogs.MagArrayConfigurator;
using ELREVEX.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace ELREVEX.Views.Setup.MagArrayConfigurator.NewNodeDialog
{
    public partial class NewNodeViewModel : ObservableValidator
    {
        private readonly IUnityContainer? _container;
        private readonly IMag _mag;
        private readonly Node _node = new Node();

        public event EventHandler? RequestClose;

        [ObservableProperty]
        NodeViewModel _nodeViewModel;

        [ObservableProperty]
        MagArrayConfiguratorViewModel _magArrayConfiguratorViewModel;

        public NewNodeViewModel()
        {
        }

        public NewNodeViewModel(IUnityContainer container, IMag mag, MagArrayConfiguratorViewModel magArrayConfiguratorViewModel)
        {
            _container = container;
            _mag = mag;
            MagArrayConfiguratorViewModel = magArrayConfiguratorViewModel;
            // Replaces the field initializer's instance; the NodeViewModel and the save both use
            // this one.
            _node = new Node();
            NodeViewModel = new NodeViewModel(_node, magArrayConfiguratorViewModel.IsConfigurable(_node));
        }

        [RelayCommand]
        private void SaveNewNode()
        {
            // Each checkbox maps to one sensor type, and depth maps to Pressure.
            List<SensorType> sensorTypes = new();

            if (NodeViewModel.HasMag)
            {
                sensorTypes.Add(SensorType.Mag);
            }
            if (NodeViewModel.HasTilt)
            {
                sensorTypes.Add(SensorType.Tilt);
            }
            if (NodeViewModel.HasDepth)
            {
                sensorTypes.Add(SensorType.Pressure);
            }
            if (NodeViewModel.HasAltimeter)
            {
                sensorTypes.Add(SensorType.Altimeter);
            }

            _node.SerialNumber = NodeViewModel.SerialNumber;
            // Set before the list rebuild below, which reads online nodes, so the new node's
            // sensors are included.
            _node.IsOnline = true;
            // For example, Mag and Depth checked gives two sensors, Mag and Pressure, each owned
            // by this node.
            _node.Sensors = new SensorList(sensorTypes.Distinct().Select(stype => new Sensor(_node, stype)));

            // Without a selected slot, the node keeps its default slot.
            if (NodeViewModel?.SlotVM?.Slot != null)
            {
                _node.Slot = NodeViewModel?.SlotVM?.Slot;
            }


            // Order matters: add the node, rebuild the sensor list from the online nodes, then
            // notify listeners of the changed node list.
            _mag.Structure.NodeList.Add(_node);
            _mag.Structure.UpdateSensorListFromOnlineNodes();
            _mag.RaiseOnNodeListChanged();

            this.RequestClose?.Invoke(this, EventArgs.Empty);
        }
    }
}
