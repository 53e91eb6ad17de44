/*
 * Backup tests that run against MariaDB. Db.UseMySql picks the database before any IDB call, and
 * CompanyWithRows builds company 01 for the first two tests. The manual test writes a .bak, drops
 * the table and restores it, then loads an old-format text file and a photo table that fails. The
 * scheduled test saves a weekly schedule, reloads it, checks when it falls due and checks the file
 * name it writes. The last test dumps TURNOS with Backupfw2 and restores it over later edits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BD.BackupClasses;
using DB.Enums;
using Utils;
using Xunit;

namespace BD.Tests
{
    public class BackupTests
    {
        /// <summary>
        /// Company code mapped to the data groups to back up. It is passed to GenerateBackup and
        /// AddAutomaticBackup.
        /// </summary>
        static readonly Dictionary<string, List<DbGroup>> Employees01 =
            new Dictionary<string, List<DbGroup>> { { "01", new List<DbGroup> { DbGroup.Employees } } };

        // Company 01 on MariaDB with three FICHAS rows, the first with a picture.
        static Manager CompanyWithRows()
        {
            Db.UseMySql("bdtests_backup");
            Manager.Version = 1;
            Manager manager = new Manager();
            IDB transaction = IDB.Create();
            // The && chain stops at the first failure, so the commit only runs when both table
            // creations succeed.
            Assert.True(manager.CreateSystemTables() && manager.CreateTables("01", transaction) && transaction.CommitTransaction());
            Assert.True(IDB.Save("EMPRESAS", new[] { "Codigo", "Descripcion", "UltimaVersion" }, new[] { "01", "Demo", manager.LastVersionString }));
            string[] columns = { "Codigo", "Nombre", "TipoMensaje" };
            // Rows saved through FICHAS[c] are later read and counted as FICHAS01.
            Assert.True(IDB.Save("FICHAS[c]", columns, new[] { "00001", "Ana", "13" }));
            Assert.True(IDB.Save("FICHAS[c]", columns, new[] { "00002", "Luis", "14" }));
            Assert.True(IDB.Save("FICHAS[c]", columns, new[] { "00003", "Rosa", "5" }));
            // The bitmap's width of 6 is what the restored photo is checked against.
            Assert.True(IDB.PictureBoxToBD(new Bitmap(6, 4), "FICHAS[c]", "Foto", "WHERE Codigo = '00001'"));
            return manager;
        }

        [Fact]
        public void ManualBackupOfACompanyIsRestoredIntoAnEmptiedDatabase()
        {
            Manager manager = CompanyWithRows();
            Backup backup = BackupManager.GetManualBackup(manager);
            string bak = Path.Combine(Path.GetTempPath(), "bdtests.bak");
            Assert.True(backup.GenerateBackup(bak, Employees01, false));
            Assert.True(backup.IsBakFile(bak));
            // The table is dropped after the .bak is written, so the rows read below can only come
            // back from the file.
            Assert.True(IDB.NonQuery("DROP TABLE FICHAS01"));

            // names maps each company code to its EMPRESAS description, and version is passed on
            // to RestoreBackUp.
            backup.LoadInfoFromBackFile(bak, out string date, out string companies, out bool complete, out var names, out double version);
            Assert.Equal("Demo", names["01"]);
            ManualResetEvent updated = new ManualResetEvent(false);
            // The handler is attached before the restore starts. WaitOne returns false after 60 s
            // without the event, which fails the test.
            manager.UpdateDatabaseFinished += (sender, e) => updated.Set();
            backup.RestoreBackUp(new List<BackupRestoreInfo> { new BackupRestoreInfo { Group = DbGroup.Employees, Source = "01", Destination = "01" } }, bak, version);
            Assert.True(updated.WaitOne(60000));

            using (IDB reader = IDB.Create("SELECT * FROM FICHAS01 ORDER BY Codigo"))
            {
                // Of the three saved rows, Rosa's has TipoMensaje 5, so only Ana and Luis are read
                // back.
                Assert.True(reader.Read() && reader.GetString("Nombre") == "Ana" && reader.GetFoto("Foto").Width == 6);
                Assert.True(reader.Read() && reader.GetString("Nombre") == "Luis");
                Assert.False(reader.Read()); // a restore keeps only messages of types 13 and 14
            }

            // A file of the old format, from a version with one decimal.
            string old = Path.Combine(Path.GetTempPath(), "bdtests_old.txt");
            File.WriteAllLines(old, new[] { "<backup file>", "<Database version=1.1>", "<Backup date=14/03/2024>", "Tabla:FICHAS",
                "Codigo\u000200009\u0001Nombre\u0002Eva\u0001TipoMensaje\u000213\u0001" });
            Assert.True(backup.RestoreOldBackup(old, "01"));
            Assert.Equal(1L, IDB.Scalar("SELECT COUNT(*) FROM FICHAS01 WHERE Codigo = '00009' AND Nombre = 'Eva'"));

            // A photo-punch table whose second row is too long is rolled back whole.
            Assert.True(IDB.NonQuery("CREATE TABLE FICHAJES_FOTOS01 (IdEmpleado CHAR(5), FechaOriginal CHAR(10), Foto LONGBLOB)"));
            Assert.True(IDB.Save("FICHAJES_FOTOS[c]", new[] { "IdEmpleado" }, new[] { "00001" }));
            // The second row's IdEmpleado has six characters, but the column is CHAR(5).
            File.WriteAllLines(old, new[] { "IdEmpleado\u000200002\u0001FechaOriginal\u00022024-03-14\u0001", "IdEmpleado\u0002000003\u0001FechaOriginal\u00022024-03-14\u0001", "" });
            StreamReader photos = new StreamReader(old);
            Assert.False(backup.RestoreTable(ref photos, "FICHAJES_FOTOS", new[] { "IDEMPLEADO", "FECHAORIGINAL" }, "01", IDB.Create()));
            photos.Close();
            // The row saved before the failed restore must still be there.
            Assert.Equal(1L, IDB.Scalar("SELECT COUNT(*) FROM FICHAJES_FOTOS01 WHERE IdEmpleado = '00001'"));
        }

        [Fact]
        public void ScheduledBackupIsStoredFallsDueAndNamesItsFile()
        {
            Manager manager = CompanyWithRows();
            string mel = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.ProductName, "Backup.mel");
            Directory.CreateDirectory(Path.GetDirectoryName(mel));
            // Deleting the schedule file means the loaded manager can only see the schedule saved
            // here.
            File.Delete(mel);
            string folder = Path.Combine(Path.GetTempPath(), "bdtests_scheduled");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);

            BackupManager schedules = new BackupManager(manager);
            schedules.AddAutomaticBackup(manager, false, Employees01, folder, "Semanal", BackupFrecuency.Weekly,
                ApplicationState.OnClosing, new List<DayOfWeek> { DayOfWeek.Monday }, MomentOfTheMonth.FirstOfTheMonth);
            schedules.SaveData();

            // A second manager is used, so any schedule it returns must come from what SaveData
            // wrote.
            BackupManager loaded = new BackupManager(manager);
            // 12 March 2024 is a Tuesday, so the Monday schedule is not due.
            Assert.Empty(loaded.GetAutomaticToProcess(ApplicationState.OnClosing, new DateTime(2024, 3, 12)));
            // 11 March is a Monday, but the schedule is tied to OnClosing, not OnStarting.
            Assert.Empty(loaded.GetAutomaticToProcess(ApplicationState.OnStarting, new DateTime(2024, 3, 11)));
            AutomaticBackup due = Assert.Single(loaded.GetAutomaticToProcess(ApplicationState.OnClosing, new DateTime(2024, 3, 11)));
            due.GenerateBackup();
            string file = Assert.Single(Directory.GetFiles(folder));
            // The pattern expects "/" before the name, so it only matches paths with Unix
            // separators.
            Assert.Matches(@"/" + Application.ProductName + @" - Semanal \d{4}-\d\d-\d\d \d\d\.\d\d\.bak$", file);
            Assert.True(due.IsBakFile(file));
        }

        [Fact]
        public void Backupfw2DumpsAndRestoresOneTable()
        {
            Db.UseMySql("bdtests_backupfw2");
            Assert.True(IDB.NonQuery("CREATE TABLE TURNOS01 (Codigo CHAR(5) PRIMARY KEY, Nombre CHAR(20), Horas INT, Foto BLOB)"));
            Assert.True(IDB.Save("TURNOS[c]", new[] { "Codigo", "Nombre", "Horas" }, new[] { "00001", "Mañana", "8" }));
            Assert.True(IDB.Save("TURNOS[c]", new[] { "Codigo", "Nombre", "Horas" }, new[] { "00002", "Tarde", "7" }));
            Assert.True(IDB.PictureBoxToBD(new Bitmap(6, 4), "TURNOS[c]", "Foto", "WHERE Codigo = '00002'"));
            Backupfw2 backup = new Backupfw2("01");
            string path = Path.Combine(Path.GetTempPath(), "bdtests_turnos.txt");
            // The dump is taken while 00001 is still Mañana and 00003 doesn't exist.
            using (StreamWriter writer = new StreamWriter(path))
                Assert.True(backup.WriteData(writer, "TURNOS"));
            Assert.True(IDB.Save("TURNOS[c]", new[] { "Nombre" }, new[] { "Noche" }, "Codigo = '00001'"));
            Assert.True(IDB.Save("TURNOS[c]", new[] { "Codigo" }, new[] { "00003" }));

            StreamReader reader = new StreamReader(path);
            // The header is read here, so RestoreTable starts at the first data row.
            Assert.Equal("Tabla:TURNOS", reader.ReadLine());
            Assert.True(backup.RestoreTable(ref reader, "TURNOS"));
            reader.Close();
            // The count of 2 shows 00003 was removed. The sum 8 + 7 = 15 over the two original
            // names shows both rows came back as dumped.
            Assert.Equal(2L, IDB.Scalar("SELECT COUNT(*) FROM TURNOS01"));
            Assert.Equal(15L, IDB.Scalar("SELECT SUM(Horas) FROM TURNOS01 WHERE Nombre IN ('Mañana', 'Tarde')"));
            using (IDB photo = IDB.Create("SELECT Foto FROM TURNOS01 WHERE Codigo = '00002'"))
                Assert.True(photo.Read() && photo.GetFoto("Foto").Width == 6);
        }
    }
}
