/*
 * Bit-flag tests on a byte, plus Set and Clear, which return the changed byte.
 */
namespace ELREVEX.Infrastructure.ExtensionMethods;

public static class ByteExtensions
{
    /// <summary>
    /// A flag with several bits counts as set only when all of its bits are set.
    /// </summary>
    public static bool IsSet(this byte flags, byte flag)
    {
        return (flags & flag) == flag;
    }

    public static bool IsNotSet(this byte flags, byte flag)
    {
        return (flags & flag) == 0;
    }

    public static byte Clear(this byte flags, byte flag)
    {
        return (byte)(flags & ~flag);
    }

    public static byte Set(this byte flags, byte flag)
    {
        return (byte)(flags | flag);
    }
}
