namespace ELREVEX.Communication.Responders;

/// <summary>
/// Slot ids of a gradiometer's sensors, as MagReadingVO numbers them (its Port, Starboard, Fore
/// and Vertical properties read the same slots; slot 0 is the single centre sensor).
/// </summary>
public static class GradiometerSensors
{
    public const int Center = 0;
    public const int Starboard = 1;
    public const int Port = 2;
    public const int Forward = 3;
    public const int Vertical = 5;
}
