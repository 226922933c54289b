/*
 * Groups slot view models under a header with a selection flag, and its generated properties raise
 * change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace ELREVEX.Views.Dialogs.MagArrayConfigurator
{
    public partial class WingViewModel : ObservableObject
    {
        [ObservableProperty]
        string _header;

        [ObservableProperty]
        bool _isSelected;

        [ObservableProperty]
        ObservableCollection<SlotViewModel> _slotVMs = new ObservableCollection<SlotViewModel>();
    }
}
