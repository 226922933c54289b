/*
 * IMU reading with raw gyro, accelerometer and heading values. Roll and Pitch are recomputed on
 * every read from the accelerometer values alone and converted to degrees. The gyro values and
 * Heading take no part in them.
 */
using System;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Infrastructure.VO;

public class ImuReadingVO : ReadingVO
{

    public double GyroX { get; set; }
    public double GyroY { get; set; }
    public double GyroZ { get; set; }

    public double AccX { get; set; }
    public double AccY { get; set; }
    public double AccZ { get; set; }

    public double Heading { get; set; }
    public double Roll => Math.Atan2(AccX, -AccZ.SafeSign() * AccY.Hypotenuse(AccZ)).RadToDeg();
    public double Pitch => Math.Atan2(AccY, -AccZ.SafeSign() * AccX.Hypotenuse(AccZ)).RadToDeg();


}
