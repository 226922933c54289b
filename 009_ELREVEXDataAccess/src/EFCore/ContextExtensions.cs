/*
 * Reads the schema number stored in the database's SchemaVersion extended property and reports
 * that an update is needed when that number is below the fixed target of 100.
 */
using Microsoft.EntityFrameworkCore;

namespace ELREVEX.DataAccess.EFCore;

public static class ContextExtensions
{
    private static int _efCoreSchema = 100;

    public static bool RequiresSchemaUpdate(this BOBDbContext context) => context.GetSchemaNumber() < _efCoreSchema;

    public static int GetSchemaNumber(this BOBDbContext context)
    {

        var result =
            context.ExtendedProperty.FromSqlRaw(
                    "SELECT Name, Value from fn_listextendedproperty ('SchemaVersion', NULL, NULL, NULL, NULL, NULL, NULL)")
                .FirstOrDefault();
        // A missing property and a non-numeric value both give 0, because TryParse leaves 0 on
        // failure. 0 is below the target of 100, so either case reports an update.
        if (result == null) return 0;
        int schemaNumber;
        int.TryParse(result.Value, out schemaNumber);
        return schemaNumber;
    }
}
