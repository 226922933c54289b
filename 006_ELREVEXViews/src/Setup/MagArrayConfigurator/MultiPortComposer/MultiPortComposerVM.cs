/*
 * Builds and maintains one port-to-slot mapping view model for each device connection of a
 * multi-device mag connection, linking each mapping to the parent configurator's slot view model
 * whose id matches that connection's descriptor slot id. Device connections are read at
 * construction and again after each survey reload. After a reload, a multiport structure
 * subscribes to node-list and slot-collection changes, and a non-multiport one unsubscribes.
 * JoinPortsAndSlots is the rebuild point: it detaches the old mappings, clears them, recreates
 * them from DeviceConnections and raises PortToSlotMappingsChanged. Each mapping calls back into
 * the parent to reload nodes when it changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Prism.Events;
using System.Collections.ObjectModel;
using Unity;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.MagArray;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Model;
using ELREVEX.Views.Dialogs.MagArrayConfigurator;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELREVEX.Views.Setup.MagArrayConfigurator.MultiPortComposer;

public partial class MultiPortComposerVM : ObservableValidator
{
    /// <summary>
    /// Replaced as a whole by UpdateDeviceConnections, sorted by slot id, and walked in that order
    /// by JoinPortsAndSlots.
    /// </summary>
    public IList<IDeviceConnection> DeviceConnections { get; protected set; } = new List<IDeviceConnection>();

    [ObservableProperty] private ObservableCollection<PortToSlotMappingVM> _portToSlotMappings = new ObservableCollection<PortToSlotMappingVM>();
    public event EventHandler? PortToSlotMappingsChanged;

    private readonly IEventAggregator _eventAggregator;

    private MagArrayConfiguratorViewModel _magArrayConfiguratorViewModel; // The parent VM, need this for doing the slot Bindings
    public MagArrayConfiguratorViewModel MagArrayConfiguratorViewModel
    {
        get => _magArrayConfiguratorViewModel;
        set
        {
            _magArrayConfiguratorViewModel = value;
            // Rebuilds at once, so the mappings resolve their slots against the new parent's slot
            // list.
            JoinPortsAndSlots();
        }
    }
    public IUnityContainer Container { get; }

    /// <summary>
    /// With no parent, each read returns a new empty collection, so anything added to it is lost.
    /// </summary>
    public ObservableCollection<SlotViewModel> SlotVMs => _magArrayConfiguratorViewModel?.SlotVMs ?? new ();

    private readonly IMag _mag;


    public MultiPortComposerVM(IUnityContainer container, IEventAggregator eventAggregator, MagArrayConfiguratorViewModel magArrayConfiguratorViewModel, IMag mag)
    {
        _eventAggregator = eventAggregator;
        _magArrayConfiguratorViewModel = magArrayConfiguratorViewModel;
        _mag = mag;
        Container = container;
        UpdateDeviceConnections();

        // Subscribed for the object's whole life, unlike the node-list and slot events, which are
        // switched on each reload.
        _eventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnSurveyChanged);
    }

    ~MultiPortComposerVM()
    {
        _eventAggregator.GetEvent<ReloadSurveyEvent>().Unsubscribe(OnSurveyChanged);
    }

    /// <summary>
    /// Each call adds one more CollectionChanged handler and one more subscription;
    /// UnsubscribeToEvents removes one of each.
    /// </summary>
    protected void SubscribeToEvents()
    {
        _eventAggregator.GetEvent<NodeListChangedEvent>().Subscribe(OnNodeListChanged);
        _magArrayConfiguratorViewModel.SlotVMs.CollectionChanged += SlotVMs_CollectionChanged;
    }

    protected void UnsubscribeToEvents()
    {
        _eventAggregator.GetEvent<NodeListChangedEvent>().Unsubscribe(OnNodeListChanged);
        _magArrayConfiguratorViewModel.SlotVMs.CollectionChanged -= SlotVMs_CollectionChanged;
    }

    private void SlotVMs_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        JoinPortsAndSlots();
    }

    private void OnNodeListChanged()
    {
        MagArrayConfiguratorViewModel?.LoadNodesFromStructure();
    }

    private void OnSurveyChanged(ReloadSurveyEventArgs args)
    {
        // Notifications sent before the load finishes are ignored, because the structure's
        // multiport flag is read only after the load.
        if (args.IsAfterLoad)
        {
            UpdateDeviceConnections();
            if (_mag.Structure.IsMultiport)
            {
                SubscribeToEvents();
            }
            else
            {
                UnsubscribeToEvents();
            }
        }
    }

    /// <summary>
    /// Runs only when a new collection instance is assigned, not when items are added or removed.
    /// </summary>
    partial void OnPortToSlotMappingsChanged(ObservableCollection<PortToSlotMappingVM> value)
    {
        JoinPortsAndSlots();
    }

    public void UpdateDeviceConnections()
    {
        if (_mag.Connection is IMultiDeviceConnection mdc)
        {
            // For example, descriptor slot ids 3 and 1 give the order 1, 3; connections whose
            // descriptor is null have a null key.
            DeviceConnections = mdc.OrderBy(dc => dc.DeviceDescriptor?.SlotId).ToList();

            // DeviceConnections is still updated here, but no mappings are built for the single
            // connection. Listeners are told that the list is now empty.
            if (mdc.Count == 1)
            {
                // Special case: you're configured for multiport, but you have
                // only one MagArrayCom connected. Sadface.

                foreach (var psm in PortToSlotMappings)
                {
                    // Clean up event handlers before we clear the collection
                    psm.UnsubscribeFromEvents();
                }

                // Clears the existing instance, so its own CollectionChanged fires but the
                // property-changed hook does not.
                _portToSlotMappings.Clear();
                PortToSlotMappingsChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                JoinPortsAndSlots();
            }
        }
    }

    public void JoinPortsAndSlots()
    {
        // The old mappings are detached before the clear, so they no longer react to events or
        // hold their connections.
        foreach(var pm in PortToSlotMappings)
        {
            pm.UnsubscribeFromEvents();
            pm.DeviceConnection = null;
        }

        _portToSlotMappings.Clear();

        // When not multiport, the list stays empty and no change event is raised.
        if (_mag.Structure.IsMultiport)
        {
            // Update our port-slot mapping VMs
            foreach (var dc in DeviceConnections)
            {
                // The list was cleared above, so reuse happens only for a mapping added earlier in
                // this same pass that holds this connection. Otherwise a new mapping is resolved
                // from the container.
                var mappingVm = PortToSlotMappings.FirstOrDefault(m => m?.DeviceConnection == dc) ?? Container.Resolve<PortToSlotMappingVM>();

                // Set up the connection to this slot.
                mappingVm.DeviceConnection = dc;

                // Check if they're available yet.
                if(MagArrayConfiguratorViewModel.SlotVMs.Any())
                {
                    // For example, descriptor slot id 2 picks the slot view model whose Slot.Id is
                    // 2.
                    var slotVm =
                        MagArrayConfiguratorViewModel.SlotVMs.FirstOrDefault(svm =>
                            svm.Slot.Id == dc.DeviceDescriptor?.SlotId);

                    // If no slots are loaded yet, this block is skipped and the mapping keeps
                    // whatever SlotVM it had.
                    mappingVm.SlotVM = slotVm ?? SlotViewModel.NullSlot; // If the slot no longer exists, we use the "null" slot instead.
                }

                // Now set up the callback which will run whenever a port-slot pair has updated.
                mappingVm.OnMappingUpdated = () => MagArrayConfiguratorViewModel.LoadNodesFromStructure();

                _portToSlotMappings.Add(mappingVm);
            }

            PortToSlotMappingsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public void AssignSlotToConnection(Guid deviceId)
    {
        // Matches on the descriptor's ProxyId. If nothing matches, the call does nothing.
        var psm = PortToSlotMappings.FirstOrDefault(psm => psm.DeviceConnection?.DeviceDescriptor?.ProxyId == deviceId);

        psm?.AssignSlotToConnection();
    }
}
