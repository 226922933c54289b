using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Views.SensorSelector.GradiometerOptions.SSGrad;

/// <summary>
/// The slots a SeaSPY gradiometer lays its sensors in: the main sensor in front, port and
/// starboard to each side of it, aft behind it (as in the FramePreset gradiometer frames).
/// </summary>
public static class SSGrad
{
    public const int MainSlot = SlotId.Fore;
    public const int PortSlot = SlotId.Port;
    public const int StarboardSlot = SlotId.Starboard;
    public const int AftSlot = SlotId.Aft;
}
