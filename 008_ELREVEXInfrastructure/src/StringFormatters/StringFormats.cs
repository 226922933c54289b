/*
 * Shared writable format strings, so "0.##" renders 3.14159 as 3.14 and 2.0 as 2.
 */
namespace ELREVEX.Infrastructure.StringFormatters;

public static class StringFormats
{
    public static string BiasFormat = "0.##";
    public static string AngleFormat = "0.##";
    public static string ToleranceFormat = "0.##";
} 
