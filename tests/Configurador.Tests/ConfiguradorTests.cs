/*
 * Tests the connection settings form end to end against the shared static ConnectionSettings and
 * IDB state, which is why parallel runs are disabled. Private controls are reached by reflection,
 * the combo box index picks the server type, and Click reads the message box a button raises. The
 * database cases need a MySQL-compatible server from the BACKEND_MYSQL_* variables and check the
 * messages shown, the created database or Access file, and the saved settings file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using BD;
using Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Configurador.Tests
{
    // Drives the real form: its private controls are read by name, and the MessageBox a button
    // ends in (Mono's MessageBoxForm) is read and closed by a timer that ticks in its modal loop.
    public class ConfiguradorTests
    {
        /// <summary>
        /// Falls back to a local server with fixed test credentials when a variable is unset.
        /// </summary>
        static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
        static readonly string User = Env("BACKEND_MYSQL_USER", "backend"), Password = Env("BACKEND_MYSQL_PASSWORD", "backend");
        static readonly string Address = Env("BACKEND_MYSQL_HOST", "127.0.0.1") + "," + Env("BACKEND_MYSQL_PORT", "3306");

        /// <summary>
        /// Reads a private instance field by name; if the field is renamed, GetField returns null
        /// and this throws.
        /// </summary>
        static T Get<T>(Form f, string name) => (T)f.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
        static string Text(Form f, string name) => Get<Control>(f, name).Text;
        static void Set(Form f, string name, string text) => Get<Control>(f, name).Text = text;
        /// <summary>
        /// Resource classes are found under the Configurador namespace in the form's assembly and
        /// read through their non-public static properties, so expected texts follow the current
        /// resource culture.
        /// </summary>
        static object Resource(string type, string name) => typeof(frmConfigurador).Assembly.GetType("Configurador." + type)
            .GetProperty(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        static string Message(string name) => (string)Resource("Idioma.Messages", name);

        static frmConfigurador Open()
        {
            frmConfigurador f = new frmConfigurador();
            f.Show();
            // Handles the messages queued by showing the form before any control is read.
            Application.DoEvents();
            return f;
        }

        static bool On(Form f, string name) => Get<Control>(f, name).Enabled;
        /// <summary>
        /// As the tests use it: 1 goes with the MySQL fields and 3 is Access; 0 and 2 offer trusted
        /// connection and TNS as their second login entry.
        /// </summary>
        static void Server(Form f, int index) => Get<ZBCommonControls.ComboBox>(f, "cmbTipoServidor").SelectedIndex = index;

        // Clicks the button and returns the text of the MessageBox it shows.
        static string Click(Form f, string button)
        {
            string shown = null;
            // PerformClick blocks while the box runs its modal loop, so the box can be read only
            // from a timer ticking inside that loop, polling every 50 ms.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms)
                    if (open.GetType().Name == "MessageBoxForm")
                    {
                        shown = (string)open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open);
                        timer.Stop();
                        open.Close();
                        return;
                    }
            };
            timer.Start();
            // The timer is disposed even if the click throws; shown stays null when no box
            // appears.
            try { Get<ZBCommonControls.Button>(f, button).PerformClick(); }
            finally { timer.Dispose(); }
            return shown;
        }

        static void MySql(Form f, string password, string database)
        {
            Server(f, 1);
            Set(f, "txtDireccion", Address);
            Set(f, "txtUsuario", User);
            Set(f, "txtPassword", password);
            Set(f, "txtDatabase", database);
        }

        [Fact]
        public void OpenShowsTheSavedSettings()
        {
            // Static settings, read by every form that opens.
            ConnectionSettings.ServerType = ServerType.Oracle;
            ConnectionSettings.AuthentificationSystem = AuthentificationSystem.TNS;
            ConnectionSettings.ServerAddress = "ORCL";
            ConnectionSettings.DatabaseUser = "ana";
            // A blank saved name is shown as the default SecuTime.
            ConnectionSettings.DatabaseName = " ";
            using (frmConfigurador f = Open())
            {
                Assert.Equal("Oracle", Text(f, "cmbTipoServidor"));
                Assert.Equal(Message("TNS"), Text(f, "cmbAutentificacion"));
                Assert.Equal("ORCL", Text(f, "txtDireccion"));
                Assert.Equal("ana", Text(f, "txtUsuario"));
                Assert.Equal("SecuTime", Text(f, "txtDatabase"));
            }

            // A saved Access file keeps its own path once the form is activated.
            ConnectionSettings.ServerType = ServerType.Access;
            ConnectionSettings.ServerAddress = "/tmp/Empresa.mdb";
            using (frmConfigurador f = Open())
            {
                // Raised as Windows raises it when the form first gets the focus.
                typeof(Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { EventArgs.Empty });
                Assert.Equal("/tmp/Empresa.mdb", Text(f, "txtDireccion"));
            }
        }

        [Fact]
        public void LoginListAndFieldsFollowTheServerType()
        {
            ConnectionSettings.ServerType = ServerType.MySql;
            using (frmConfigurador f = Open())
            {
                var login = Get<ZBCommonControls.ComboBox>(f, "cmbAutentificacion");
                // Index 2 keeps user and password editable when its second login entry is chosen.
                Server(f, 2);
                login.SelectedIndex = 1;
                Assert.Equal(Message("TNS"), login.Text);
                Assert.True(On(f, "txtUsuario") && On(f, "txtPassword"));

                Server(f, 0);
                // A user is typed first to show that the trusted login clears the field as well as
                // disabling it.
                Set(f, "txtUsuario", "sa");
                login.SelectedIndex = 1;
                Assert.Equal(Message("TrustedConnection"), login.Text);
                Assert.False(On(f, "txtUsuario") || On(f, "txtPassword"));
                Assert.Equal("", Text(f, "txtUsuario"));

                Set(f, "txtDireccion", "");
                // The address is emptied first because switching to Access fills an empty one with
                // BD.mdb in the application folder.
                Server(f, 3);
                Assert.Equal(ServerType.Access, IDB.CurrentServer);
                Assert.Equal(Message("ServerPath"), Text(f, "lblDireccion"));
                Assert.True(Get<Control>(f, "cmdEscoger").Visible);
                Assert.False(login.Enabled || On(f, "txtUsuario"));
                Assert.Equal(IniFiles.AppPath + "BD.mdb", Text(f, "txtDireccion"));
            }
        }

        [Fact]
        public void TestOnMariaDbCreatesAMissingDatabaseAndReportsErrors()
        {
            using (frmConfigurador f = Open())
            {
                MySql(f, Password, "configuradortests_new");
                // Connects to the server's mysql database to drop the target first; the CREATE
                // TABLE after Test succeeds only if IDB then points at the newly created database.
                IDB.ObtainConnectionString(User, Password, "mysql", 0, Address, false, false);
                Assert.True(IDB.NonQuery("DROP DATABASE IF EXISTS configuradortests_new"));
                Assert.Equal(Message("ConnectionSuccess"), Click(f, "cmdTestear"));
                Assert.True(IDB.NonQuery("CREATE TABLE t (c INT)"), IDB.Err.Description);

                // A name CREATE DATABASE would not take is never sent.
                Set(f, "txtDatabase", "configuradortests new");
                // A name with a space yields an error starting with code 6.
                Assert.StartsWith("Error: 6\n", Click(f, "cmdTestear"));

                // Neither the database nor the server's own one can be reached.
                MySql(f, "wrong", "configuradortests_new");
                Assert.Equal("Error: 6\n" + Message("DatabaseNotExists"), Click(f, "cmdTestear"));
            }
        }

        [Fact]
        public void OtherServersReportTheirDriversErrorsAndAccessGetsTheBlankFile()
        {
            string mdb = Path.Combine(Path.GetTempPath(), "configuradortests.mdb");
            // Deleted first, so the final byte comparison proves the test run created the file
            // from the blank MDB resource.
            File.Delete(mdb);
            using (frmConfigurador f = Open())
            {
                foreach (int server in new[] { 0, 2, 3 })
                {
                    Server(f, server);
                    Set(f, "txtDireccion", server == 3 ? mdb : Address);
                    // Each type must fail with an error box while the form stays open and Test
                    // stays enabled.
                    Assert.StartsWith("Error: ", Click(f, "cmdTestear"));
                    Assert.True(f.Visible && On(f, "cmdTestear"));
                }
                Assert.Equal(Resource("Properties.Resources", "MDB"), File.ReadAllBytes(mdb));
            }
        }

        [Fact]
        public void AceptarSavesTheSettingsThatANewFormShows()
        {
            ConnectionSettings.ServerType = ServerType.SqlServer;
            using (frmConfigurador f = Open())
            {
                MySql(f, Password, "configuradortests_saved");
                Assert.Equal(Message("ConfigSaved"), Click(f, "cmdAceptar"));
                Assert.Equal(DialogResult.OK, f.DialogResult);
            }
            string ini = ConnectionSettings.ConnectionSettingsFilePath;
            Assert.Equal("MySQL", IniFiles.ReadKey(ini, "ConnectionInfo", "DatabaseEngine"));
            Assert.Equal(Address, IniFiles.ReadKey(ini, "ConnectionInfo", "ServerAddress"));
            // The saved settings file is left read-only.
            Assert.True(File.GetAttributes(ini).HasFlag(FileAttributes.ReadOnly));
            using (frmConfigurador f = Open())
            {
                Assert.Equal("MySQL", Text(f, "cmbTipoServidor"));
                Assert.Equal(User, Text(f, "txtUsuario"));
                Assert.Equal("configuradortests_saved", Text(f, "txtDatabase"));
            }
        }
    }
}
