/*
 * Contract for the sensor selector model, which edits a sensor configuration through its
 * properties and builds a MagStructure from them in CreateStructureFromProperties. The WasTouched
 * flags track the wing set, GPS option and altimeter inputs separately, and HasErrors carries
 * validation state.
 */
using System.Collections.Generic;
using ELREVEX.Infrastructure;
using ELREVEX.Model;

namespace ELREVEX.Views.SensorSelector;

public interface ISensorSelectorPresentationModel
{
    bool KeepUpdatedWithMag { get; set; }
    ISensorSelectorView View { get; set; }
    IMag Mag { get; set; }
    bool? IsMagnetometer { get; set; }
    List<MagPreset> MagPresets { get; set; }
    MagPreset SelectedMagPreset { get; set; }
    bool? HasGps { get; set; }
    bool HasAuv { get; set; }
    string Name { get; set; }
    bool WingSetWasTouched { get; set; }
    bool GpsOptionWasTouched { get; set; }
    bool AltimeterWasTouched { get; set; }
    bool HasErrors { get; set; }
    void Save();
    MagStructure CreateStructureFromProperties();
}
