/*
 * Formats a float's raw bit pattern as eight uppercase hex digits.
 */
namespace ELREVEX.Infrastructure.ExtensionMethods;

public static class FloatExtensions
{
    public static string FloatToHexString( this float raw )
    {
        return BitConverter.ToUInt32(BitConverter.GetBytes(raw), 0).ToString("X8");
    }
}
