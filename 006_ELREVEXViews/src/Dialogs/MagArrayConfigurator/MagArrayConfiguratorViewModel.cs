/*
 * Drives the dialog that sets up a magnetometer module array. It mirrors the frame slots and node
 * list of `_mag.Structure` into slot, wing and node view models, lets the user assign nodes to
 * slots, choose a master and switch each node's sensors, and writes the result back to the
 * structure and to JSON slot-assignment files. The constructor subscribes to aggregator events,
 * connection changes, sync-delta changes and transceiver protocol changes, then loads frame, slots
 * and nodes. Slots must load before nodes, because node loading matches against existing slot view
 * models. Every device command clears `AllowCommands`, which turns itself back on after a delay,
 * and the status banner is recomputed from connection state, validation errors and unsaved node
 * edits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Events.MagArray;
using static ELREVEX.Infrastructure.Mag.Protocols;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.MagArray;
using ELREVEX.Model;
using ELREVEX.Views.Dialogs.RecoverSerialNumber;
using ELREVEX.Views.Setup.MagArrayConfigurator;
using ELREVEX.Views.Setup.MagArrayConfigurator.NewNodeDialog;
using ELREVEX.Views.Utilities;
using Prism.Events;
using Unity;

namespace ELREVEX.Views.Dialogs.MagArrayConfigurator;

public partial class MagArrayConfiguratorViewModel : ObservableValidator
{
    private readonly IUnityContainer _container;
    private readonly IEventAggregator _eventAggregator;
    private readonly IMag _mag;
    private readonly IMultiPortSyncMonitor _multiPortSyncMonitor;
    private SubscriptionToken _setMasterToken;
    public bool CanClose { get; private set;}
    /// <summary>
    /// Raised only by `CloseView`, which runs when a reloaded survey is no longer a pod array.
    /// </summary>
    public event EventHandler RequestClose;
    /// <summary>
    /// Its `ProtocolVersion` decides whether the set-master button shows, and its `Protocol`
    /// decides whether non-master nodes count as configurable.
    /// </summary>
    public ITransceiver Txcvr { get; }
    /// <summary>
    /// Placeholder entry put first in `AltimeterNodeNumbers` by `LoadNodesFromStructure`;
    /// `SetMainAltimeter` ignores it, so choosing it sends nothing.
    /// </summary>
    private const string _noAltimeterOption = "No Altimeter Selected";

    /// <summary>
    /// Subscribed to `_mag.Connection` in the constructor; other connection property changes are
    /// ignored, so the banner updates only when the connection status changes.
    /// </summary>
    void Connection_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "ConnectionStatus")
        {
            SetConfigStatus();
        }
    }

    /// <summary>
    /// Banner texts chosen by `SetConfigStatus`; `_configRequired` is also the text shown before
    /// the first status calculation.
    /// </summary>
    const string _configRequired = "Configuration Required";
    const string _configNotSaved = "Configuration Not Saved";
    const string _configOK = "Valid";
    
    /// <summary>
    /// NoResponse and disconnected return early, so the validation and unsaved checks below run
    /// only while connected. NoResponse still allows configuration. Any other state locks it and
    /// marks every module offline.
    /// </summary>
    private void SetConfigStatus()
    {
        switch (_mag.Connection.ConnectionStatus)
        {
            case DeviceConnectionStatus.Connected:
                AllowConfig = true;
                break;
            case DeviceConnectionStatus.NoResponse:
                AllowConfig = true;
                ConfigStatusBrush = _badBrush;
                ConfigStatus = "No Array Found";
                return;
            default:
                AllowConfig = false;
                ConfigStatusBrush = _badBrush;
                ConfigStatus = "No Array Found";
                foreach (NodeViewModel node in NodeVMs ) node.IsOnline = false;
                return;
        }

        // Validation errors take precedence over unsaved edits. For example, a connected array
        // with no errors and one node whose `IsDirty` is true shows "Configuration Not Saved" in
        // dark orange, and the same array with a missing master shows "Configuration Required".
        if (HasErrors || NodeVMs.Any(n => n.HasErrors))
        {
            ConfigStatus = _configRequired;
            ConfigStatusBrush = _errorBrush;
        }
        else if (IsDirty())
        {
            ConfigStatus = _configNotSaved;
            ConfigStatusBrush = _errorBrush;
        }
        else
        {
            ConfigStatus = _configOK;
            ConfigStatusBrush = _goodBrush;
        }
    }
    /// <summary>
    /// Hooked to `ErrorsChanged` in the constructor, so any change in this object's validation
    /// errors refreshes the banner.
    /// </summary>
    private void OnErrorsChanged(object sender, DataErrorsChangedEventArgs e)
    {
        SetConfigStatus();
    }

    /// <summary>
    /// One entry per Z layer of the frame, rebuilt by `LoadSlotsFromStructure`.
    /// </summary>
    [ObservableProperty] private ObservableCollection<WingViewModel> _wingVMs = new();
    [ObservableProperty] private string _configStatus = _configRequired;
    [ObservableProperty] private Brush _configStatusBrush = Brushes.Red;
    /// <summary>
    /// Green marks a valid configuration, red means no array was found, and dark orange means
    /// errors or unsaved edits; the banner starts red.
    /// </summary>
    private Brush _goodBrush = Brushes.Green;
    private Brush _badBrush = Brushes.Red;
    private Brush _errorBrush = Brushes.DarkOrange;
    [ObservableProperty] string _mainAltimeterSlotName;
    /// <summary>
    /// Cleared whenever a device command is sent; `OnAllowCommandsChanged` sets it back to true
    /// after a delay.
    /// </summary>
    [ObservableProperty] private bool _allowCommands = true;

    /// <summary>
    /// Milliseconds of the next command lockout. Some commands overwrite it with a node-count based
    /// value before clearing `AllowCommands`, and it is reset to 1250 after each lockout.
    /// `MaxDelay` caps the wait.
    /// </summary>
    protected int AllowCommandsDelay = 1250;
    protected int DelayPerNode = 100;
    protected int MaxDelay = 20000;
    
    /// <summary>
    /// Runs after every change. A change to true does nothing, and a change to false waits, resets
    /// the delay settings and turns commands back on. For example, 30 nodes at 100 ms per node
    /// gives a 3000 ms lockout, and 250 nodes would give 25000 ms, which is capped to 20000 ms.
    /// </summary>
    async partial void OnAllowCommandsChanged(bool value)
    {
        if (value == false)
        {
            await Task.Delay(Math.Min(AllowCommandsDelay, MaxDelay));
            AllowCommandsDelay = 1250;
            DelayPerNode = 100;
            AllowCommands = true;
        }
    }

    /// <summary>
    /// Serial numbers of nodes that report an altimeter, without duplicates. `UpdateNodeVMs` clears
    /// it and refills it with serials only, while `LoadNodesFromStructure` adds the placeholder
    /// first.
    /// </summary>
    public ObservableCollection<string> AltimeterNodeNumbers { get; set; } = new();
    [ObservableProperty] private bool _allowConfig;
    [ObservableProperty] private bool _allowFrameEdit;
    [ObservableProperty] private bool _showPositions;
    [ObservableProperty] private bool _showSetMasterControl = true;
    [ObservableProperty] private bool _showMultiportConfigure = true;
    /// <summary>
    /// Filled from the node flagged `IsMaster` on each load and sent by the `SetMaster` command. An
    /// empty string fails validation because empty strings are not allowed.
    /// </summary>
    [NotifyDataErrorInfo] [Required(AllowEmptyStrings = false, ErrorMessage = "Please enter the master serial number")]
    [ObservableProperty] private string _masterSerialNumber;
    [ObservableProperty] private bool _showSetMasterButton = true;
    [ObservableProperty] private bool _showMultipleAltsWarning;

    /// <summary>
    /// Checked by two custom validators whenever `Validate` runs `ValidateAllProperties`. Adding or
    /// changing items does not revalidate by itself, which is why the load paths call `Validate`
    /// explicitly.
    /// </summary>
    [ObservableProperty]
    [NotifyDataErrorInfo]
    [CustomValidation(typeof(MagArrayConfiguratorViewModel), nameof(ValidateHasMaster))]
    [CustomValidation(typeof(MagArrayConfiguratorViewModel), nameof(ValidateNodesHasErrors))]
    ObservableCollection<NodeViewModel> _nodeVMs = new();
    [ObservableProperty] private IEnumerable<string> _errors;

    public MagArrayConfiguratorViewModel(IUnityContainer container, IEventAggregator eventAggregator, IMag mag, ITransceiver txcvr, IMultiPortSyncMonitor multiPortSyncMonitor)
    {
        _container = container;
        _eventAggregator = eventAggregator;
        _mag = mag;
        Txcvr = txcvr;
        _multiPortSyncMonitor = multiPortSyncMonitor;
        ErrorsChanged += OnErrorsChanged;
        // Watches the transceiver's `ProtocolVersion` dependency property. `ShowSetMasterButton`
        // keeps its initial true value until the first change arrives.
        var descriptor = DependencyPropertyDescriptor.FromProperty(Transceiver.ProtocolVersionProperty, typeof(Transceiver));
        descriptor?.AddValueChanged(Txcvr, OnTxcvrProtocolChanged);

        _eventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnSurveyChanged);
        // A node-list change and a master change both rebuild the node view models through the
        // same handler.
        _eventAggregator.GetEvent<NodeListChangedEvent>().Subscribe(OnNodeListChanged);
        _eventAggregator.GetEvent<MasterNodeSetEvent>().Subscribe(OnNodeListChanged);
        _eventAggregator.GetEvent<ReadingFormatChangedEvent>().Subscribe(OnReadingFormatResponseReceived);
        _eventAggregator.GetEvent<MainAltimeterChangedEvent>().Subscribe(OnMainAltimeterChanged);
        // Node latencies are refreshed whenever the sync monitor's delta collection changes.
        _multiPortSyncMonitor.NodeSyncDeltas.CollectionChanged += SyncRecords_CollectionChanged;

        _mag.Connection.PropertyChanged += Connection_PropertyChanged;
        // Slots are loaded before nodes because `LoadNodesFromStructure` looks nodes up in
        // `SlotVMs`; with no slot view models, every node would get `NullSlot`.
        SetMultiportProperties(_mag);
        LoadFrameFromStructure();
        LoadSlotsFromStructure();
        LoadNodesFromStructure();
    }

    private void OnMainAltimeterChanged(PropertyChangedEventArgs obj)
    {
        LoadMainAltimeterFromMag();
    }

    private void OnTxcvrProtocolChanged(object sender, EventArgs e)
    {
        // The button is hidden while the transceiver reports the null protocol's version.
        ShowSetMasterButton = Txcvr.ProtocolVersion != TxcvrNull.Version;
    }

    /// <summary>
    /// Fails when no node is master, including when the collection is empty.
    /// </summary>
    public static ValidationResult ValidateHasMaster(ObservableCollection<NodeViewModel> nodes, ValidationContext context)
    {
        return (nodes.Any(x => x.IsMaster)) ? ValidationResult.Success : new ValidationResult("Master module must be set");
    }

    /// <summary>
    /// Validates each node first so that `HasErrors` is current, then joins the messages per
    /// module. For example, node "A1" with errors X and Y contributes "Module A1:\r\nX \r\nY \r\n".
    /// An empty result means success.
    /// </summary>
    public static ValidationResult ValidateNodesHasErrors(ObservableCollection<NodeViewModel> nodeVms, ValidationContext context)
    {
        string errorString = string.Empty;
        foreach (NodeViewModel nodeVm in nodeVms)
        {
            nodeVm.Validate();
            if (nodeVm.HasErrors)
            {
                errorString += $"Module {nodeVm.SerialNumber}:\r\n";
                foreach (var error in nodeVm.GetErrors(null))
                {
                    errorString += $"{error.ErrorMessage} \r\n";
                }
            }
        }
        return string.IsNullOrEmpty(errorString) ? ValidationResult.Success : new ValidationResult(errorString);
    }

    /// <summary>
    /// Checked only when `Validate` runs `ValidateAllProperties`; the validator calls `Validate` on
    /// every slot.
    /// </summary>
    [ObservableProperty]
    [CustomValidation(typeof(MagArrayConfiguratorViewModel), nameof(ValidateSlotsHasErrors))]
    private ObservableCollection<SlotViewModel> _slotVMs = new();

    /// <summary>
    /// Builds its message in the same way as `ValidateNodesHasErrors`, but headed by each slot's
    /// `Name`.
    /// </summary>
    public static ValidationResult ValidateSlotsHasErrors(ObservableCollection<SlotViewModel> slotVms, ValidationContext context)
    {
        string errorString = string.Empty; 
        foreach (SlotViewModel slotVm in slotVms)
        {
            slotVm.Validate();
            if (slotVm.HasErrors)
            {
                errorString += $"Module {slotVm.Name}:\r\n";
                foreach (var error in slotVm.GetErrors(null))
                {
                    errorString += $"{error.ErrorMessage} \r\n";
                }
            }
        }

        return string.IsNullOrEmpty(errorString) ? ValidationResult.Success : new ValidationResult(errorString);
    }

    [ObservableProperty] List<Frame> _framePresets = FramePreset.MagArrayPresets;
    [ObservableProperty] Frame _selectedFrame;
    /// <summary>
    /// Set to the structure frame's name plus " Frame"; it is blanked and then recomputed on each
    /// survey reload.
    /// </summary>
    [ObservableProperty] string _selectedFrameName = string.Empty;
    [ObservableProperty] double _frameWidth;
    private bool _isLoading = false;
    /// <summary>
    /// A separate collection seeded from the static format list, so changes to it do not touch
    /// `MagArrayReadingFormat.Formats`.
    /// </summary>
    [ObservableProperty] private ObservableCollection<MagArrayReadingFormat> _readingFormats = new ObservableCollection<MagArrayReadingFormat>(MagArrayReadingFormat.Formats);
    /// <summary>
    /// A user selection sends a command to the device. Device-reported formats are written to the
    /// backing field, so they are not sent back.
    /// </summary>
    [ObservableProperty] private MagArrayReadingFormat _readingFormat;
    /// <summary>
    /// Stays false until default assignments are loaded or nodes are found already slotted. While
    /// it is false, each node-list change tries to apply and auto-save assignments; a survey reload
    /// resets it.
    /// </summary>
    private bool _lastSlotAssignmentLoaded;
    [ObservableProperty] private string _slotAssignmentPresetName = string.Empty;

    /// <summary>
    /// Runs before the field changes. The first assignment, made while the field is still null, and
    /// a null new value both send nothing to the device.
    /// </summary>
    partial void OnReadingFormatChanging(MagArrayReadingFormat value)
    {
        if (_readingFormat is null)
        {
            // Do nothing if it's null
        }
        else if (value != null)
        {
            MagCommands.SetDataStringFormat.Execute(value);
        }
    }

    /// <summary>
    /// Only node view models are checked; slot view models do not count toward unsaved state.
    /// </summary>
    public bool IsDirty()
    {
        return NodeVMs.Any(vm => vm.IsDirty);
    }

    /// <summary>
    /// Recomputes every node on each collection change instead of only the changed items. Nodes
    /// without a sync record get a null latency, and others get the record converted to
    /// milliseconds.
    /// </summary>
    private void SyncRecords_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        foreach (var nodeVM in NodeVMs)
        {
            if (_multiPortSyncMonitor.SyncRecordsDict.TryGetValue(nodeVM.SerialNumber, out TimeSpan latency))
            {
                nodeVM.Latency = latency.TotalMilliseconds;
            }
            else
            {
                nodeVM.Latency = null;
            }
        }
    }

    /// <summary>
    /// Exactly one of the two controls shows. A connection count of 0 or 1 shows the single
    /// set-master control, and 2 or more shows the multiport configuration.
    /// </summary>
    void SetMultiportProperties(IMag mag)
    {
        ShowSetMasterControl = mag.Structure.ConnectionCount < 2;
        ShowMultiportConfigure = mag.Structure.ConnectionCount > 1;
    }

    /// <summary>
    /// The notification sent before a load is ignored. A survey that is not a pod array closes the
    /// dialog. Otherwise slots are rebuilt before nodes so that nodes match the new frame, and the
    /// assignment flag is reset so that the next node-list change re-applies the defaults.
    /// </summary>
    void OnSurveyChanged(ReloadSurveyEventArgs args)
    {
        if (args.IsBeforeLoad)
        {
            return;
        }

        if (_mag.Structure.MagType != MagType.PodArray)
        {
            CloseView();
            return;
        }
        _lastSlotAssignmentLoaded = false;
        SelectedFrameName = string.Empty;
        LoadSlotsFromStructure();
        LoadNodesFromStructure();
        LoadFrameFromStructure();
        SetMultiportProperties(_mag);
    }

    void OnNodeListChanged()
    {
        // Reuses existing node view models, so per-node state in the view survives a refresh.
        UpdateNodeVMs();
        //When testing slot assignment, there appears to be a memory issue with the magtivator
        //where SlotViewModel properties loose their values even though the associated Slot object does not.
        //To solve this, assign nodes to their slot only when setting up the array for the first time.
        if (!_lastSlotAssignmentLoaded)
        {
            // We may have just loaded the array after running Sync (eg, in the status window). 
            // Check if any modules already have slots assigned. If not, load the last assignments we can find.
            if (NodeVMs.All(nvm => nvm.SlotVM == SlotViewModel.NullSlot))
            {
                // Sets `_lastSlotAssignmentLoaded` even when Default.json does not exist, so this
                // first-setup block runs at most once per survey load.
                LoadDefaultSlotAssignments();
            }
            else
            {
                _lastSlotAssignmentLoaded = true;
            }

            // We may have just identified the array for the first time, or just loaded a slot assignment.
            // If we have no errors, we can automatically save. Otherwise, let the user decide.
            Validate();
            // Auto-save needs both this object and every node free of errors; `Save` also
            // overwrites Default.json.
            if (!HasErrors)
            {
                if (NodeVMs.All(nvm => !nvm.HasErrors))
                {
                    // Found no errors, save the node assignment to MagBase and save as preset file
                    Save();
                }
            }
        }
    }

    private void LoadFrameFromStructure()
    {
        SelectedFrameName = _mag.Structure.Frame.Name + " Frame";
    }

    /// <summary>
    /// Uses the typed `MasterSerialNumber`. A disconnected magnetometer or a transceiver on the
    /// null protocol stops the command before anything is sent; the NoResponse state still sends.
    /// </summary>
    [RelayCommand]
    void SetMaster()
    {
        if (_mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
        {
            User.Tell("Magnetometer is disconnected.", MessageTypes.Warning, false);
        }
        else if (Txcvr.Protocol == TxcvrNull) User.ShowMessageBox("Connect the node to the serial port to make it master.", "Set Master node");
        else
        {
            AllowCommands  = false;
            SetMaster(MasterSerialNumber); 
        }
    }

    void SetMaster(string masterNodeId)
    {
        MagCommands.SetMagArrayMaster.Execute(masterNodeId);
    }

    /// <summary>
    /// For a node that is not configurable, `IsMaster` is set back to false after the message, so
    /// the node does not stay marked as master in the view.
    /// </summary>
    [RelayCommand]
    void SetMasterFromNode(NodeViewModel nodeVM)
    {
        if (_mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
        {
            User.Tell("Magnetometer is disconnected.", MessageTypes.Warning, false);
        }
        else if (!nodeVM.IsConfigurable)
        {
            User.ShowMessageBox("Connect this node to the serial port to make it master.", "Set Master");
            nodeVM.IsMaster = false;
        }
        else
        {
            AllowCommands  = false;
            SetMaster(nodeVM.SerialNumber); 
        }
    }
    void SetIsEnabled(SensorType sensortype, bool isEnabled)
    {
        
    }
    /// <summary>
    /// Only a known, online node is changed. Commands are locked after the change is sent, and for
    /// a non-master node the node list is refreshed with a sync 1 s later. The five sensor commands
    /// that follow use the same steps.
    /// </summary>
    [RelayCommand]
    async void EnableMag(string serialNumber)
    {
        if (_mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
        {
            User.Tell("Magnetometer is disconnected.", MessageTypes.Warning, false);
        }
        else
        {
            NodeViewModel nodeVm = NodeVMs.FirstOrDefault(nvm => nvm.SerialNumber == serialNumber);
            if (nodeVm is not null && nodeVm.IsOnline)
            {
                // `nodeVm` is already known to be non-null here, so the null-conditional call
                // always runs.
                nodeVm?.SetMag(true);
                AllowCommands = false;
                //If not already the master node, send sync command to update node list
                if (!nodeVm.IsMaster)
                {
                    await Task.Delay(1000);       
                    MagCommands.SyncNodes.Execute(null);
                }
            }    
        }
    }

    [RelayCommand]
    async void DisableMag(string serialNumber)
    {
        // Same steps as `EnableMag`, sending a mag-off change.
        if (_mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
        {
            User.Tell("Magnetometer is disconnected.", MessageTypes.Warning, false);
        }
        else
        {
            NodeViewModel nodeVm = NodeVMs.FirstOrDefault(nvm => nvm.SerialNumber == serialNumber);
            if (nodeVm is not null && nodeVm.IsOnline)
            {
                nodeVm?.SetMag(false);
                AllowCommands = false;
                //If not already the master node, send sync command to update node list
                if (!nodeVm.IsMaster)
                {
                    await Task.Delay(1000);       
                    MagCommands.SyncNodes.Execute(null);
                }
            }
        }
    }



    [RelayCommand]
    async void EnableTilt(string serialNumber)
    {
        // Same steps as `EnableMag` for the tilt sensor.
        if (_mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
        {
            User.Tell("Magnetometer is disconnected.", MessageTypes.Warning, false);
        }
        else
        {
            NodeViewModel nodeVm = NodeVMs.FirstOrDefault(nvm => nvm.SerialNumber == serialNumber);
            if (nodeVm is not null && nodeVm.IsOnline)
            {
                nodeVm?.SetTilt(true);
                AllowCommands = false;
                //If not already the master node, send sync command to update node list
                if (!nodeVm.IsMaster)
                {
                    await Task.Delay(1000);       
                    MagCommands.SyncNodes.Execute(null);
                }
            }
        }
    }

    [RelayCommand]
    async void DisableTilt(string serialNumber)
    {
        // Same steps as `EnableMag`, turning the tilt sensor off.
        if (_mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
        {
            User.Tell("Magnetometer is disconnected.", MessageTypes.Warning, false);
        }
        else
        {
            NodeViewModel nodeVm = NodeVMs.FirstOrDefault(nvm => nvm.SerialNumber == serialNumber);
            if (nodeVm is not null && nodeVm.IsOnline)
            {
                nodeVm?.SetTilt(false);
                AllowCommands = false;
                //If not already the master node, send sync command to update node list
                if (!nodeVm.IsMaster)
                {
                    await Task.Delay(1000);       
                    MagCommands.SyncNodes.Execute(null);
                }
            }
        }
    }

    [RelayCommand]
    async void EnableDepth(string serialNumber)
    {
        // Same steps as `EnableMag` for the depth sensor.
        if (_mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
        {
            User.Tell("Magnetometer is disconnected.", MessageTypes.Warning, false);
        }
        else
        {
            NodeViewModel nodeVm = NodeVMs.FirstOrDefault(nvm => nvm.SerialNumber == serialNumber);
            if (nodeVm is not null && nodeVm.IsOnline)
            {
                nodeVm?.SetDepth(true);
                AllowCommands = false;
                //If not already the master node, send sync command to update node list
                if (!nodeVm.IsMaster)
                {
                    await Task.Delay(1000);       
                    MagCommands.SyncNodes.Execute(null);
                }
            }
        }

    }

    [RelayCommand]
    async void DisableDepth(string serialNumber)
    {
        // Same steps as `EnableMag`, turning the depth sensor off.
        if (_mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
        {
            User.Tell("Magnetometer is disconnected.", MessageTypes.Warning, false);
        }
        else
        {
            NodeViewModel nodeVm = NodeVMs.FirstOrDefault(nvm => nvm.SerialNumber == serialNumber);
            if (nodeVm is not null && nodeVm.IsOnline)
            {
                nodeVm?.SetDepth(false);
                AllowCommands = false;
                //If not already the master node, send sync command to update node list
                if (!nodeVm.IsMaster)
                {
                    await Task.Delay(1000);       
                    MagCommands.SyncNodes.Execute(null);
                }
            }
        }
    }

    /// <summary>
    /// Empty input, the placeholder and any selection made while commands are locked are all
    /// dropped. A serial that matches no node returns silently. The lockout scales with array size,
    /// so 8 nodes give 800 ms.
    /// </summary>
    [RelayCommand]
    async void SetMainAltimeter(string serialNumber)
    {
        if(string.IsNullOrEmpty(serialNumber) || !AllowCommands || serialNumber == _noAltimeterOption)
        {
            return;
        }
        if (_mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
        {
            User.Tell("Magnetometer is disconnected.", MessageTypes.Warning, false);
        }
        else if (NodeVMs.All(nvm => nvm.SerialNumber != serialNumber))
        {
            return;
        }
        else
        {
            MagCommands.SetMainAltimeter.Execute(serialNumber);
            AllowCommandsDelay = GetAllowCommandsDelay();
            AllowCommands = false;
        }

    }

    /// <summary>
    /// Same steps as `EnableMag`, but it waits 1.5 s before syncing.
    /// </summary>
    [RelayCommand]
    async void EnableAltimeter(string serialNumber)
    {
        if (_mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
        {
            User.Tell("Magnetometer is disconnected.", MessageTypes.Warning, false);
        }
        else
        {
            NodeViewModel nodeVm = NodeVMs.FirstOrDefault(nvm => nvm.SerialNumber == serialNumber);
            if (nodeVm is not null && nodeVm.IsOnline)
            {
                nodeVm?.SetAltimeter(true);
                AllowCommands = false;
                //If not already the master node, send sync command to update node list
                if (!nodeVm.IsMaster)
                {
                    await Task.Delay(1500);
                    MagCommands.SyncNodes.Execute(null);
                }
            }
        }
    }

    /// <summary>
    /// Same steps as `EnableAltimeter`, turning the altimeter off.
    /// </summary>
    [RelayCommand]
    async void DisableAltimeter(string serialNumber)
    {
        if (_mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
        {
            User.Tell("Magnetometer is disconnected.", MessageTypes.Warning, false);
        }
        else
        {
            NodeViewModel nodeVm = NodeVMs.FirstOrDefault(nvm => nvm.SerialNumber == serialNumber);
            if (nodeVm is not null && nodeVm.IsOnline)
            {
                nodeVm?.SetAltimeter(false);
                AllowCommands = false;
                //If not already the master node, send sync command to update node list
                if (!nodeVm.IsMaster)
                {
                    await Task.Delay(1500);
                    MagCommands.SyncNodes.Execute(null);
                }
            }
        }
    }

    /// <summary>
    /// Ignored while commands are locked. Otherwise it sends one array-wide command and locks
    /// commands for a time that depends on the node count.
    /// </summary>
    [RelayCommand]
    private void DisableAllAltimeters()
    {
        if (AllowCommands == false)
        {
            return;
        }
        if (_mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
        {
            User.Tell("Magnetometer is disconnected.", MessageTypes.Warning, false);
        }
        else
        {
            MagCommands.DisableAllAltimeters.Execute(null);
            AllowCommandsDelay = GetAllowCommandsDelay();
            AllowCommands = false;
        }
    }

    /// <summary>
    /// Node count times `DelayPerNode`; for example, 12 nodes give 1200 ms, and an empty list gives
    /// 0, so commands come back almost at once.
    /// </summary>
    private int GetAllowCommandsDelay()
    {
        return NodeVMs.Count*DelayPerNode;
    }

    /// <summary>
    /// Every node is marked offline before syncing. The node list reload then sets `IsOnline` from
    /// each model node, so only nodes the reload reports online show as online.
    /// </summary>
    [RelayCommand]
    void SyncNodes()
    {
        if (_mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
        {
            User.Tell("Magnetometer is disconnected.", MessageTypes.Warning, false);
        }
        else
        {
            foreach (var nvm in NodeVMs)
            {
                nvm.IsOnline = false;
            }
            AllowCommands = false;
            MagCommands.SyncNodes.Execute(null);
        }
        
    }
    
    /// <summary>
    /// `ValidateAllProperties` runs the custom validators, which also call `Validate` on each node
    /// and slot; the banner is then refreshed.
    /// </summary>
    [RelayCommand]
    void Validate()
    {
        ValidateAllProperties();
        SetConfigStatus();
    }
    
    /// <summary>
    /// Only slot assignments are reverted, restored from each model node's `Slot`. A node whose
    /// slot is not in the current frame gets `NullSlot`.
    /// </summary>
    [RelayCommand]
    void CancelEdit()
    {
        foreach (var nodeVM in NodeVMs)
        {
            var node = nodeVM.Node;
            var slot = SlotVMs.FirstOrDefault(slotViewModel => slotViewModel.Slot.Equals(node.Slot));
            nodeVM.SlotVM = slot ?? SlotViewModel.NullSlot;
        }
    }

    /// <summary>
    /// `HasErrors` already includes node and slot problems through the custom validators, so one
    /// check covers the whole array.
    /// </summary>
    [RelayCommand]
    void Submit()
    {
        Validate();
        
        if (HasErrors)
        {
            System.Windows.MessageBox.Show("Please correct configuration errors before continuing.", "Configuration Error",
                MessageBoxButton.OK);
        }
        else
        {
            Save();
        }
    }

    /// <summary>
    /// Nodes are taken in list order and only unslotted ones are touched. The method stops at the
    /// first node that finds no free slot. The next lookup finds a different slot only if setting
    /// `nodeVM.SlotVM` also updates that slot's `NodeVM`.
    /// </summary>
    [RelayCommand]
    void AutoAssignNodes()
    {
        foreach (var nodeVM in NodeVMs)
        {
            if (nodeVM.SlotVM == SlotViewModel.NullSlot)
            {
                var firstAvailableSlot = SlotVMs.FirstOrDefault(svm => svm.NodeVM == NodeViewModel.NullNode);
                if (firstAvailableSlot == null)
                {
                    return;
                }
                nodeVM.SlotVM = firstAvailableSlot;
            }
        }
    }
        
    /// <summary>
    /// Changes only the view models; the structure is unchanged until `Save`.
    /// </summary>
    [RelayCommand]
    void ClearNodeAssignments()
    {
        foreach (var nodeVM in NodeVMs)
        {
            nodeVM.SlotVM = SlotViewModel.NullSlot;
        }
    }
    
    /// <summary>
    /// Nodes write to the model first, so the default sensor positions and the persisted structure
    /// reflect the new assignment. When no node is assigned, the default-file step shows its error
    /// box after the confirmation.
    /// </summary>
    void Save()
    {
        foreach (var nodeVM in NodeVMs)
        {
            nodeVM.Save();
        }

        _mag.SetDefaultMainSensorPositions();
        _mag.SaveCurrentStructure();
        
        // Log the frame and sensor configuration for internal reference
        _mag.Structure.SaveFrameToFile();
        User.Tell("Configuration saved", MessageTypes.Confirmation, false);

        //If we manually load a slot assignment or auto-assign new nodes, this should save over the Default.json
        SaveDefaultSlotAssignments();
        
        SetConfigStatus();
    }
    
    private void CloseView()
    {
        RequestClose?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Gives single selection; a null argument leaves the current selection unchanged.
    /// </summary>
    [RelayCommand]
    private void Select(NodeViewModel selectedNodeVM)
    {
        if (selectedNodeVM == null)
        {
            return;
        }

        // Deselect all other nodes
        foreach (var nodeVM in NodeVMs.Where(nvm => nvm != selectedNodeVM))
        {
            nodeVM.IsSelected = false;
        }

        // Mark this node as selected
        selectedNodeVM.IsSelected = true;
    }

    [RelayCommand]
    private void DeSelectAllNodes()
    {
        foreach (var nodeVM in NodeVMs)
        {
            nodeVM.IsSelected = false;
        }
    }

    [RelayCommand]
    private void CopyMasterSerialNumberToClipBoard()
    {
        ClipboardHelper.SetText(MasterSerialNumber);
    }

    [RelayCommand]
    void RescueModule()
    {
        // Resolved from the container and shown without blocking this dialog.
        RecoverSerialWindow window = _container.Resolve<RecoverSerialWindow>();
        window.Show();
    }

    [RelayCommand]
    void TogglePower()
    {
        if (_mag.Connection.ConnectionStatus == DeviceConnectionStatus.Disconnected)
        {
            User.Tell("Magnetometer is disconnected.", MessageTypes.Warning, false);
        }
        else
        {
            // Commands stay locked for the default delay while the power toggle takes effect.
            AllowCommands = false;
            TxcvrCommands.TogglePower.Execute(null);
        }
    }

    [RelayCommand]
    void ShowAdvancedSettings()
    {
        // Shown modally, so this dialog waits until it closes.
        SynapseAdvancedSettingsWindow window = _container.Resolve<SynapseAdvancedSettingsWindow>();
        window.ShowDialog();
    }

    /// <summary>
    /// Writes the backing field to skip `OnReadingFormatChanging`, then raises the change
    /// notification by hand so the view updates without the format being sent back to the device.
    /// </summary>
    private void OnReadingFormatResponseReceived(ReadingFormatChangedArgs args)
    {
        _readingFormat = args.Format;
        OnPropertyChanged(nameof(ReadingFormat));
    }
       
    /// <summary>
    /// Slots are added in Id order and grouped into wings by Z offset, highest first. For example,
    /// slots at Z 0.5 and Z 0 give "Layer 1 (z=0.50)" and "Layer 2". With no slots, the wings are
    /// left empty and `FrameWidth` keeps its previous value.
    /// </summary>
    private void LoadSlotsFromStructure()
    {
        ClearSlotVms();
        SlotVMs.Clear();
        WingVMs.Clear();
        
        if (!_mag.Structure.Frame.Slots.Any())
        {
            return;
        }

        // Add slot view models.
        foreach (var slot in _mag.Structure.Frame.Slots.OrderBy(s => s.Id))
        {
            SlotVMs.Add(new SlotViewModel(slot));
        }

        // Split all the slots into wings
        var wings = SlotVMs.GroupBy(x => x.Slot.Offset.Z).OrderByDescending(x => x.Key).ToList();
        foreach (var wing in wings)
        {
            var header = $"Layer {wings.IndexOf(wing)+1}";
            if(wing.Key != 0)
            {
                header += $" (z={wing.Key:F2})";
            }

            // When a slot is selected, expand this wing
            WingViewModel wingVM = new WingViewModel(){Header = header};

            WingVMs.Add(wingVM);
            foreach (var slotVM in wing.ToList())
            {
                // Listen for changes to the slot's IsSelected property
                slotVM.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == nameof(SlotViewModel.IsSelected))
                    {
                        if (sender is SlotViewModel { IsSelected: true })
                        {
                            wingVM.IsSelected = true;
                        }
                    }
                };
                wingVM.SlotVMs.Add(slotVM);
            }
        }

        // Open to the first layer
        WingVMs.FirstOrDefault(new WingViewModel()).IsSelected = true;
        
        // Set the this property used for setting width of wall drawing
        FrameWidth = SlotVMs.Select(svm => svm.OffsetVM).Max(x => x.X) - SlotVMs.Select(svm => svm.OffsetVM).Min(x => x.X);
    }

    /// <summary>
    /// Slot View Models may have previously assigned to nodes. This method clears those assignments.
    /// </summary>
    private void ClearSlotVms()
    {
        foreach (var slotVM in SlotVMs)
        {
            slotVM.Clear();
        }
        SlotVMs.Clear();
    }

    /// <summary>
    /// Updates existing node view models in place and appends new ones. Nodes that have left the
    /// structure keep their view models. Commands are turned back on at the end.
    /// </summary>
    private void UpdateNodeVMs()
    {
        _isLoading = true;
        MasterSerialNumber = string.Empty;
        AltimeterNodeNumbers.Clear();
        
        foreach (Node node in _mag.Structure.NodeList.OrderBy(n => n.SerialNumber))
        {
            var currentNodeVM = GetNodeVM(node);

            if (node.IsMaster)
            {
                MasterSerialNumber = node.SerialNumber;
            }

            if (currentNodeVM.HasAltimeter)
            {
                if (!AltimeterNodeNumbers.Contains(currentNodeVM.SerialNumber))
                {
                    AltimeterNodeNumbers.Add(currentNodeVM.SerialNumber);
                }
            }

            SlotViewModel slot = null;
            // A multiport structure takes the node's slot from the model. Any other slot still
            // holding this node's serial is released, so a node moved from slot 3 to slot 5 frees
            // slot 3 and gets slot 5.
            if (_mag.Structure.IsMultiport)
            {
                // There could be repeat matches, so clear out any slots that might end up being duplicates.
                foreach (var slotViewModel in SlotVMs.Where(slotViewModel => slotViewModel.NodeVM.SerialNumber == currentNodeVM.SerialNumber || slotViewModel.Slot.Equals(node?.Slot)))
                {
                    if (slotViewModel.Slot.Equals(node.Slot))
                    {
                        slot = slotViewModel;
                    }
                    else
                    {
                        slotViewModel.NodeVM = NodeViewModel.NullNode;
                    }
                }
            }
            else
            {
                // A single-port structure ignores `node.Slot` and keeps whichever slot the view
                // already ties to this serial.
                slot = SlotVMs.FirstOrDefault(slotViewModel => slotViewModel.NodeVM.SerialNumber == currentNodeVM.SerialNumber);
            }
            currentNodeVM.SlotVM = slot ?? SlotViewModel.NullSlot;
        }
        
        LoadMainAltimeterFromMag();
        
        // HACK: manually set slots for single module XL Surveyors.
        // Pocket is too small to look for an ID barcode, but every module knows it's own serial.
        if (_mag.Structure.Frame.PresetId == FramePreset.Synapse1.PresetId)
        {
            if (NodeVMs.Count(nvm => nvm.IsOnline) == 1)
            {
                var nodeVM = NodeVMs.FirstOrDefault(nvm => nvm.IsOnline);
                if (nodeVM != null && SlotVMs.Any())
                {
                    nodeVM.SlotVM = SlotVMs.First();
                }
            }
        }
        Validate();
        AllowCommands = true;
        _isLoading = false;
    }

    /// <summary>
    /// Always returns a view model: the existing one is refreshed and marked with the model's
    /// online flag, or a new one is created and appended unsorted.
    /// </summary>
    NodeViewModel? GetNodeVM(Node node)
    {
        NodeViewModel nodeVM = NodeVMs.FirstOrDefault(nvm => nvm.SerialNumber == node.SerialNumber);
        if (nodeVM is null)
        {
            nodeVM = new NodeViewModel(node, IsConfigurable(node));
            NodeVMs.Add(nodeVM);
        }
        else
        {
            nodeVM.UpdateFromNode(node, IsConfigurable(node));
        }

        nodeVM.IsOnline = node.IsOnline;
        
        return nodeVM;
    }

    private void LoadMainAltimeterFromMag()
    {
        // Yields an empty string when there is no main altimeter node or it has no slot.
        MainAltimeterSlotName = _mag?.GetMainAltimeterNode()?.Slot?.ShortName ?? "";
    }

    /// <summary>
    /// A full rebuild: old node view models are cleared and new ones are created in serial order.
    /// Each node takes the first slot, in Id order, that either equals its model slot or already
    /// names its serial.
    /// </summary>
    public void LoadNodesFromStructure()
    {
        _isLoading = true;

        ClearNodeVMs();
        MasterSerialNumber = string.Empty;
        AltimeterNodeNumbers.Clear();
        AltimeterNodeNumbers.Add(_noAltimeterOption);
        foreach (Node node in _mag.Structure.NodeList.OrderBy(n => n.SerialNumber))
        {
            var nodeVM = new NodeViewModel(node, IsConfigurable(node));
            if (node.IsMaster)
            {
                MasterSerialNumber = node.SerialNumber;
            }

            if (nodeVM.HasAltimeter)
            {
                if (!AltimeterNodeNumbers.Contains(nodeVM.SerialNumber))
                {
                    AltimeterNodeNumbers.Add(nodeVM.SerialNumber);
                }
            }

            var slot = SlotVMs.FirstOrDefault(s => s.Slot.Equals(node.Slot) || s.NodeVM.SerialNumber == nodeVM.SerialNumber);
            nodeVM.SlotVM = slot ?? SlotViewModel.NullSlot;
            
            NodeVMs.Add(nodeVM);
        }
        
        LoadMainAltimeterFromMag();
        // HACK: manually set slots for single module XL Surveyors.
        // Pocket is too small to look for an ID barcode, but every module knows it's own serial.
        if (_mag.Structure.Frame.PresetId == FramePreset.Synapse1.PresetId)
        {
            if (NodeVMs.Count(nvm => nvm.IsOnline) == 1)
            {
                var nodeVM = NodeVMs.FirstOrDefault(nvm => nvm.IsOnline);
                if (nodeVM != null && SlotVMs.Any())
                {
                    nodeVM.SlotVM = SlotVMs.First();
                }
            }
        }
        Validate();
        AllowCommands = true;
        _isLoading = false;
    }

    private void ClearNodeVMs()
    {
        foreach (NodeViewModel nodeVM in NodeVMs)
        {
            nodeVM.Clear();
        }
        NodeVMs.Clear();
    }

    /// <summary>
    /// Opens in the array settings folder; cancelling the dialog writes nothing.
    /// </summary>
    [RelayCommand]
    private void SaveSlotAssignments()
    {
        Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "File Location", 
            Filter = "Slot Assignment|*.json",
            InitialDirectory = AppPath.GetMagArraySettingsFolder()
        };

        if (saveFileDialog.ShowDialog() == true)
        {
            SaveSlotAssignmentsToFile(saveFileDialog.FileName);
        }
    }

    // A default slot assignment will auto save whenever we sync/autoassign and there are no errors (slot and/or master conflicts)
    // It will save every instance of these events to the default file without prompting the user.
    [RelayCommand]
    private void SaveDefaultSlotAssignments()
    {
        var defaultSlotAssignmentFilePath = Path.Combine(AppPath.GetMagArraySettingsFolder(), "Default.json");
        SaveSlotAssignmentsToFile(defaultSlotAssignmentFilePath);
    }
    
    /// <summary>
    /// Only slotted nodes are written, as serial and slot-Id pairs. With none, an error box appears
    /// and the file is untouched. A locked file gives an "in use" message, and other failures give
    /// a generic one.
    /// </summary>
    private void SaveSlotAssignmentsToFile(string filePath)
    {
        var lastAssignments = new List<SlotAssignmentPreset>();
        var assignedNodes = NodeVMs.Where(nvm => nvm.SlotVM != SlotViewModel.NullSlot);
        foreach (var assignedNode in assignedNodes)
        {
            lastAssignments.Add(new SlotAssignmentPreset()
            {
                NodeSerialNumber = assignedNode.SerialNumber, SlotId = assignedNode.SlotVM.Slot.Id
            });
        }

        if (!lastAssignments.Any())
        {
            MessageBox.Show($"No slot assignments to save.", "Error Saving Slot Assignments", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        
        try
        {
            string jsonString = System.Text.Json.JsonSerializer.Serialize(lastAssignments);
            File.WriteAllText(filePath, jsonString);
        }
        catch (IOException)
        {
            MessageBox.Show($"Could not open file {filePath}\r\nPlease close this file before attempting to save.", "File in Use", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        catch (Exception e)
        {
            MessageBox.Show($"Unable to save slot assignments"+e.Message);
        }
    }

    [RelayCommand]
    private void LoadSlotAssignmentFromFile()
    {
        Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "File Location", 
            Filter = "Slot Assignment|*.json",
            InitialDirectory = AppPath.GetMagArraySettingsFolder()
        };

        if (openFileDialog.ShowDialog() == true)
        {
            LoadSlotAssignment(openFileDialog.FileName);
        }
    }

    /// <summary>
    /// Marks the default as loaded even when the file is missing or empty.
    /// </summary>
    [RelayCommand]
    private void LoadDefaultSlotAssignments()
    {
        string defaultSlotAssignmentFilePath = Path.Combine(AppPath.GetMagArraySettingsFolder(), "Default.json");
        LoadSlotAssignment(defaultSlotAssignmentFilePath);
        _lastSlotAssignmentLoaded = true;
    }
    
    /// <summary>
    /// A missing file is silently skipped, and a read failure leaves the text empty and returns
    /// after its message. Entries for unknown serials are dropped, and entries naming unknown slot
    /// Ids are skipped. When two entries name the same node, the later one wins. Nodes not listed
    /// keep their current slots, and the preset name becomes the file name without its extension.
    /// </summary>
    private void LoadSlotAssignment(string filePath)
    {
        if (!File.Exists(filePath))
        {
            // Nothing to do
            return;
        }

        string jsonString = string.Empty;
        try
        {
            jsonString = File.ReadAllText(filePath);
        }
        catch (IOException)
        {
            MessageBox.Show($"Could not open file {filePath}\r\nPlease close this file before attempting to save.", "File in Use", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        catch (Exception e)
        {
            MessageBox.Show($"Unable to load slot assignments" + e.Message);
        }

        if (string.IsNullOrEmpty(jsonString))
        {
            return;
        }
        
        List<SlotAssignmentPreset> deserializedSlotPresets = System.Text.Json.JsonSerializer.Deserialize<List<SlotAssignmentPreset>>(jsonString) ?? new List<SlotAssignmentPreset>();

        // Filter out SlotAssignmentPresets that are not in the NodeVMs list
        deserializedSlotPresets = deserializedSlotPresets.Where(preset => NodeVMs.Any(nvm => nvm.SerialNumber == preset.NodeSerialNumber)).ToList();
        if (!deserializedSlotPresets.Any())
        {
            MessageBox.Show($"No valid slot assignments found in file", "Invalid Preset File");
            return;
        }
        
        foreach (var preset in deserializedSlotPresets)
        {
            SlotViewModel slotVM = SlotVMs.FirstOrDefault(svm => svm.Slot.Id == preset.SlotId);

            if (slotVM != null)
            {
                NodeViewModel nodeVM = NodeVMs.FirstOrDefault(nvm => nvm.SerialNumber == preset.NodeSerialNumber);
                if(nodeVM != null)
                {
                    nodeVM.SlotVM = slotVM;
                }
            }
        }

        SlotAssignmentPresetName = Path.GetFileNameWithoutExtension(filePath);
        Validate();
    }
    
    [RelayCommand]
    private void AddNewNode()
    {
        // Resolved from the container and shown without blocking this dialog.
        NewNodeDialog window = _container.Resolve<NewNodeDialog>();
        window.Show();
    }
    
    // IsConfigurable returns true if the node is the current master, or is a node attached to this magnetometer port.
    public bool IsConfigurable(Node node)
    {
        return node.IsMaster || Txcvr.Protocol != TxcvrNull;
    }
}
