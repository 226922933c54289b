using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace ELREVEX.DataAccess.EFCore;

/// <summary>
/// Stores a double NaN as NULL, which a SQL Server float column can hold where NaN cannot, and
/// reads NULL back as NaN.
/// </summary>
public class NaNConverter() : ValueConverter<double, double?>(
    v => double.IsNaN(v) ? null : v,
    v => v ?? double.NaN,
    convertsNulls: true);
