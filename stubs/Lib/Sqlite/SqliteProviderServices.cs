// Stands in for System.Data.SQLite.EF6, the served Entity Framework 6 provider for SQLite: it needs
// the native SQLite.Interop, which exists for x86-64 only, and this machine is aarch64. This small
// provider runs over Mono.Data.Sqlite instead (Mono's own ADO.NET driver, in Mono's GAC, over
// Debian's libsqlite3). Web.config registers it for the invariant name Mono.Data.Sqlite.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SharePint.Stubs.Sqlite
{
    /// <summary>
    /// Turns EF6 command trees into SQLite commands. Values always travel as parameters, stored as
    /// SQLite keeps them: DateTime as text 'yyyy-MM-dd HH:mm:ss.fff', bool as 0/1, decimal as a number.
    /// </summary>
    public sealed class SqliteProviderServices : DbProviderServices
    {
        public static readonly SqliteProviderServices Instance = new SqliteProviderServices();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new SqliteCommand();
            command.CommandText = new SqliteSqlGenerator(command).Generate(commandTree);
            foreach (var parameter in commandTree.Parameters)
                command.Parameters.Add(new SqliteParameter(parameter.Key));
            return CreateCommandDefinition(command);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return "SQLite";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return SqliteProviderManifest.Instance;
        }

        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value)
        {
            parameter.Value = ToStore(value);
        }

        /// <summary>The database file is made by start.sh from schema.sql, so it is there.</summary>
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            return true;
        }

        internal static object ToStore(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? 1 : 0;
            if (value is decimal) return (double)(decimal)value;
            if (value is Guid) return value.ToString();
            return value;
        }
    }
}
