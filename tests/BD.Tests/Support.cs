/*
 * Supplies the shared fixtures for the database tests: Db points the static IDB façade at a
 * dropped and recreated MariaDB database or a new SQLite file and builds the matching DbSettings.
 * The table and manager classes describe a small versioned schema for both the DbManagerBase side
 * and the JaldeDorManagerBase side. Each schema class takes or reads a version when it is built,
 * which decides whether the 1.1 columns, index parts and table names are included. Because tests
 * overwrite static state in IDB, ConnectionSettings and the managers' Version fields, parallel
 * runs are turned off for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BD.Tests
{
    // The MariaDB server the tests use (BACKEND_MYSQL_*), and fresh databases on it or in SQLite files.
    static class Db
    {
        /// <summary>
        /// An unset variable falls back to the default; a set but empty one is used as it is.
        /// </summary>
        static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
        public static string User => Env("BACKEND_MYSQL_USER", "backend");
        public static string Password => Env("BACKEND_MYSQL_PASSWORD", "backend");
        public static string Address => Env("BACKEND_MYSQL_HOST", "127.0.0.1") + "," + Env("BACKEND_MYSQL_PORT", "3306");

        // Points the IDB façade at a new, empty MariaDB database (made through the façade itself), company "01".
        public static void UseMySql(string database)
        {
            IDB.CurrentServer = ServerType.MySql;
            // Connects to the server's mysql database first, so the target can be dropped and
            // recreated even before it exists, then reconnects to the new database; CompanyId 01
            // makes [c] names resolve to ...01.
            IDB.ObtainConnectionString(User, Password, "mysql", 0, Address, false, false);
            Assert.True(IDB.NonQuery("DROP DATABASE IF EXISTS " + database) && IDB.NonQuery("CREATE DATABASE " + database), IDB.Err.Description);
            IDB.ObtainConnectionString(User, Password, database, 0, Address, false, false);
            IDB.CompanyId = "01";
        }

        public static DbSettings MySqlSettings(string database)
        {
            // Also repoints IDB at the same database; the database name doubles as the settings
            // id.
            UseMySql(database);
            return new DbSettings(database, ServerType.MySql, Address, User, Password, database, AuthentificationSystem.DatabaseLogin, "01", false, false);
        }

        public static DbSettings SqliteSettings(string name)
        {
            // A file left from an earlier run is deleted first (File.Delete does nothing when the
            // file is absent), then CreateDatabase makes the empty file through a provider
            // connection built from these settings.
            string file = Path.Combine(Path.GetTempPath(), name);
            File.Delete(file);
            DbSettings settings = new DbSettings(name, ServerType.SQLite, string.Empty, string.Empty, string.Empty, file, AuthentificationSystem.DatabaseLogin, "01", false, false);
            Assert.True(TELVORIAProvider.GetTELVORIA(settings).CreateDatabase(file));
            return settings;
        }
    }

    // A caller's schema, as the library's users write theirs: EMPRESAS plus one company table that gains
    // the column Horas in version 1.1 (Version is read while the base constructor runs).
    class Empresas : DbTable
    {
        public Empresas()
        {
            m_tableName = "EMPRESAS";
            m_columns = new List<DBColumn>
            {
                new DBColumn { Name = "Codigo", DataType = DbType.Text, Length = 5, Version = 1, IsPrimaryKey = true },
                new DBColumn { Name = "Descripcion", DataType = DbType.Text, Length = 40, Version = 1 },
                new DBColumn { Name = "UltimaVersion", DataType = DbType.Text, Length = 10, Version = 1 },
            };
        }

        public override DbGroup DatabaseGroup => DbGroup.System;
    }

    class Fichas : DbTable
    {
        public Fichas(double version)
        {
            m_tableName = "FICHAS";
            m_columns = new List<DBColumn>
            {
                new DBColumn { Name = "Codigo", DataType = DbType.Text, Length = 5, Version = 1, IsPrimaryKey = true },
                new DBColumn { Name = "Nombre", DataType = DbType.Text, Length = 40, Version = 1 },
                new DBColumn { Name = "Foto", DataType = DbType.Binary, Version = 1 },
                new DBColumn { Name = "TipoMensaje", DataType = DbType.Int, Version = 1 },
            };
            // The version is passed in rather than read from Manager, so an instance can be built
            // for any version, as the DropTable check does with 1.1.
            if (version > 1)
                AddColumn(new DBColumn { Name = "Horas", DataType = DbType.Int, Version = 1.1, DefaultValue = 0 });
        }

        public override DbGroup DatabaseGroup => DbGroup.Employees;
    }

    // A table without a primary key whose index gains the column Fecha in 1.1.
    class Marcajes : DbTable
    {
        public Marcajes(double version)
        {
            m_tableName = "MARCAJES";
            // Both columns list IX_MARCAJES, so from 1.1 the index spans IdEmpleado and Fecha.
            m_columns = new List<DBColumn> { new DBColumn { Name = "IdEmpleado", DataType = DbType.Text, Length = 5, Version = 1, Indexes = new List<string> { "IX_MARCAJES" } } };
            if (version > 1)
                AddColumn(new DBColumn { Name = "Fecha", DataType = DbType.Text, Length = 10, Version = 1.1, Indexes = new List<string> { "IX_MARCAJES" } });
        }

        public override DbGroup DatabaseGroup => DbGroup.AccessPunches;
    }

    class Manager : DbManagerBase
    {
        public static double Version = 1;

        /// <summary>
        /// Runs while the base constructor runs, which is why Manager.Version must be set before
        /// new Manager(); _systemTables holds EMPRESAS and _tables the per-company tables.
        /// </summary>
        protected override void AddTables1_0()
        {
            _systemTables.Add(new Empresas());
            _tables.Add(new Fichas(Version));
            _tables.Add(new Marcajes(Version));
        }

        // A procedure of each version, with a script for SQL Server alone.
        protected override void AddStoredProcedures() { m_storedProcedures.Add(new DB.Clases.DBStoredProcedure("TOTALES", Version, false)); }
    }

    // The same schema for the TELVORIA side.
    class JaldeDorEmpresas : JaldeDorTable
    {
        public JaldeDorEmpresas()
        {
            m_tableName = "EMPRESAS";
            m_columns = new List<JALDEDORColumn>
            {
                new JALDEDORColumn { Name = "Codigo", DataType = DbType.Text, Length = 5, Version = 1, IsPrimaryKey = true },
                new JALDEDORColumn { Name = "UltimaVersion", DataType = DbType.Text, Length = 10, Version = 1 },
            };
        }

        public override DbGroup DatabaseGroup => DbGroup.System;
    }

    class JaldeDorFichas : JaldeDorTable
    {
        public JaldeDorFichas(double version)
        {
            m_tableName = "FICHAS";
            m_columns = new List<JALDEDORColumn>
            {
                new JALDEDORColumn { Name = "Codigo", DataType = DbType.Text, Length = 5, Version = 1, IsPrimaryKey = true },
                new JALDEDORColumn { Name = "Foto", DataType = DbType.Binary, Version = 1 },
            };
            if (version > 1)
                AddColumn(new JALDEDORColumn { Name = "Horas", DataType = DbType.Int, Version = 1.1, DefaultValue = 0 });
        }

        public override DbGroup DatabaseGroup => DbGroup.Employees;
    }

    // A table without a primary key, renamed from FICHAJES to MARCAJES in 1.1, when its index gains Fecha.
    class JaldeDorMarcajes : JaldeDorTable
    {
        public JaldeDorMarcajes(double version)
        {
            // At version 1 only the old name exists; from 1.1 the table is MARCAJES and
            // m_tableNames records when each name came in, 1 for FICHAJES and 1.1 for MARCAJES.
            m_tableName = version > 1 ? "MARCAJES" : "FICHAJES";
            m_columns = new List<JALDEDORColumn>
            {
                new JALDEDORColumn { Name = "IdEmpleado", DataType = DbType.Text, Length = 5, Version = 1, Indexes = new List<string> { "IX_MARCAJES" } },
            };
            if (version > 1)
            {
                m_tableNames = new List<DBTableName> { new DBTableName("FICHAJES", 1), new DBTableName("MARCAJES", 1.1) };
                AddColumn(new JALDEDORColumn { Name = "Fecha", DataType = DbType.Text, Length = 10, Version = 1.1, Indexes = new List<string> { "IX_MARCAJES" } });
            }
        }

        public override DbGroup DatabaseGroup => DbGroup.AccessPunches;
    }

    class JaldeDorManager : JaldeDorManagerBase
    {
        public static double Version = 1;

        /// <summary>
        /// dbId is the id given to TELVORIAProvider.AddTELVORIAConfig, so the manager works on that
        /// registered connection.
        /// </summary>
        public JaldeDorManager(string dbId) : base(dbId) { }

        protected override void AddTables1_0()
        {
            _systemTables.Add(new JaldeDorEmpresas());
            _tables.Add(new JaldeDorFichas(Version));
            _tables.Add(new JaldeDorMarcajes(Version));
        }
    }
}
