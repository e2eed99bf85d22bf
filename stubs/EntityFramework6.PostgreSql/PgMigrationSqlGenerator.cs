// Stands in for an Entity Framework 6 provider for PostgreSQL (no such provider is served here): SQL for Code First migrations.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Linq;

namespace EntityFramework6.PostgreSql
{
    public class PgMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken) =>
            migrationOperations.SelectMany(op => Sql(op).Select(s => new MigrationStatement { Sql = s, SuppressTransaction = (op as SqlOperation)?.SuppressTransaction ?? false })).ToList();

        IEnumerable<string> Sql(MigrationOperation op)
        {
            switch (op)
            {
                case CreateTableOperation ct:
                    yield return "CREATE TABLE " + T(ct.Name) + " (" + string.Join(", ", ct.Columns.Select(col => Column(col, false)))
                        + (ct.PrimaryKey == null ? "" : ", CONSTRAINT " + Q(ct.PrimaryKey.Name) + " PRIMARY KEY (" + Cols(ct.PrimaryKey.Columns) + ")") + ")";
                    break;
                case AddColumnOperation a:
                    yield return "ALTER TABLE " + T(a.Table) + " ADD " + Column(a.Column, true);
                    break;
                case DropColumnOperation d:
                    yield return "ALTER TABLE " + T(d.Table) + " DROP COLUMN " + Q(d.Name);
                    break;
                case AlterColumnOperation a:
                    var c = a.Column;
                    var type = Type(c, false);
                    yield return "ALTER TABLE " + T(a.Table) + " ALTER COLUMN " + Q(c.Name) + " TYPE " + type + " USING " + Q(c.Name) + "::" + type
                        + ", ALTER COLUMN " + Q(c.Name) + (c.IsNullable == false ? " SET NOT NULL" : " DROP NOT NULL")
                        + (c.IsIdentity ? "" : ", ALTER COLUMN " + Q(c.Name) + (Default(c, false) is string def ? " SET" + def : " DROP DEFAULT"));
                    break;
                case RenameColumnOperation r:
                    yield return "ALTER TABLE " + T(r.Table) + " RENAME COLUMN " + Q(r.Name) + " TO " + Q(r.NewName);
                    break;
                case RenameTableOperation r:
                    yield return "ALTER TABLE " + T(r.Name) + " RENAME TO " + T(r.NewName);
                    yield return "ALTER INDEX IF EXISTS " + Q(PrimaryKeyOperation.BuildDefaultName(r.Name)) + " RENAME TO "
                        + Q(PrimaryKeyOperation.BuildDefaultName(r.Name.Substring(0, r.Name.IndexOf('.') + 1) + r.NewName));
                    break;
                case DropTableOperation d:
                    yield return "DROP TABLE " + T(d.Name);
                    break;
                case CreateIndexOperation i:
                    yield return "CREATE " + (i.IsUnique ? "UNIQUE " : "") + "INDEX " + Index(i.Table, i.Name) + " ON " + T(i.Table) + " (" + Cols(i.Columns) + ")";
                    break;
                case DropIndexOperation i:
                    yield return "DROP INDEX " + Index(i.Table, i.Name);
                    break;
                case RenameIndexOperation i:
                    yield return "ALTER INDEX " + Index(i.Table, i.Name) + " RENAME TO " + Index(i.Table, i.NewName);
                    break;
                case AddForeignKeyOperation f:
                    yield return "ALTER TABLE " + T(f.DependentTable) + " ADD CONSTRAINT " + Q(f.Name) + " FOREIGN KEY (" + Cols(f.DependentColumns) + ") REFERENCES "
                        + T(f.PrincipalTable) + " (" + Cols(f.PrincipalColumns) + ")" + (f.CascadeDelete ? " ON DELETE CASCADE" : "");
                    break;
                case DropForeignKeyOperation f:
                    yield return "ALTER TABLE " + T(f.DependentTable) + " DROP CONSTRAINT " + Q(f.Name);
                    break;
                case AddPrimaryKeyOperation p:
                    yield return "ALTER TABLE " + T(p.Table) + " ADD CONSTRAINT " + Q(p.Name) + " PRIMARY KEY (" + Cols(p.Columns) + ")";
                    break;
                case DropPrimaryKeyOperation p:
                    yield return "ALTER TABLE " + T(p.Table) + " DROP CONSTRAINT " + Q(p.Name);
                    break;
                // A move to another schema gives no SQL in this stub, since T drops the schema
                // from every table name anyway.
                case MoveTableOperation _:
                    break;
                case SqlOperation s:
                    yield return s.Sql;
                    break;
                case HistoryOperation h:
                    foreach (var tree in h.CommandTrees) yield return new PgSqlGenerator(null).Generate(tree);
                    break;
                default:
                    // Any other operation, such as creating, altering or dropping a stored
                    // procedure, throws here, so migrations holding one fail in this stub.
                    throw new NotSupportedException(op.GetType().Name);
            }
        }

        static string Column(ColumnModel c, bool adding) => Q(c.Name) + " " + Type(c, c.IsIdentity) + (c.IsNullable == false ? " NOT NULL" : "") + Default(c, adding);

        static string Type(ColumnModel c, bool identity)
        {
            var name = c.StoreType ?? (c.Type == PrimitiveTypeKind.String ? "varchar" : PgSqlGenerator.TypeName(c.Type));
            return PgProviderServices.ColumnType(name, identity, c.MaxLength, c.Precision, c.Scale);
        }

        static string Default(ColumnModel c, bool adding) =>
            c.DefaultValueSql != null ? " DEFAULT " + c.DefaultValueSql
            : c.DefaultValue != null ? " DEFAULT " + PgSqlGenerator.Lit(c.DefaultValue)
            : adding && c.IsNullable == false && !c.IsIdentity && c.ClrDefaultValue != null ? " DEFAULT " + PgSqlGenerator.Lit(c.ClrDefaultValue) : null;

        // Every schema (dbo included) maps onto the database's default one.
        static string T(string name) => Q(name.Substring(name.IndexOf('.') + 1));

        // PostgreSQL names indexes per schema, not per table.
        static string Index(string table, string name) => Q(table.Substring(table.IndexOf('.') + 1) + "_" + name);

        static string Cols(IEnumerable<string> cols) => string.Join(", ", cols.Select(Q));

        static string Q(string name) => PgProviderServices.Q(name);
    }
}
