/*
 * Exercises the Utils helpers end to end: week and Easter arithmetic with Spanish names, a report
 * DataSet flushed to XML, user settings saved to disk, and a punch copy file. Several tests write
 * fixed file names beside the assembly or change a process-wide environment variable, so test
 * parallelization is turned off. Each test deletes or redirects its target first, so it reads back
 * only what it wrote.
 */
using System;
using System.Data;
using System.IO;
using Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Utility.Tests
{
    public class UtilityTests
    {
        // Files the code writes "beside the program" (IniFiles.AppPath, the folder of BD.dll).
        static string Beside(string name)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(IniFiles).Assembly.Location), name);
        }

        [Fact]
        public void CalendarFunctions_WeeksNamesValidationAndEaster()
        {
            // Thursday 14 March 2024 falls in a Monday-to-Sunday week, 11 to 17 March.
            DateTime thursday = new DateTime(2024, 3, 14);
            Assert.Equal(new DateTime(2024, 3, 11), CalendarFunctions.GetWeekStart(thursday));
            Assert.Equal(new DateTime(2024, 3, 17), CalendarFunctions.GetWeekEnding(thursday));
            // 1 January 2024 is a Monday, so week 11 runs from 11 to 17 March.
            Assert.Equal(new DateTime(2024, 3, 11), CalendarFunctions.GetWeekStart(11, 2024));
            Assert.Equal("(Semana) 11: 11/03/2024 - 17/03/2024", CalendarFunctions.SetWeekLimitsShort(11, 2024));
            Assert.Equal("Semana 11: 11 de Marzo - 17 de Marzo", CalendarFunctions.SetWeekLimits(11, 2024));
            Assert.Equal("Lunes", CalendarFunctions.GetDayName(thursday.AddDays(-3)));
            Assert.Equal("Do", CalendarFunctions.GetShortDayName(DayOfWeek.Sunday));
            Assert.Equal("Diciembre", CalendarFunctions.GetMonthName(12));

            // 2024 is a leap year, so 29 February passes, while in 2023 it fails.
            Assert.True(CalendarFunctions.IsValidDate("20240229"));
            Assert.False(CalendarFunctions.IsValidDate("20230229"));
            // Times are accepted with four or six digits, but hour 24 and a three-digit string are
            // rejected.
            Assert.True(CalendarFunctions.IsValidTime("2359"));
            Assert.True(CalendarFunctions.IsValidTime("235959"));
            Assert.False(CalendarFunctions.IsValidTime("2400"));
            Assert.False(CalendarFunctions.IsValidDate("2024") || CalendarFunctions.IsValidDate("20240100") || CalendarFunctions.IsValidTime("123"));

            // Easter Sunday fell on 31 March in 2024 and on 20 April in 2025.
            Assert.Equal(new DateTime(2024, 3, 31), CalendarFunctions.EasterSundayOf(2024));
            Assert.Equal(new DateTime(2025, 4, 20), CalendarFunctions.EasterSundayOf(2025));
        }

        [Fact]
        public void ReportDataSet_FlushWritesListadoWithTheRows()
        {
            File.Delete(Beside("Listado.xml"));
            ReportDataSet report = new ReportDataSet();
            report.Start();
            // The first row has four columns and the second only two, yet both become rows of the
            // same LISTADOS table.
            report.Write(new[] { "Clave", "Id", "Codigo", "0" }, new[] { "A", "1", "00001", "Ana" });
            report.Write(new System.Collections.Generic.List<string> { "Id", "Codigo" }, new System.Collections.Generic.List<string> { "2", "00002" });
            Assert.True(report.HasRows);
            report.Flush();
            report.Close();

            DataSet read = new DataSet();
            read.ReadXml(Beside("Listado.xml"));
            DataTable rows = read.Tables["LISTADOS"];
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal("Ana", rows.Rows[0]["0"]);
            Assert.Equal("00002", rows.Rows[1]["Codigo"]);
        }

        [Fact]
        public void UserSettings_AreSavedAndReadBack()
        {
            // The settings test stops here unless libkernel32.so sits beside the assembly.
            Assert.True(File.Exists(Beside("libkernel32.so")));
            // Mono's ApplicationData: a folder that does not exist yet, as on a first run.
            string config = Path.Combine(Path.GetTempPath(), "utility-tests-" + Guid.NewGuid().ToString("N"));
            // Pointing XDG_CONFIG_HOME at an unused temp folder keeps the real settings untouched,
            // and the change lasts for the whole process.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            UserSettings.UserSettings.LastCompany = "07";
            UserSettings.UserSettings.LastUser = "admin";
            UserSettings.UserSettings.Language = "es";

            Assert.Equal("07", UserSettings.UserSettings.LastCompany);
            Assert.Equal("admin", UserSettings.UserSettings.LastUser);
            Assert.Equal("es", UserSettings.UserSettings.Language);
            // The settings file exists even though its folder was missing when the test began.
            Assert.True(File.Exists(UserSettings.UserSettings.UserSettingsFile));
            Directory.Delete(config, true);
        }

        [Fact]
        public void CopFileWriter_WritesHeaderAndPunchesToTheMonthFile()
        {
            // The file is named for the current year and month, such as 202403.cop in March 2024,
            // whatever date the punches carry.
            string file = Beside(DateTime.Now.ToString("yyyyMM") + ".cop");
            File.Delete(file);
            CopFileWriter writer = new CopFileWriter();
            Assert.True(writer.WriteLine("01", "00001", "20240314", "080500", "0000"));
            Assert.True(writer.WriteLine("02", "00002", "20240314", "173000", "0003", 1));
            writer.Dispose();

            string[] lines = File.ReadAllLines(file);
            // Two header lines come first, the marker text and a twelve-digit line, then one line
            // per punch.
            Assert.Equal(4, lines.Length);
            Assert.Equal("<PSD Copy File v.2.0>", lines[0]);
            Assert.Matches("^[0-9]{12}$", lines[1]);
            // Each punch line holds the second, third and fourth arguments, then the first and the
            // fifth, all tab-separated. The extra 1 in the second call leaves this format
            // unchanged.
            Assert.Equal("00001\t20240314\t080500\t01\t0000", lines[2]);
            Assert.Equal("00002\t20240314\t173000\t02\t0003", lines[3]);
        }
    }
}
