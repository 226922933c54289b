/*
 * Single-bit flags for Mag, Depth, Altitude and IMU; Mag | IMU equals 9.
 */
namespace ELREVEX.Infrastructure.MagArray
{
    using System;

    [Flags]
    public enum SynapseFlags
    {
        Mag = 1 << 0,
        Depth = 1 << 1,
        Altitude = 1 << 2,
        IMU = 1 << 3,
    }
}
