/*
 * Turns booleans into WPF visibility, SQL literal text, and strings formatted by
 * BoolFormatProvider.
 */
using System;
using System.Windows;

namespace ELREVEX.Infrastructure.ExtensionMethods;

public static class BooleanExtensions
{
    /// <summary>
    /// False maps to Collapsed, so the element gives up its layout space too.
    /// </summary>
    public static Visibility ToVisibility(this Boolean value)
    {
        return value ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Returns 1 if true, else 0 (for a SQL BIT column).
    /// </summary>
    public static string ToSqlString(this bool value)
    {
        return value ? "1" : "0";
    }

    public static string ToSqlString(this bool? value)
    {
        // Null becomes the unquoted SQL NULL literal.
        if (value == null)
            return "NULL";
        return value ?? false ? "1" : "0";
    }

    public static string ToString(this bool value, string format)
    {
        // format goes inside a {0:...} item, so its meaning is up to BoolFormatProvider.
        return string.Format(new ELREVEX.Infrastructure.StringFormatters.BoolFormatProvider(), "{0:" + format + "}", value);
    }
}
