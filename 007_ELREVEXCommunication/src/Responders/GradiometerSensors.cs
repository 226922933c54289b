using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Communication.Responders;

/// <summary>
/// Slot ids of a gradiometer's sensors, as MagReadingVO numbers them (its Port, Starboard, Fore,
/// Aft and Vertical properties read the same slots). A longitudinal gradiometer's first sensor
/// is in the fore slot and its second, reported in the Aft fields, in the aft slot.
/// </summary>
public static class GradiometerSensors
{
    public const int Center = SlotId.Fore;
    public const int Starboard = SlotId.Starboard;
    public const int Port = SlotId.Port;
    public const int Forward = SlotId.Aft;
    public const int Vertical = SlotId.Vertical;
}
