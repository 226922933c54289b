/*
 * Extends the SQL Server migration SQL generator so that chosen schema operations are written
 * behind a T-SQL guard. Generate matches the operation type and writes an If Exists or If Not
 * Exists test against the matching system catalog view, or a Col_Length test for an added column.
 * It then lets the base generator write the statement itself, which comes right after the If line
 * and so becomes what the If controls. Operations without a case pass to the base class with no
 * guard.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Update;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Metadata.Conventions.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Microsoft.EntityFrameworkCore.SqlServer.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure.Internal;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using System;
using System.Linq;
using System.Resources;
using System.Windows;
using Microsoft.EntityFrameworkCore;

namespace ELREVEX.DataAccess.EFCore;

public class BOBMigrationSqlGenerator(MigrationsSqlGeneratorDependencies dependencies,
	ICommandBatchPreparer commandBatchPreparer)
	: SqlServerMigrationsSqlGenerator(dependencies, commandBatchPreparer)
{
    /// <summary>
    /// Prefixes each create, added column or drop with an existence check, so rerunning a migration
    /// skips objects already created or already dropped.
    /// </summary>
    protected override void Generate(MigrationOperation operation, IModel model, MigrationCommandListBuilder builder)
    {
        // Exactly nine operation kinds get a guard. Anything else, such as renames, column alters
        // or raw SQL, falls through to the base generator unchanged.
        switch (operation)
        {
            case CreateTableOperation createTable:
                AppendIfNotExistsCheck("sys.tables", createTable.Name, builder);
                break;
            case AddPrimaryKeyOperation addPrimaryKey:
                AppendIfNotExistsCheck("sys.key_constraints", addPrimaryKey.Name, builder);
                break;
            case AddForeignKeyOperation addForeignKey:
                AppendIfNotExistsCheck("sys.foreign_keys", addForeignKey.Name, builder);
                break;
            case CreateIndexOperation createIndex:
                AppendIfNotExistsCheck("sys.indexes", createIndex.Name, builder);
                break;
            // Col_Length returns null when the column is not there, so the ADD statement runs only
            // while the column is missing.
            case AddColumnOperation addColumn:
                // A database upgraded by DatabaseUpgrader may already hold the column (VectorMagStatus.TiltX).
                builder.Append($"If Col_Length('{addColumn.Table}', '{addColumn.Name}') Is Null")
                    .AppendLine()
                    .Indent();
                break;
            case DropTableOperation dropTable:
                AppendIfExistsCheck("sys.tables", dropTable.Name, builder);
                break;
            case DropPrimaryKeyOperation dropPrimaryKey:
                AppendIfExistsCheck("sys.key_constraints", dropPrimaryKey.Name, builder);
                break;
            case DropForeignKeyOperation dropForeignKey:
                AppendIfExistsCheck("sys.foreign_keys", dropForeignKey.Name, builder);
                break;
            case DropIndexOperation dropIndex:
                AppendIfExistsCheck("sys.indexes", dropIndex.Name, builder);
                break;
        }

        // Runs for every operation, guarded or not. The guard text is already in the builder, so
        // this statement follows its If line; the indent set above only affects the layout of the
        // SQL.
        base.Generate(operation, model, builder);
    }

    /// <summary>
    /// Builds the condition from a catalog view name and an object name. Doubling single quotes
    /// keeps a name such as O'Neil a valid literal, 'O''Neil'. The trailing Indent shifts the
    /// guarded statement one level in.
    /// </summary>
    void AppendIfExistsCheck(string searchTable, string nameToCheck, MigrationCommandListBuilder builder)
    {
	    builder.Append($"If Exists (Select * From {searchTable} Where name = '")
			.Append(nameToCheck?.Replace("'", "''"))
		    .Append("')")
		    .AppendLine()
		    .Indent();

    }
    /// <summary>
    /// Counterpart of AppendIfExistsCheck using Not Exists, called by the create cases. It uses the
    /// same quoting and the same trailing indent.
    /// </summary>
    void AppendIfNotExistsCheck(string searchTable, string nameToCheck, MigrationCommandListBuilder builder)
    {
	    builder.Append($"If Not Exists (Select * From {searchTable} Where name = '")
		    .Append(nameToCheck?.Replace("'", "''"))
		    .Append("')")
		    .AppendLine()
		    .Indent();

    }

}
