namespace ELREVEX.Views.Import.ClassMaps;

using Infrastructure.VO;

/// <summary>
/// This class provides the ability to map the Simple TiltAngle Sensor fields present in the csv file to fields in ta TiltSensorReadingVO(or derived) class.
/// </summary>
/// <typeparam name="T"><see cref="TiltSensorReadingVO"/></typeparam>
internal class TiltSensorReadingClassMap<T> : VoMap<T> where T : TiltSensorReadingVO
{
    public TiltSensorReadingClassMap(int slotId) : base(slotId)
    {
        // Tilt columns are optional; a missing angle becomes NaN so that a real 0 degrees stays
        // distinct from no data.
        Map(x => x.Pitch).Optional().Default(double.NaN);
        Map(x => x.Roll).Optional().Default(double.NaN);
        Map(x => x.Heading).Optional().Default(double.NaN);
    }
}
