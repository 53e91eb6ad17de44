/*
 * Exercises the database layer against a live MariaDB server and SQLite files: connection settings
 * kept in an ini file, the static IDB façade, TELVORIA connections from TELVORIAProvider, and the
 * two schema managers that create and upgrade company tables. Each test first points the shared
 * static state (IDB.CurrentServer, its connection string, CompanyId) at a freshly made database
 * through the Db helper. Results therefore depend on the order of calls inside a test, and the
 * tests run one at a time. Table names written with [c] are expected to resolve to the company id,
 * which is why a table created as Fichas[c] is checked as Fichas01.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using Utils;
using Xunit;

namespace BD.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void ConnectionSettingsGoThroughTheIniFileAndIdbWorksOnMariaDb()
        {
            // Each setter is expected to write through to the settings file, since the checks
            // below read the file on disk and not only the properties.
            ConnectionSettings.ServerType = ServerType.MySql;
            ConnectionSettings.AuthentificationSystem = AuthentificationSystem.DatabaseLogin;
            ConnectionSettings.ServerAddress = Db.Address;
            ConnectionSettings.DatabaseUser = Db.User;
            ConnectionSettings.DatabaseName = "bdtests_connection";
            string ini = ConnectionSettings.ConnectionSettingsFilePath;
            // Section and key are read in two different casings, so the lookup must ignore case;
            // the engine is stored as the text MySQL.
            Assert.Equal("MySQL", IniFiles.ReadKey(ini, "connectioninfo", "DATABASEENGINE"));
            Assert.Equal(Db.Address, IniFiles.ReadKey(ini, "ConnectionInfo", "ServerAddress"));
            Assert.Equal(ServerType.MySql, ConnectionSettings.ServerType);
            Assert.Equal(AuthentificationSystem.DatabaseLogin, ConnectionSettings.AuthentificationSystem);
            Assert.Equal(Db.User, ConnectionSettings.DatabaseUser);

            // The connection string is built from the values just saved but names a database that
            // does not exist, so TestConnection must fail and leave an error code in IDB.Err
            // instead of throwing.
            IDB.CurrentServer = ConnectionSettings.ServerType;
            IDB.ObtainConnectionString(ConnectionSettings.DatabaseUser, Db.Password, "bdtests_missing",
                (int)ConnectionSettings.AuthentificationSystem, ConnectionSettings.ServerAddress, false, false);
            Assert.False(IDB.TestConnection());
            Assert.Equal("6", IDB.Err.Code);

            // Only now is the database created, through UseMySql, which also repoints the
            // connection string at it.
            Db.UseMySql(ConnectionSettings.DatabaseName);
            Assert.True(IDB.TestConnection());
            Assert.True(IDB.NonQuery("CREATE TABLE EMPLEADOS[c] (Codigo CHAR(5) PRIMARY KEY, Nombre CHAR(40))"));
            Assert.True(IDB.Save("EMPLEADOS[c]", new[] { "Codigo", "Nombre" }, new[] { "00001", "Ana" }));
            // A where clause turns Save into an update of the matching row; the count below
            // matches the value written with a doubled quote, so the apostrophe in O'Neil must
            // reach the server escaped.
            Assert.True(IDB.Save("EMPLEADOS[c]", new[] { "Nombre" }, new[] { "O'Neil" }, "Codigo = '00001'"));
            // COUNT(*) comes back from MariaDB as a long, so the expected value is 1L, not 1.
            Assert.Equal(1L, IDB.Scalar("SELECT COUNT(*) FROM EMPLEADOS[c] WHERE Nombre = 'O''Neil'"));
            Assert.True(IDB.Delete("EMPLEADOS[c]", "Codigo = '00001'"));
            Assert.Equal(0L, IDB.Scalar("SELECT COUNT(*) FROM EMPLEADOS[c]"));
        }

        [Fact]
        public void OldConexionIniIsPortedWhenTheSettingsFileIsMissing()
        {
            // With the current settings file gone, the loader has to fall back to the old
            // Conexion.ini written next to the library's assembly.
            File.Delete(ConnectionSettings.ConnectionSettingsFilePath);
            string old = Path.Combine(Path.GetDirectoryName(typeof(IniFiles).Assembly.Location), "Conexion.ini");
            IniFiles.WriteKey(old, "TipoConexion", "TipoServidor", "MySQL");
            IniFiles.WriteKey(old, "TipoConexion", "TipoAutentificacion", "0");
            IniFiles.WriteKey(old, "TipoConexion", "DireccionServidor", "db1,3307");
            IniFiles.WriteKey(old, "TipoConexion", "Login", "ana");
            IniFiles.WriteKey(old, "TipoConexion", "Database", "gp");
            // A program's first load of the settings, in a domain where ConnectionSettings is new.
            AppDomain domain = AppDomain.CreateDomain("FirstLoad", null, AppDomain.CurrentDomain.SetupInformation);
            // LoadSettings only reads a static property, so ConnectionSettings first loads inside
            // the new domain; that domain is then unloaded and the old file deleted, so the
            // assertions below can only pass from what the port stored in the settings file.
            domain.DoCallBack(LoadSettings);
            AppDomain.Unload(domain);
            File.Delete(old);

            Assert.Equal(ServerType.MySql, ConnectionSettings.ServerType);
            Assert.Equal("db1,3307", ConnectionSettings.ServerAddress);
            Assert.Equal("ana", ConnectionSettings.DatabaseUser);
            Assert.Equal("gp", ConnectionSettings.DatabaseName);
        }

        /// <summary>
        /// Runs in the other AppDomain; DoCallBack takes a static method with no state, and reading
        /// any property forces the settings to load.
        /// </summary>
        static void LoadSettings()
        {
            ServerType unused = ConnectionSettings.ServerType;
        }

        [Fact]
        public void IdbReadsNavigatesTransactsAndStoresPicturesOnMariaDb()
        {
            Db.UseMySql("bdtests_idb");
            Assert.True(IDB.NonQuery("CREATE TABLE Fichas[c] (Codigo CHAR(5) PRIMARY KEY, Nombre CHAR(20), Horas INT, Activo TINYINT, Precio DECIMAL(6,2), Foto LONGBLOB)"));
            // Three rows, 00001 to 00003, each with 8 hours, active flag 1 and price 12.50, all
            // passed as strings whatever the column type.
            foreach (string code in new[] { "00001", "00002", "00003" })
                Assert.True(IDB.Save("Fichas[c]", new[] { "Codigo", "Nombre", "Horas", "Activo", "Precio" }, new[] { code, "N" + code, "8", "1", "12.50" }));
            // HasRows is checked before Read; the typed getters convert the INT, TINYINT and
            // DECIMAL columns, with the stored 1 read as true.
            using (IDB reader = IDB.Create("SELECT * FROM Fichas[c] ORDER BY Codigo"))
            {
                Assert.True(reader.HasRows && reader.Read());
                Assert.Equal("N00001", reader.GetString("Nombre"));
                Assert.Equal(8, reader.GetInt("Horas"));
                Assert.True(reader.GetBool("Activo"));
                Assert.Equal(12.50m, reader.GetDecimal("Precio"));
            }
            Assert.True(IDB.TableExists("Fichas[c]"));
            Assert.False(IDB.TableExists("Turnos[c]"));
            Assert.True(IDB.DatabaseExists("bdtests_idb"));
            Assert.False(IDB.DatabaseExists("bdtests_missing"));
            // A missing table is reported as DbError, not as FieldNotExists, so callers can tell a
            // missing column from a failed lookup.
            Assert.Equal(FieldExists.FieldExits, IDB.FieldExits("Fichas01", "Horas"));
            Assert.Equal(FieldExists.FieldNotExists, IDB.FieldExits("Fichas01", "Minutos"));
            Assert.Equal(FieldExists.DbError, IDB.FieldExits("Turnos01", "Horas"));

            // Next gives the row after 00001 in Codigo order.
            using (IDB next = IDB.Next("Fichas[c]", "Codigo", "00001"))
                Assert.True(next.Read() && next.GetString("Codigo") == "00002");
            // Previous of the first row is expected to wrap round to the last one, 00003.
            using (IDB previous = IDB.Previous("Fichas[c]", "Codigo", "00001"))
                Assert.True(previous.Read() && previous.GetString("Codigo") == "00003");

            // Count trace: three rows plus 00004 committed give 4; the DELETE in the second
            // transaction is rolled back, so 4 remain.
            using (IDB transaction = IDB.Create())
                Assert.True(transaction.TransactionSave("Fichas[c]", new[] { "Codigo" }, new[] { "00004" }) && transaction.CommitTransaction());
            using (IDB transaction = IDB.Create())
                Assert.True(transaction.TransactionalNonQuery("DELETE FROM Fichas[c]") && transaction.RollbackTransaction());
            Assert.Equal(4L, IDB.Scalar("SELECT COUNT(*) FROM Fichas[c]"));
            // An INSERT run through TransactionScalar has no scalar result, which the test expects
            // as 0; with 00005 committed and 00006 saved with a null Nombre the count reaches 6.
            using (IDB transaction = IDB.Create())
                Assert.True(transaction.TransactionScalar("INSERT INTO Fichas[c] (Codigo) VALUES ('00005')") == 0 && transaction.CommitTransaction());
            Assert.True(IDB.Save("Fichas[c]", new[] { "Codigo", "Nombre" }, new[] { "00006", null }));
            Assert.Equal(6L, IDB.Scalar("SELECT COUNT(*) FROM Fichas[c]"));

            // A blank 6 by 4 bitmap goes into the LONGBLOB of row 00001 and is read back; a width
            // of 6 shows the image came through intact.
            Assert.True(IDB.PictureBoxToBD(new Bitmap(6, 4), "Fichas[c]", "Foto", "WHERE Codigo = '00001'"));
            using (IDB reader = IDB.Create("SELECT Foto FROM Fichas[c] WHERE Codigo = '00001'"))
                Assert.True(reader.Read() && reader.GetFoto("Foto").Width == 6);
        }

        [Fact]
        public void IdbSavesCountsAndReadsOnSqlite()
        {
            // The same façade is switched to SQLite by server type; user, password, address and
            // authentication are empty or zero, because the file path alone names the database.
            IDB.CurrentServer = ServerType.SQLite;
            IDB.ObtainConnectionString("", "", Db.SqliteSettings("bdtests_idb.db").Database, 0, "", false, false);
            IDB.CompanyId = "01";
            Assert.True(IDB.NonQuery("CREATE TABLE Fichas[c] (Codigo CHAR(5) PRIMARY KEY, Nombre CHAR(20))"));
            Assert.True(IDB.Save("Fichas[c]", new[] { "Codigo", "Nombre" }, new[] { "00001", "Ana" }));
            Assert.True(IDB.Save("Fichas[c]", new[] { "Codigo", "Nombre" }, new[] { "00002", "Luis" }));
            Assert.True(IDB.Save("Fichas[c]", new[] { "Nombre" }, new[] { "Eva" }, "Codigo = '00001'"));
            Assert.Equal(1L, IDB.Scalar("SELECT COUNT(*) FROM Fichas[c] WHERE Nombre = 'Eva'"));
            Assert.False(IDB.TableExists("Turnos[c]"));
            using (IDB next = IDB.Next("Fichas[c]", "Codigo", "00001"))
                Assert.True(next.Read() && next.GetString("Codigo") == "00002");
            using (IDB top = IDB.Create())
            {
                // QueryTop fills this instance with at most one Nombre after 00001, which is Luis.
                top.QueryTop(1, "Nombre", "Fichas01", "Codigo > '00001'");
                Assert.True(top.Read() && top.GetString("Nombre") == "Luis");
            }
            Assert.True(IDB.Delete("Fichas[c]", "Codigo = '00002'"));
            Assert.Equal(1L, IDB.Scalar("SELECT COUNT(*) FROM Fichas[c]"));
        }

        [Fact]
        public void TelvoriaWorksOnSqliteAndMySql()
        {
            // The same round trip runs once per engine, each registering its own settings id with
            // the provider.
            TelvoriaRoundTrip(Db.SqliteSettings("bdtests_telvoria.db"));
            TelvoriaRoundTrip(Db.MySqlSettings("bdtests_telvoria"));
        }

        static void TelvoriaRoundTrip(DbSettings settings)
        {
            // Registration comes before GetTELVORIA, which looks the connection up by that id.
            TELVORIAProvider.AddTELVORIAConfig(settings);
            TELVORIA db = TELVORIAProvider.GetTELVORIA(settings.Id);
            Assert.True(db.TestConnection());
            Assert.True(db.DatabaseExists(settings.Database) && !db.DatabaseExists(settings.Database + "_missing"));
            Assert.True(db.NonQuery("CREATE TABLE FICHAS01 (Codigo CHAR(5) PRIMARY KEY, Nombre CHAR(20))"));
            Assert.True(db.Save("FICHAS01", new[] { "Codigo", "Nombre" }, new[] { "00001", "Ana" }));
            Assert.True(db.Save("FICHAS01", new[] { "Codigo", "Nombre" }, new[] { "00002", "Luis" }));
            // This Save updates 00001 to Eva, with FICHAS[c] naming the same table as FICHAS01.
            Assert.True(db.Save("FICHAS[c]", new[] { "Nombre" }, new[] { "Eva" }, "Codigo = '00001'"));
            // Another database of the same kind must not take this one's connection over.
            Assert.False(TELVORIAProvider.GetTELVORIA(new DbSettings("other", settings.DbServerType, settings.ServerAddress, settings.User,
                settings.Password, settings.Database + "_missing", settings.DbAuthentificationSystem, "02", false, false)).TestConnection());

            // Query reads through db itself, and CloseReader ends that read before the same object
            // runs the commands below.
            db.Query("SELECT * FROM FICHAS[c] ORDER BY Codigo");
            Assert.True(db.Read() && db.GetString("Nombre") == "Eva");
            db.CloseReader();
            using (TELVORIA next = db.Next("FICHAS01", "Codigo", "00001"))
                Assert.True(next.Read() && next.GetString("Codigo") == "00002");
            using (TELVORIA previous = db.Previous("FICHAS01", "Codigo", "00001"))
                Assert.True(previous.Read() && previous.GetString("Codigo") == "00002");

            // TransactionTableExists belongs to the MySQL implementation only, so it is checked
            // for that engine alone.
            if (db is NSMySQL mySql)
                Assert.True(mySql.TransactionTableExists("FICHAS01"));
            // Count trace: 00001 and 00002 give 2; 00003 is committed and 00004 rolled back, so
            // the plain Scalar afterwards sees 3.
            Assert.Equal(2L, db.TransactionScalar("SELECT COUNT(*) FROM FICHAS01"));
            Assert.True(db.TransactionSave("FICHAS01", new[] { "Codigo", "Nombre" }, new[] { "00003", "Rosa" }));
            Assert.True(db.CommitTransaction());
            Assert.True(db.TransactionSave("FICHAS01", new[] { "Codigo", "Nombre" }, new[] { "00004", "Juan" }));
            Assert.True(db.RollbackTransaction());
            Assert.Equal(3L, db.Scalar("SELECT COUNT(*) FROM FICHAS[c]"));
        }

        [Fact]
        public void DbManagerBaseCreatesAndUpgradesACompanyOnMySql()
        {
            Db.UseMySql("bdtests_schema");
            // Version is read when a Manager is built, so it is set before construction; system
            // tables come first, then company tables and procedures share one transaction that is
            // committed once.
            Manager.Version = 1;
            Manager manager = new Manager();
            Assert.True(manager.CreateSystemTables());
            IDB transaction = IDB.Create();
            Assert.True(manager.CreateTables("01", transaction) && manager.CreateStoredProcedures("01", transaction) && transaction.CommitTransaction());
            // The company row stores LastVersionString; at version 1 FICHAS01 has no Horas column
            // yet.
            Assert.True(IDB.Save("EMPRESAS", new[] { "Codigo", "Descripcion", "UltimaVersion" }, new[] { "01", "Demo", manager.LastVersionString }));
            Assert.Equal(FieldExists.FieldNotExists, IDB.FieldExits("FICHAS01", "Horas"));
            Assert.Contains(DbGroup.Visitors, manager.LoadAllTables()["01"]);

            // A new Manager is needed after raising Version, because the old one built its table
            // list at version 1; the upgrade is expected to add Horas, add Fecha to MARCAJES01 and
            // store 1.100 as the company's version.
            Manager.Version = 1.1;
            Assert.True(new Manager().UpdateDatabase());
            Assert.Equal(FieldExists.FieldExits, IDB.FieldExits("FICHAS01", "Horas"));
            Assert.Equal(FieldExists.FieldExits, IDB.FieldExits("MARCAJES01", "Fecha"));
            using (IDB reader = IDB.Create("SELECT UltimaVersion FROM EMPRESAS"))
                Assert.True(reader.Read() && reader.GetString("UltimaVersion") == "1.100");
            // DropTable gets a null transaction and must still remove FICHAS01.
            Assert.True(new Fichas(1.1).DropTable("01", null) && !IDB.TableExists("FICHAS01"));
        }

        [Fact]
        public void JaldeDorManagerCreatesAndUpgradesOnSqliteAndMySql()
        {
            JaldeDorUpgrade(Db.SqliteSettings("bdtests_jaldedor.db"));
            JaldeDorUpgrade(Db.MySqlSettings("bdtests_jaldedor"));
        }

        static void JaldeDorUpgrade(DbSettings settings)
        {
            TELVORIAProvider.AddTELVORIAConfig(settings);
            JaldeDorManager.Version = 1;
            // The manager takes the settings id and works through the provider's connection
            // registered under it.
            JaldeDorManager manager = new JaldeDorManager(settings.Id);
            Assert.True(manager.CreateSystemTables());
            TELVORIA db = TELVORIAProvider.GetTELVORIA(settings.Id);
            // db.Err.Description is the assertion message, so a failure shows the database's own
            // error text.
            Assert.True(manager.CreateTables("01", db) && db.CommitTransaction(), db.Err.Description);
            Assert.True(db.Save("EMPRESAS", new[] { "Codigo", "UltimaVersion" }, new[] { "01", manager.LastVersionString }));
            // One row in FICHAJES01 lets the upgrade show that the rename keeps existing data.
            Assert.True(db.Save("FICHAJES01", new[] { "IdEmpleado" }, new[] { "00001" }));

            // The upgrade renames FICHAJES and adds an indexed column to it, though it has no primary key.
            JaldeDorManager.Version = 1.1;
            // Company 01 is upgraded from version 1 synchronously; the old row must then be found
            // in MARCAJES01.
            Assert.True(new JaldeDorManager(settings.Id).UpdateVersionSynchronous("01", 1));
            Assert.Equal(FieldExists.FieldExits, db.TransactionFieldExits("FICHAS01", "Horas"));
            Assert.Equal(1L, db.TransactionScalar("SELECT COUNT(*) FROM MARCAJES01"));
            // The checks above ran inside a transaction, which CloseTransaction ends before the
            // next one starts.
            db.CloseTransaction();
            // A company made at version 1 gets the index without the later column.
            Assert.True(new JaldeDorManager(settings.Id).CreateTablesFromVersion("02", db, 1) && db.CommitTransaction(), db.Err.Description);
            // The stored version text here is 1.1, unlike the 1.100 written by the IDB manager.
            db.Query("SELECT UltimaVersion FROM EMPRESAS");
            Assert.True(db.Read() && db.GetString("UltimaVersion") == "1.1");
            db.Dispose();

            // A company without tables fails to update, and the finished event says so.
            Exception error = null;
            // The handler is attached before UpdateVersion starts, so a quick completion cannot be
            // missed; the wait gives up after 60 seconds.
            ManualResetEvent finished = new ManualResetEvent(false);
            manager = new JaldeDorManager(settings.Id);
            // The error is taken only from AsyncCompletedEventArgs; any other argument type leaves
            // it null and fails the test.
            manager.UpdateDatabaseFinished += (sender, e) => { error = (e as AsyncCompletedEventArgs)?.Error; finished.Set(); };
            manager.UpdateVersion("99", 1);
            Assert.True(finished.WaitOne(60000));
            Assert.NotNull(error);
        }
    }
}
