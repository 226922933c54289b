/*
 * Wraps a Slot for display by copying its name and building an OffsetViewModel from its offset,
 * and adds a connection name, a selection flag and a linked node view model that starts as
 * NodeViewModel.NullNode. Slots are ordered by the length of their offset vector, that is, their
 * distance from the origin. NullSlot is a shared instance built from null, so its Slot and
 * OffsetVM stay null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Infrastructure.Mag;
using System;
using System.Numerics;

namespace ELREVEX.Views.Dialogs.MagArrayConfigurator
{
    public partial class SlotViewModel : ObservableValidator, IComparable
    {
        public Slot Slot { get; set; }        
        [ObservableProperty]
        string _name = string.Empty;
        [ObservableProperty]
        string _connectionName = string.Empty;

        [ObservableProperty]
        OffsetViewModel _offsetVM;
        [ObservableProperty]
        bool _isSelected;
        [ObservableProperty]
        NodeViewModel _nodeVM = NodeViewModel.NullNode;

        public SlotViewModel(Slot slot)
        {
            // With a null slot the constructor returns before assigning anything, leaving Slot and
            // OffsetVM null and Name empty.
            if (slot == null)
                return;

            Slot = slot;
            Name = slot.Name;
            OffsetVM = new OffsetViewModel(slot.Offset);
        }

        public void Validate()
        {
            ValidateAllProperties();
        }

        /// <summary>
        /// Example: offsets (3,4,0) and (0,0,6) have lengths 5 and 6, so the first compares as
        /// smaller. A null argument sorts before this instance, and a non-slot argument throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            if (obj is not SlotViewModel otherSlotVM)
                throw new ArgumentException("Object is not a SlotVM");

            var distance = OffsetVM.Position.Length();
            return distance.CompareTo(otherSlotVM.OffsetVM.Position.Length());
        }

        public void Clear()
        {
            // This writes the backing field directly, so no change notification is raised for
            // NodeVM, whereas the OffsetVM assignment goes through its property and does notify.
            _nodeVM=null;
            Slot = null;
            OffsetVM = null;
        }

        public static SlotViewModel NullSlot = new SlotViewModel(null);
    }
}
