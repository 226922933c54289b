/*
 * Lets the user choose which online node slot acts as the main altimeter and which acts as the
 * main depth (pressure) sensor, and writes each choice straight back to the mag model. The
 * constructor subscribes to the two model change events and then builds the option lists. When the
 * slot ids change elsewhere, the handlers re-select the matching slot. A user selection goes
 * through the generated partial change hooks into _mag. Closing the hosting window runs the
 * command, which publishes a "changes viewed" event.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Mag;

using Prism.Events;

namespace ELREVEX.Views.Dialogs.SetMainSensorsDialog
{
    public partial class SetMainSensorsVM : ObservableObject
    {
        private readonly Model.IMag _mag;
        private readonly IEventAggregator _eventAggregator;

        public SetMainSensorsVM(Model.IMag mag, IEventAggregator eventAggregator)
        {
            _mag = mag;
            _eventAggregator = eventAggregator;

            // The handlers run on the UI thread because they set bound selection properties.
            _eventAggregator.GetEvent<MainDepthSensorChangedEvent>().Subscribe(OnMainDepthSensorChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<MainAltimeterChangedEvent>().Subscribe(OnMainAltimeterChanged, ThreadOption.UIThread);

            InitSlotOptions();
        }

        private void OnMainDepthSensorChanged(PropertyChangedEventArgs obj)
        {
            // If the new id matches no option, FirstOrDefault gives null. The selection clears,
            // but the change hook ignores null, so the model keeps the new id.
            this.SelectedDepthSlot = this.DepthSlotOptions.FirstOrDefault(s => s.Id == _mag.MainDepthSensorSlotId);
        }

        private void OnMainAltimeterChanged(PropertyChangedEventArgs obj)
        {
            this.SelectedAltSlot = this.AltSlotOptions.FirstOrDefault(s => s.Id == _mag.MainAltimeterSlotId);
        }

        private void InitSlotOptions()
        {
            // These are the current model choices. A matching option is preselected below, and its
            // change hook writes the same id back.
            int magAltSlot = _mag.MainAltimeterSlotId;
            int magDepthSlot = _mag.MainDepthSensorSlotId;

            AltSlotOptions.Clear();
            DepthSlotOptions.Clear();

            // Only nodes that have a slot, are online and have the Altimeter type enabled are
            // offered, ordered by SlotId. The pressure loop below applies the same filter for the
            // Pressure type.
            foreach (Slot s in _mag.Structure.NodeList.Where(n => n.Slot != null && n.IsOnline
                && n.EnabledSensorTypes.Any(stype => stype == SensorType.Altimeter)).OrderBy(n => n.SlotId).Select(n => n.Slot))
            {
                this.AltSlotOptions.Add(s);

                if (s.Id == magAltSlot) this.SelectedAltSlot = s;
            }

            foreach (Slot s in _mag.Structure.NodeList.Where(n => n.Slot != null && n.IsOnline
                && n.EnabledSensorTypes.Any(stype => stype == SensorType.Pressure)).OrderBy(n => n.SlotId).Select(n => n.Slot))
            {
                this.DepthSlotOptions.Add(s);

                if (s.Id == magDepthSlot) this.SelectedDepthSlot = s;
            }

            // These flags are only ever set to true. With zero or one option they stay false.
            if (this.AltSlotOptions.Count > 1)
            {
                this.HasMultipleAltimeters = true;
            }

            if (this.DepthSlotOptions.Count > 1)
            {
                this.HasMultipleDepthSensors = true;
            }
        }

        [ObservableProperty]
        private ObservableCollection<Slot> _depthSlotOptions = new ObservableCollection<Slot>();

        [ObservableProperty]
        private Slot _selectedDepthSlot;

        [ObservableProperty]
        private ObservableCollection<Slot> _altSlotOptions = new ObservableCollection<Slot>();

        [ObservableProperty]
        private Slot _selectedAltSlot;

        [ObservableProperty]
        private bool _hasMultipleAltimeters;

        [ObservableProperty]
        private bool _hasMultipleDepthSensors;

        /// <summary>
        /// A null selection, meaning no matching option, leaves the model's slot id unchanged.
        /// </summary>
        partial void OnSelectedDepthSlotChanged(Slot? value)
        {
            if (value != null)
            {
                _mag.MainDepthSensorSlotId = value.Id;
            }
        }

        partial void OnSelectedAltSlotChanged(Slot? value)
        {
            if (value != null) { _mag.MainAltimeterSlotId = value.Id; }
        }

        /// <summary>
        /// This generates NotifyUserViewedChangesCommand, which the window executes while it
        /// closes.
        /// </summary>
        [RelayCommand]
        private void NotifyUserViewedChanges()
        {
            _eventAggregator.GetEvent<MainSensorSlotChangesViewedEvent>().Publish(System.EventArgs.Empty);
        }
    }
}
