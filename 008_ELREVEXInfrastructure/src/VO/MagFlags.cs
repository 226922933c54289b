/*
 * Combinable status bits. Ok is 0, meaning no bit is set, so test it by equality, because
 * HasFlag(Ok) is always true.
 */
namespace ELREVEX.Infrastructure.VO
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Xml.Serialization;

    [Flags]
    public enum MagFlags
    {
        Ok = 0,
        Weak = 1,
        Poor = 1 << 2,
        GradientCondition = 1 << 3,
        Mistuned = 1 << 4,
        Unlocked = 1 << 5,
        Starting = 1 << 6,
        HeatingUp = 1 << 7,
        Scanning = 1 << 8,
        Error = 1 << 9,
    }
}
