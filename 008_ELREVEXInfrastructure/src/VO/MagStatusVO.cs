/*
 * Holds one magnetometer status snapshot as settable properties, and Clear resets part of it.
 */
namespace ELREVEX.Infrastructure.VO;

public class MagStatusVO
{
    public double Voltage { get; set; }

    public int Amperage { get; set; }

    public string UnitNumber { get; set; } 
    
    /// <summary>
    /// Nullable, so it has three states, and Clear sets it to false rather than null.
    /// </summary>
    public bool? AutoTuning { get; set; }

    public int TuningValue { get; set; }

    public LongDeflectSetting LongDeflect { get; set; }

    public bool OverhauserSensor { get; set; }

    public string CheckSum { get; set; }

    public double PressureZeroLevel { get; set; }

    public bool ToggleRf { get; set; }

    public string SetFor { get; set; }

    public double ZeroLevel { get; set; }

    public double PressureScale { get; set; }

    public double Resolution { get; set; }

    public double MaxDisplayable { get; set; }

    /// <summary>
    /// Resets only part of the status: UnitNumber, ToggleRf, SetFor, ZeroLevel, Resolution and
    /// MaxDisplayable keep their values.
    /// </summary>
    public void Clear()
    {
        AutoTuning = false;
        TuningValue = 0;
        Voltage = 0.0;
        Amperage = 0;
        PressureZeroLevel = 0;
        PressureScale = 0;
        LongDeflect = LongDeflectSetting.Disabled;
        CheckSum = string.Empty;
        OverhauserSensor = false;

    }
} 
