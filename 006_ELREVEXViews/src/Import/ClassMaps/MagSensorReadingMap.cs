/*
 * A CSV member map for any MagSensorReadingVO-derived type, built per slot id. Field is required
 * and falls back to NaN, and signal strength and measurement span default to 0. Ok and Locked are
 * never read, while the other status flags may be absent.
 */
namespace ELREVEX.Views.Import.ClassMaps;

using Infrastructure.VO;

public class MagSensorReadingMap<T> : VoMap<T> where T : MagSensorReadingVO
{
    public MagSensorReadingMap(int slotId) : base(slotId)
    {
        Map(msr => msr.Field).Default(double.NaN);
        Map(msr => msr.SignalStrength).Default(0).Optional();
        Map(msr => msr.MeasurementTimeSpan).Default(0).Optional();
        Map(msr => msr.Ok).Ignore();
        Map(msr => msr.Weak).Optional();
        Map(msr => msr.Poor).Optional();
        Map(msr => msr.GradientCondition).Optional();
        Map(msr => msr.Mistuned).Optional();
        Map(msr => msr.Locked).Ignore();
        Map(msr => msr.Unlocked).Optional();
        Map(msr => msr.HeatingUp).Optional();
        Map(msr => msr.Scanning).Optional();
        Map(msr => msr.Starting).Optional();
        Map(msr => msr.Error).Optional(); }
}
