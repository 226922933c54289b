/*
 * Offers the mag structure's altimeter slots, after a leading "None", and writes the user's choice
 * back to the mag as its main altimeter slot.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Model;
using System.Collections.ObjectModel;
using System.Linq;

namespace ELREVEX.Views.Dialogs.MainAltSelectDialog;
public partial class MainAltimeterSelectVM : ObservableObject
{
    private readonly IMag _mag;

    public ObservableCollection<string> AltimeterSlotOptions { get; set; } = [];
    [ObservableProperty]
    private string _selectedAltimeterSlot = string.Empty;

    public MainAltimeterSelectVM(IMag mag)
    {
        _mag = mag;
        SetSlotOptions();
    }

    private void SetSlotOptions()
    {
        // The options are built once, from the constructor; "None" stays first, ahead of the
        // sensors' slot strings.
        AltimeterSlotOptions.Clear();
        AltimeterSlotOptions.Add("None");

        _mag.Structure.SensorList.Where(sensor => sensor.Type == SensorType.Altimeter)
            .ToList()
            .ForEach(s => AltimeterSlotOptions.Add(s.SlotString));
    }

    /// <summary>
    /// Change hook generated for the ObservableProperty field: each new selection, "None" included,
    /// is converted by SlotId.FromString and stored on the mag.
    /// </summary>
    partial void OnSelectedAltimeterSlotChanged(string value)
    {
        _mag.MainAltimeterSlotId = SlotId.FromString(value);
    }

}
