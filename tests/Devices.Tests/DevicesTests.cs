/*
 * Integration tests that run the punch saver, COP-file readers, calendar, single punches and the
 * coloured-screen USB import and export against a real MariaDB database, then read tables back as
 * pipe-joined strings to compare. The constructor points the static IDB at the server named by
 * environment variables, drops and recreates devices_tests, reconnects to it and seeds one
 * configuration row, two employees, one incident, one terminal, one weekday profile and three day
 * types. Each test then adds only the rows it needs. File inputs go to a fresh temp folder, and
 * user.dat records are built byte by byte by the helpers at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BD;
using CommonData.Enterprise;
using Utility.Clases.EmployeesUSB;
using Utility.Classes.EmployeesUSB;
using Utils;
using xControlZKLauncher.Schema;
using Xunit;
using ZKFPEngXControl;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Devices.Tests
{
    /// <summary>
    /// Punches, COP files, calendars and USB device files on MariaDB (database devices_tests,
    /// company "1"); every test starts from fresh tables, made with the columns the readers use.
    /// </summary>
    public class DevicesTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so this runs before every test
        /// and each one starts from an empty devices_tests database.
        /// </summary>
        public DevicesTests()
        {
            string server = Env("BACKEND_MYSQL_HOST", "127.0.0.1") + "," + Env("BACKEND_MYSQL_PORT", "3306");
            string user = Env("BACKEND_MYSQL_USER", "backend"), password = Env("BACKEND_MYSQL_PASSWORD", "backend");
            IDB.CurrentServer = ServerType.MySql;
            // The first connection goes to the built-in mysql database, because devices_tests may
            // not exist yet and is dropped and created from outside it.
            IDB.ObtainConnectionString(user, password, "mysql", 1, server, false, false);
            Sql("DROP DATABASE IF EXISTS devices_tests");
            Sql("CREATE DATABASE devices_tests");
            // Reconnecting with the same credentials to the new database makes every later Table,
            // Insert and query in the tests land there.
            IDB.ObtainConnectionString(user, password, "devices_tests", 1, server, false, false);

            // Table names end in the company id 1, the same "1" handed to every manager below;
            // this table has only int columns, so its text list is empty.
            Table("CONFIGURACION_FICHAJES1", "", "TiempoMaximo TiempoMinimo TiempoMinimoIncidencia BorrarFichajes LimitesHorarios RedondearIncidencia ContarIncidenciasValoradas");
            // TiempoMinimo is 60; the first test expects a punch 30 seconds after another to be
            // reported as AlreadyInDB, which rests on this row.
            Insert("CONFIGURACION_FICHAJES1", "TiempoMaximo,TiempoMinimo,TiempoMinimoIncidencia,BorrarFichajes", "0,60,2,1");
            Table("EMPLEADOS1", "Codigo Tarjeta Nombre Apellidos IdCentro IdUbicacion IdCalendario Alias Password Privilegios");
            // Both employees have centre 01, location 02 and calendar 01, values that reappear in
            // the stored punch rows.
            Insert("EMPLEADOS1", "Codigo,Tarjeta,Nombre,Apellidos,IdCentro,IdUbicacion,IdCalendario", "00001,0000000111,Ana,Garcia,01,02,01");
            Insert("EMPLEADOS1", "Codigo,Tarjeta,Nombre,Apellidos,IdCentro,IdUbicacion,IdCalendario", "00002,0000000222,Luis,Perez,01,02,01");
            Table("INCIDENCIAS1", "Codigo Descripcion", "Tipo PermiteFichaje");
            // Incident 0000 allows punching; the first test expects it to be stored in place of an
            // incident that does not.
            Insert("INCIDENCIAS1", "Codigo,Descripcion,Tipo,PermiteFichaje", "0000,Normal,0,1");
            Table("TERMINALES1", "Codigo Descripcion Puerto IP", "Tipo Ethernet Modelo TipoAutentificacion Workcode");
            // Terminal 01 is the terminal id the stored punches, the COP rows and the USB access
            // rows expect.
            Insert("TERMINALES1", "Codigo,Descripcion,Puerto,IP,Tipo,Ethernet", "01,Entrada,4370,127.0.0.1,1,1");
            Table("PERFILES_FORZAR_ACCESO1", "IdPerfil IdTipoDia Desde Hasta", "Publico");
            // Every column the readers select exists, so a value a test leaves out reads back as
            // '' or 0.
            Table("FICHAJES1", "IdEmpleado Fecha Hora TarjetaEmpleado UbicacionEmpleado CentroEmpleado IdIncidencia IdTerminal HoraRedondeada FechaRedondeada FechaOriginal HoraOriginal FechaValor", "Manual Emparejado Cerrado Estado");
            Table("FICHAJES_ACCESO1", "IdEmpleado Fecha Hora Tarjeta IdUbicacion IdCentro IdIncidencia IdTerminal", "Denegado");
            Table("CALENDARIO1", "IdCalendario Fecha Asociado IdHorario", "Tipo Publico");
            Table("CALENDARIO_PERFIL1", "Codigo Domingo Lunes Martes Miercoles Jueves Viernes Sabado");
            // Sunday and Saturday get day type 2 and the weekdays type 1; the calendar test falls
            // back to these for days without a calendar row.
            Insert("CALENDARIO_PERFIL1", "Codigo,Domingo,Lunes,Martes,Miercoles,Jueves,Viernes,Sabado", "01,2,1,1,1,1,1,2");
            Table("TIPO_DIA1", "Codigo", "Laborable");
            // Only day type 1 is working (Laborable 1); types 2 and 3 are not.
            Insert("TIPO_DIA1", "Codigo,Laborable", "1,1");
            Insert("TIPO_DIA1", "Codigo,Laborable", "2,0");
            Insert("TIPO_DIA1", "Codigo,Laborable", "3,0");
            Table("EMPLEADOS_ACCESO1", "IdEmpleado IdTerminal IdFranja1 IdFranja2 IdFranja3 IdGrupo", "TipoAcceso TieneAcceso");
            Table("EMPLEADOS_HUELLAS1", "IdEmpleado Cadena", "Dedo Algoritmo");
        }

        /// <summary>
        /// Saves punches through CheckManagement and checks which table each lands in, how near
        /// duplicates, unknown employees and non-punching incidents are handled, and that each row
        /// copies the employee's card, location and centre.
        /// </summary>
        [Fact]
        public void SaveCheck_StoresPunchesOnceInsideTheMinimumTimeAndKeepsTheDemoLimit()
        {
            // An overnight forced-access profile (22:00 to 06:00) on working days (day type 1).
            Insert("PERFILES_FORZAR_ACCESO1", "IdPerfil,IdTipoDia,Desde,Hasta,Publico", "00001,1,220000,060000,0");
            // Medico allows punching (PermiteFichaje 1); Baja does not (0).
            Insert("INCIDENCIAS1", "Codigo,Descripcion,Tipo,PermiteFichaje", "0010,Medico,0,1");
            Insert("INCIDENCIAS1", "Codigo,Descripcion,Tipo,PermiteFichaje", "0044,Baja,0,0");
            CheckManagement manager = new CheckManagement("1");
            // StartManager must succeed before SaveCheck is used; on failure the assertion shows
            // IDB's last error.
            Assert.True(manager.StartManager(Software.ZkTimePro, "1"), IDB.Err.Description);

            Assert.Equal(SaveResult.Saved, manager.SaveCheck("00001", "20240314", "080000", "0", "1", false, 0));
            // 080030 is 30 seconds after 080000, inside the configured minimum of 60, so no second
            // row is written.
            Assert.Equal(SaveResult.AlreadyInDB, manager.SaveCheck("00001", "20240314", "080030", "0", "1", false, 0));
            Assert.Equal(SaveResult.Saved, manager.SaveCheck("00001", "20240314", "173000", "0", "1", false, 0));
            // Code 00009 is not in EMPLEADOS1.
            Assert.Equal(SaveResult.EmployeeNotExists, manager.SaveCheck("00009", "20240314", "090000", "0", "1", false, 0));
            // Friday 15 is day type 1 through profile 01, and 05:00 lies inside the 22:00 to 06:00
            // forced-access window, so this punch is expected in FICHAJES_ACCESO1, not FICHAJES1.
            Assert.Equal(SaveResult.Saved, manager.SaveCheck("00001", "20240315", "050000", "0", "1", false, 0));
            // An incident that does not allow punching is stored as 0000; an allowed one as given.
            Assert.Equal(SaveResult.Saved, manager.SaveCheck("00002", "20240314", "100000", "10", "1", false, 0));
            Assert.Equal(SaveResult.Saved, manager.SaveCheck("00002", "20240314", "120000", "44", "1", false, 0));

            // Incident 10 comes back as 0010 and terminal 1 as 01, both zero-padded; rows are
            // sorted by Hora, so the two punches of 00002 sit between 08:00 and 17:30.
            Assert.Equal(new[] { "00001|20240314|080000|0000000111|02|01|0000|01|0", "00002|20240314|100000|0000000222|02|01|0010|01|0",
                "00002|20240314|120000|0000000222|02|01|0000|01|0", "00001|20240314|173000|0000000111|02|01|0000|01|0" },
                Rows("SELECT IdEmpleado, Fecha, Hora, TarjetaEmpleado, UbicacionEmpleado, CentroEmpleado, IdIncidencia, IdTerminal, Manual FROM FICHAJES1 ORDER BY Hora"));
            // Only the overnight punch reaches the access table, with Denegado 0.
            Assert.Equal(new[] { "00001|20240315|050000|0" }, Rows("SELECT IdEmpleado, Fecha, Hora, Denegado FROM FICHAJES_ACCESO1"));

            // Past 500 rows the demo refuses every new punch.
            Assert.True(IDB.NonQuery("INSERT INTO FICHAJES1 (IdEmpleado, Fecha, Hora) SELECT 'X', '20000101', LPAD(seq, 6, '0') FROM seq_1_to_499"), IDB.Err.Description);
            Assert.Equal(SaveResult.DBError, manager.SaveCheck("00002", "20240314", "090000", "0", "1", false, 0));
            Assert.StartsWith("La base de datos está limitada", IDB.Err.Description);
            // The count stays at 4 + 499 = 503, so the refused punch wrote nothing.
            Assert.Equal(503, IDB.Scalar("SELECT COUNT(*) FROM FICHAJES1"));
        }

        /// <summary>
        /// Reads the same two punches from an old fixed-width COP file and a new tab-separated one,
        /// then checks that each reader rejects the other layout with its own message.
        /// </summary>
        [Fact]
        public void CopFileReader_LoadsOldAndNewLayoutsAndRefusesTheWrongOne()
        {
            string oldFile = Path.Combine(Folder(), "old.cop"), newFile = Path.Combine(Folder(), "new.cop");
            // Old layout: a header such as 140320240800 (ddMMyyyyHHmm), then punch lines holding
            // code, date, time, terminal and incident at fixed widths; the empty and short lines
            // are expected to add nothing.
            File.WriteAllLines(oldFile, new[] { "140320240800", "0000120240314080000010000", "", "00001202403", "140320241200", "0000220240314173000010000" });
            // New layout: a version line, the same header, then tab-separated fields; the last
            // line's 2, 1 and 0 are expected to come back as 00002, 01 and 0000.
            File.WriteAllLines(newFile, new[] { "<PSD Copy File v.2.0>", "140320240800", "00001\t20240314\t080000\t01\t0000", "", "00001\t2024", "2\t20240314\t173000\t1\t0" });

            foreach (string file in new[] { oldFile, newFile })
            {
                // CreateReader is given the file path and is expected to read either layout, so
                // the loop checks both files with the same assertions.
                CopFileReader reader = CopFileReader.CreateReader(file, "1", Software.ZkTimePro);
                Assert.True(reader.StartManager());
                Assert.True(reader.LoadCopFile(file), IDB.Err.Description);
                // Names are looked up in EMPLEADOS1 by code, dates are formatted dd/MM/yyyy and
                // times HH:mm:ss.
                Assert.Equal(new[] { "00001 Ana Garcia 14/03/2024 08:00:00 01 0000", "00002 Luis Perez 14/03/2024 17:30:00 01 0000" },
                    reader.GetAll().Select(c => string.Join(" ", c.Code, c.Name, c.Date, c.Time, c.TerminalId, c.Incident.Code)));
                // The header 140320240800 is shown as 14/03/2024 08:00.
                Assert.Equal("14/03/2024 08:00", reader.Headers[0]);
                // A punch belongs to the header above it: the old file has a second header.
                Assert.Equal(file == oldFile ? 1 : 2, reader.GetRange(1).Count);
                reader.Dispose();
            }

            // Disposing a reader that never ran StartManager is expected not to throw.
            CopFileReader.CreateReader("1", Software.ZkTimePro, CopReader.OldReader).Dispose(); // never started
            // An old-layout reader fed the new file fails and leaves the invalid-file message in
            // IDB.Err.
            Assert.False(CopFileReader.CreateReader("1", Software.ZkTimePro, CopReader.OldReader).LoadCopFile(newFile));
            Assert.Equal("El archivo seleccionado no es un archivo de importación de fichajes válido.", IDB.Err.Description);
            // A new-layout reader fed the old file fails with a different, format-mismatch
            // message.
            Assert.False(CopFileReader.CreateReader("1", Software.ZkTimePro, CopReader.NewReader).LoadCopFile(oldFile));
            Assert.StartsWith("El formato del fichero seleccionado no corresponde", IDB.Err.Description);
        }

        /// <summary>
        /// Checks the order in which a day type is chosen: the employee's own calendar row, then
        /// the public calendar, then the weekday profile.
        /// </summary>
        [Fact]
        public void CalendarManager_ReadsTheEmployeeThenThePublicCalendarThenTheProfile()
        {
            // IdCalendario 00001 is the employee's own code with Publico 0; the rows below belong
            // to calendar 01, which both employees use, with Publico 1.
            Insert("CALENDARIO1", "IdCalendario,Fecha,Tipo,Publico,Asociado", "00001,20240311,2,0,3");
            Insert("CALENDARIO1", "IdCalendario,Fecha,Tipo,Publico,Asociado", "01,20240311,2,1,2");
            Insert("CALENDARIO1", "IdCalendario,Fecha,Tipo,Publico,Asociado", "01,20240312,2,1,2");
            // Tipo 0 makes Asociado an incident code with workday H1, while the Tipo 2 rows above
            // carry a day type in Asociado.
            Insert("CALENDARIO1", "IdCalendario,Fecha,Tipo,Publico,Asociado,IdHorario", "01,20240314,0,1,0005,H1");
            CalendarManager calendar = new CalendarManager("1");

            // Monday 11: the employee's own day; Tuesday 12: the public one; Wednesday 13 and
            // Sunday 17: the profile's weekday.
            Assert.Equal(new[] { 3, 2, 1, 2 }, new[] { 11, 12, 13, 17 }.Select(d => calendar.GetDayType("00001", new DateTime(2024, 3, d))));
            // Employee 00002 has no row of its own on the 11th, so the public day type 2 applies.
            Assert.Equal(2, calendar.GetDayType("00002", new DateTime(2024, 3, 11)));
            // Employee 00001's own type 3 on the 11th is non-working in TIPO_DIA1.
            Assert.False(calendar.IsWorkingDay("00001", "01", new DateTime(2024, 3, 11)));
            // Wednesday 13 falls back to profile 01, type 1, a working day.
            Assert.True(calendar.IsWorkingDay("00001", "01", new DateTime(2024, 3, 13)));

            CalendarDays day = new CalendarDays();
            // The same day object is passed by ref to all three calls.
            Assert.True(calendar.GetFullDateType("20240314", "00001", "01", ref day));
            Assert.Equal("Incident 0005 H1", day.AssignedType + " " + day.Assigned + " " + day.WorkdayId);
            Assert.True(calendar.GetFullDateType("20240311", "00001", "01", ref day));
            Assert.Equal("DayType 3", day.AssignedType + " " + day.Assigned);
            Assert.True(calendar.GetFullDateType("20240316", "00001", "01", ref day));
            // Saturday 16 has no calendar row, so profile 01's Sabado value 2 is used, and
            // WorkdayId comes back empty although the call for the 14th set it to H1.
            Assert.Equal("DayType 2 ", day.AssignedType + " " + day.Assigned + " " + day.WorkdayId);
        }

        /// <summary>
        /// Updates one stored punch and deletes another through SingleCheck, after checking how
        /// MatchedCheck places its two checks.
        /// </summary>
        [Fact]
        public void SingleCheck_UpdatesAndDeletesItsPunchAndMatchedCheckPairsEntryAndExit()
        {
            Insert("FICHAJES1", "IdEmpleado,Fecha,Hora,FechaOriginal,HoraOriginal,IdIncidencia,IdTerminal,Estado", "00001,20240314,080000,20240314,080000,0000,01,0");
            Insert("FICHAJES1", "IdEmpleado,Fecha,Hora,FechaOriginal,HoraOriginal,IdIncidencia,IdTerminal,Estado", "00001,20240314,170000,20240314,170000,0000,01,2");
            // Arguments follow the stored row: employee, yyyyMMdd date, HHmmss time, state,
            // incident and terminal.
            SingleCheck entry = new SingleCheck("00001", "20240314", "080000", InOutState.Entry, "0000", "01");
            SingleCheck exit = new SingleCheck("00001", "20240314", "170000", InOutState.Exit, "0000", "01");
            MatchedCheck pair = new MatchedCheck { Entry = entry, Exit = exit };
            // The pair reports the employee code of its checks.
            Assert.Equal("00001", pair.EmployeeId);
            // A check whose state is Exit lands in Exit even when assigned to Entry.
            Assert.Same(exit, new MatchedCheck { Entry = exit }.Exit);

            entry.Time = new TimeSpan(8, 5, 0);
            entry.IncidentId = "0001";
            entry.Processed = true;
            entry.State = InOutState.Unknown;
            // The row is still found after Time changed: Hora becomes 080500 while HoraOriginal
            // keeps 080000, Processed is stored as Cerrado 1 and Unknown as Estado 3.
            Assert.True(entry.UpdateCheck("1"), IDB.Err.Description);
            // The 17:00 row is removed, leaving one row in FICHAJES1.
            Assert.True(exit.DeleteCheck("1"), IDB.Err.Description);

            Assert.Equal(new[] { "20240314|080500|0001|1|3|080000" }, Rows("SELECT Fecha, Hora, IdIncidencia, Cerrado, Estado, HoraOriginal FROM FICHAJES1"));
        }

        /// <summary>
        /// Writes a user.dat and a template.dat as a device would, imports them, and checks the
        /// employee, access and fingerprint rows created.
        /// </summary>
        [Fact]
        public void ImportColouredScreen_ReadsUsersAccessAndTemplatesTheDeviceWrote()
        {
            string folder = Folder();
            using (BinaryWriter users = new BinaryWriter(File.Create(Path.Combine(folder, "user.dat"))))
            {
                // Ana: pin 1, privilege 14, password 1234, card 12345, group 0, time zones 1, 2,
                // 3, 0 and code text 7.
                User(users, 1, 14, "1234", "Ana Garcia", 12345, 0, new ushort[] { 1, 2, 3, 0 }, "7");
                User(users, 2, 0, "", "Luis", 0, 3, new ushort[4], "12");
            }
            // 40 bytes valued 1 to 40, encoded for comparison by the same ZKFPEngX control as the
            // expected value.
            byte[] template = Enumerable.Range(1, 40).Select(b => (byte)b).ToArray();
            using (BinaryWriter templates = new BinaryWriter(File.Create(Path.Combine(folder, "template.dat"))))
            {
                // Each template record is the length, user pin 1, finger 6, one more byte set to
                // 1, then the template zero-padded to 602 bytes, 608 bytes in all.
                templates.Write((ushort)template.Length); templates.Write((ushort)1); templates.Write((byte)6); templates.Write((byte)1);
                templates.Write(template); templates.Write(new byte[602 - template.Length]);
            }

            ImportColouredScreenEmployeesUSBBase import = new ImportColouredScreenEmployeesUSBBase("1");
            // GetEmployees runs before GetTemplates, and the template for pin 1 is stored under
            // that user's code 000000007.
            Assert.True(import.GetEmployees(Path.Combine(folder, "user.dat"), "01"), IDB.Err.Description);
            Assert.True(import.GetTemplates(folder), IDB.Err.Description);

            // Codes come back zero-padded to nine digits and cards to ten, an empty card stays
            // empty, the name fills both Nombre and Alias, and privilege 14 reads as 3; the LIKE
            // filter leaves out the two seeded employees.
            Assert.Equal(new[] { "000000007|0000012345|Ana Garcia|Ana Garcia|1234|3", "000000012||Luis|Luis||0" },
                Rows("SELECT Codigo, Tarjeta, Nombre, Alias, Password, Privilegios FROM EMPLEADOS1 WHERE Codigo LIKE '0000000%' ORDER BY Codigo"));
            // Sorted by employee, so Ana's row with time zones and group 0 comes before Luis's
            // with group 3.
            Assert.Equal(new[] { "01|1|1|02|03|00|0", "01|0|1|00|00|00|3" },
                Rows("SELECT IdTerminal, TipoAcceso, TieneAcceso, IdFranja1, IdFranja2, IdFranja3, IdGrupo FROM EMPLEADOS_ACCESO1 ORDER BY IdEmpleado"));
            // The expected text is the encoding of the 40 bytes written, stored with finger 6 and
            // Algoritmo 9.
            Assert.Equal(new[] { "000000007|6|" + Encode(template) + "|9" }, Rows("SELECT IdEmpleado, Dedo, Cadena, Algoritmo FROM EMPLEADOS_HUELLAS1"));
        }

        /// <summary>
        /// Exports two employees with fingerprints to a folder, then imports those files and checks
        /// every value survives the round trip.
        /// </summary>
        [Fact]
        public void ExportColoured_WritesFilesTheImportReadsBack()
        {
            string folder = Folder();
            // Three templates of different lengths, so a mix-up between them shows in the
            // comparison.
            string[] templates = { Encode(new byte[] { 9, 8, 7, 6 }), Encode(new byte[] { 1, 1, 2, 3, 5, 8 }), Encode(new byte[] { 4 }) };
            // Card 4000000000 is above int's maximum but fits the four-byte unsigned card field of
            // a user.dat record.
            EmployeeUSBInfo ana = new EmployeeUSBInfo { Code = "00007", Card = "4000000000", Name = "Ana Garcia", Privileges = 3, Password = "1234" };
            ana.Fingerprints.Add(new EmployeeFingerprint(6, templates[0], 10));
            ana.Fingerprints.Add(new EmployeeFingerprint(7, templates[1], 10));
            EmployeeUSBInfo luis = new EmployeeUSBInfo { Code = "00012", Card = "", Name = "Luis", Privileges = 0, Password = "" };
            luis.Fingerprints.Add(new EmployeeFingerprint(0, templates[2], 10));

            // A second run into the same folder replaces the first one's files.
            for (int run = 0; run < 2; run++)
                Assert.True(new DeviceExport("1").ExportEmployees(folder, "01", ExportationType.UserInfoAndFingerprintTemplates, new List<EmployeeUSBInfo> { ana, luis }));
            // Two users at 72 bytes each give 144, so the second run replaced the first run's file
            // instead of adding to it.
            Assert.Equal(144, new FileInfo(Path.Combine(folder, "user.dat")).Length);
            Assert.True(File.Exists(Path.Combine(folder, "template.fp10")));
            // Exporting to a folder that does not exist returns false.
            Assert.False(new DeviceExport("1").ExportEmployees(Path.Combine(folder, "missing"), "01", ExportationType.UserInfoAndFingerprintTemplates, new List<EmployeeUSBInfo> { ana }));

            ImportColouredScreenEmployeesUSBBase import = new ImportColouredScreenEmployeesUSBBase("1");
            Assert.True(import.GetEmployees(Path.Combine(folder, "user.dat"), "01"), IDB.Err.Description);
            Assert.True(import.GetTemplates(folder), IDB.Err.Description);
            Assert.Equal(new[] { "000000007|4000000000|Ana Garcia|1234|3", "000000012||Luis||0" },
                Rows("SELECT Codigo, Tarjeta, Nombre, Password, Privilegios FROM EMPLEADOS1 WHERE Codigo LIKE '0000000%' ORDER BY Codigo"));
            // Both users come back with group 1, the value DeviceExport sets.
            Assert.Equal(new[] { "0|1", "0|1" }, Rows("SELECT TipoAcceso, IdGrupo FROM EMPLEADOS_ACCESO1"));
            // Finger numbers, encoded templates and algorithm 10 all come back as exported.
            Assert.Equal(new[] { "000000007|6|" + templates[0] + "|10", "000000007|7|" + templates[1] + "|10", "000000012|0|" + templates[2] + "|10" },
                Rows("SELECT IdEmpleado, Dedo, Cadena, Algoritmo FROM EMPLEADOS_HUELLAS1 ORDER BY IdEmpleado, Dedo"));
        }

        /// <summary>The export as the device launcher writes it: every user goes to access group 1.</summary>
        class DeviceExport : ExportColouredEmployeesUSBBase
        {
            /// <summary>
            /// The company id goes straight to the base export.
            /// </summary>
            public DeviceExport(string companyId) : base(companyId) { }

            /// <summary>
            /// Sets the user's group to 1 and reports success; the round-trip test reads this back
            /// as IdGrupo 1 for both users.
            /// </summary>
            protected override bool GetAccessSettingsFromDevice(SSR_TUser newUser, string deviceId)
            {
                newUser.Group = 1;
                return true;
            }
        }

        /// <summary>
        /// Shows the MDI form on screen, captures its client area and counts pixels to find the
        /// background image, the title colour and the DEMO mark.
        /// </summary>
        [Fact]
        public void ZBMdiParent_PaintsBackgroundTitleAndDemoMark()
        {
            // Fondo.jpg and Data.ini are written next to the assembly holding IniFiles, and the
            // test expects the form to read them there.
            string appPath = Path.GetDirectoryName(typeof(IniFiles).Assembly.Location);
            using (Bitmap background = new Bitmap(64, 64))
            {
                using (Graphics g = Graphics.FromImage(background))
                    g.Clear(Color.FromArgb(0, 0, 160));
                // A 64x64 image filled with blue 0, 0, 160, the colour the background check below
                // looks for.
                background.Save(Path.Combine(appPath, "Fondo.jpg"), ImageFormat.Jpeg);
            }
            // The title colour is 255, 255, 0, the yellow the title check counts.
            File.WriteAllText(Path.Combine(appPath, "Data.ini"), "[Background]\nWeb=Prueba\nTitleColorR=255\nTitleColorG=255\nTitleColorB=0\n");

            using (ZBMdiParent parent = new ZBMdiParent { IsMdiContainer = true, Text = "ZBMdiParent", StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 0, 700, 400) })
            {
                MdiClient client = parent.Controls.OfType<MdiClient>().Single();
                parent.Show();
                // About one second of message pumping lets the form and MDI client finish painting
                // before the screen is copied.
                for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
                // Only the MDI client's area is captured, converted to screen coordinates for
                // CopyFromScreen.
                Rectangle area = client.RectangleToScreen(client.ClientRectangle);
                using (Bitmap shot = new Bitmap(area.Width, area.Height))
                {
                    using (Graphics g = Graphics.FromImage(shot))
                        g.CopyFromScreen(area.Location, Point.Empty, area.Size);
                    // Each pixel index p is visited once, at x = p % width and y = p / width.
                    Func<Func<Color, bool>, int> count = match => Enumerable.Range(0, shot.Width * shot.Height).Count(p => match(shot.GetPixel(p % shot.Width, p / shot.Width)));
                    // The tolerances allow for JPEG error; more than half the area must be near
                    // the blue background.
                    Assert.True(count(c => c.B > 130 && c.R < 40 && c.G < 40) > area.Width * area.Height / 2, "background");
                    Assert.True(count(c => c.R > 220 && c.G > 220 && c.B < 60) > 500, "title");
                    // DEMO: red at alpha 100 over the background (100, 0, 97) and over the title (255, 155, 0).
                    Assert.True(count(c => (Math.Abs(c.R - 100) < 30 && c.G < 30 && Math.Abs(c.B - 97) < 30) || (c.R > 220 && Math.Abs(c.G - 155) < 30 && c.B < 40)) > 200, "DEMO");
                }
            }
        }

        #region Helpers

        static string Env(string name, string fallback)
        {
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }

        static void Sql(string sql)
        {
            // Any failed statement fails the test with IDB's error text.
            Assert.True(IDB.NonQuery(sql), IDB.Err.Description);
        }

        /// <summary>A table of text columns and then int columns, all with empty/zero defaults.</summary>
        static void Table(string name, string texts, string ints = "")
        {
            // Table("TIPO_DIA1", "Codigo", "Laborable") gives CREATE TABLE TIPO_DIA1 (Codigo
            // VARCHAR(1000) NOT NULL DEFAULT '', Laborable INT NOT NULL DEFAULT 0).
            IEnumerable<string> columns = texts.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c + " VARCHAR(1000) NOT NULL DEFAULT ''")
                .Concat(ints.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c + " INT NOT NULL DEFAULT 0"));
            Sql("CREATE TABLE " + name + " (" + string.Join(", ", columns) + ")");
        }

        static void Insert(string table, string columns, string values)
        {
            // Columns and values are split on commas and paired by position, so no value can
            // contain a comma.
            Assert.True(IDB.Save(table, columns.Split(','), values.Split(',')), IDB.Err.Description);
        }

        /// <summary>Each row read back as its values joined by '|'.</summary>
        static List<string> Rows(string sql)
        {
            // The query runs on the connection set up in the constructor.
            IDB query = IDB.Create(sql);
            Assert.False(query.HasErrors, IDB.Err.Description);
            List<string> rows = new List<string>();
            while (query.Read())
                rows.Add(string.Join("|", Enumerable.Range(0, query.FieldCount).Select(i => query.GetString(query.GetFieldName(i)))));
            query.CloseReader();
            return rows;
        }

        static string Folder()
        {
            // A new GUID in N form, 32 hex digits, gives each call its own folder.
            string folder = Path.Combine(Path.GetTempPath(), "devices-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        static string Encode(byte[] template)
        {
            string text = null;
            // EncodeTemplate returns the text through its ref argument, which starts null.
            new ZKFPEngXClass().EncodeTemplate(template, ref text);
            return text;
        }

        /// <summary>One 72-byte user record of user.dat, field by field.</summary>
        static void User(BinaryWriter file, ushort pin, byte privilege, string password, string name, uint card, byte group, ushort[] timeZones, string pin2)
        {
            // Fields go in record order: pin 2 bytes, privilege 1, password 8, name 24.
            file.Write(pin); file.Write(privilege); file.Write(Bytes(password, 8)); file.Write(Bytes(name, 24));
            // Card takes 4 bytes as a uint and group 1 byte.
            file.Write(card); file.Write(group);
            // Four ushort time zones take 8 bytes, so with the 24-byte code text a record totals
            // 2+1+8+24+4+1+8+24 = 72; any other array length breaks that size.
            foreach (ushort zone in timeZones) file.Write(zone);
            file.Write(Bytes(pin2, 24));
        }

        static byte[] Bytes(string text, int length)
        {
            byte[] bytes = new byte[length];
            // Shorter text is left padded with zero bytes; text longer than length makes CopyTo
            // throw.
            Encoding.ASCII.GetBytes(text).CopyTo(bytes, 0);
            return bytes;
        }

        #endregion
    }
}
