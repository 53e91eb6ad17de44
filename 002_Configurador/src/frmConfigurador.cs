/*
 * Lets the user pick a server type (combo index 0 to 3: SQL Server, MySQL, Oracle, Access), an
 * authentication mode, address, credentials and database name, then test them and save them into
 * ConnectionSettings. Load fills the controls from the saved settings, and the server-type handler
 * pushes the choice into IDB.CurrentServer and rebuilds the authentication list. SetButtons and
 * SetChoose then adjust which fields are enabled and how the address field looks. Test and Accept
 * both run TestMDB and then TestConnection; Accept then prepares the settings file location,
 * writes every value and marks the file read-only and hidden.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZBCommonControls;
using System.IO;
using Utils;
using BD;
using Configurador.Idioma;

namespace Configurador
{
    public partial class frmConfigurador : Template
    {
        private string database;

        /// <summary>
        /// Activated fires each time the form regains focus, so this flag limits the initial
        /// enabling, layout and focus to the first activation, after Load has filled in the saved
        /// values.
        /// </summary>
        private bool first = true;
        public frmConfigurador()
        {
            InitializeComponent();
            // Server type is set before authentication because the server-type handler is what
            // fills the authentication list.
            cmbTipoServidor.SelectedIndex = 0;
            cmbAutentificacion.SelectedIndex = 0;

        }

        private void frmConfigurador_Activated(object sender, EventArgs e)
        {
            if (first)
            {
                SetButtons();
                SetChoose();
                txtDireccion.Focus();
                first = false;
            }
        }

        private void frmConfigurador_Load(object sender, EventArgs e)
        {
            // Replaces the designer items with ones keyed by numeric ServerType values, so the
            // saved type can be selected by its number on the next line.
            LoadServerType();

            cmbTipoServidor.SelectItem(((int)ConnectionSettings.ServerType).ToString());
            // Each server type offers exactly two authentication entries, so the saved value is
            // folded into 0 or 1; a stored value of 3, for example, selects index 1.
            cmbAutentificacion.SelectedIndex = ((int)ConnectionSettings.AuthentificationSystem) % 2;
            txtDireccion.Text = ConnectionSettings.ServerAddress;
            txtUsuario.Text = ConnectionSettings.DatabaseUser;
            txtDatabase.Text = ConnectionSettings.DatabaseName;
            // A blank or whitespace-only saved name falls back to "SecuTime".
            if (txtDatabase.Text.Trim() == string.Empty)
            {
                txtDatabase.Text = "SecuTime";
            }
        }

        /// <summary>
        /// Keys are the enum values as strings; cmdAceptar_Click casts SelectedKey back to
        /// ServerType, so each text must stay paired with its own enum value.
        /// </summary>
        private void LoadServerType()
        {
            cmbTipoServidor.Clear();
            cmbTipoServidor.AddItem("SQL Server", ((int)ServerType.SqlServer).ToString());
            cmbTipoServidor.AddItem("MySQL", ((int)ServerType.MySql).ToString());
            cmbTipoServidor.AddItem("Oracle", ((int)ServerType.Oracle).ToString());
            cmbTipoServidor.AddItem("Access", ((int)ServerType.Access).ToString());
        }

        private void cmbTipoServidor_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetButtons();
            SetChoose();

            // Maps the combo index to the server type; any index other than 0, 1 or 2, including
            // -1, is treated as Access.
            switch (cmbTipoServidor.SelectedIndex)
            {
                case 0:
                    IDB.CurrentServer = ServerType.SqlServer;
                    break;
                case 1:
                    IDB.CurrentServer = ServerType.MySql;
                    break;
                case 2:
                    IDB.CurrentServer = ServerType.Oracle;
                    break;
                default:
                    IDB.CurrentServer = ServerType.Access;
                    break;
            }

            cmbAutentificacion.Clear();
            // Oracle gets TNS and no-TNS choices, every other type gets user or trusted
            // connection; both lists use keys "0" and "1", which are later saved as
            // AuthentificationSystem.
            if (IDB.CurrentServer != ServerType.Oracle)
            {
                cmbAutentificacion.AddItem(Messages.UserConnection, "0");
                cmbAutentificacion.AddItem(Messages.TrustedConnection, "1");
            }
            else
            {
                cmbAutentificacion.AddItem(Messages.NoTNS, "0");
                cmbAutentificacion.AddItem(Messages.TNS, "1");
            }

            // Switching server type always falls back to the first authentication entry.
            cmbAutentificacion.SelectedIndex = 0;
        }

        private void SetButtons()
        {
            // Credentials are editable for Oracle in any mode, or for a non-Access type in mode 0;
            // SQL Server with trusted connection (index 1), for example, gives false.
            bool ok = (cmbTipoServidor.SelectedIndex != 3 && cmbAutentificacion.SelectedIndex == 0) || IDB.CurrentServer == ServerType.Oracle;
            cmbAutentificacion.Enabled = cmbTipoServidor.SelectedIndex != 3;
            txtUsuario.Enabled = ok;
            txtPassword.Enabled = ok;

            // Disabled credential fields are also emptied, so values typed earlier are not used to
            // build the connection string.
            if (!ok)
            {
                txtUsuario.Text = string.Empty;
                txtPassword.Text = string.Empty;
            }
        }

        private void SetChoose()
        {
            // Index 3 is Access. It gets a file path instead of a server address, and the path box
            // is shortened by the browse button's width so both fit within the width of the user
            // box.
            if (cmbTipoServidor.SelectedIndex != 3)
            {
                lblDireccion.Text = Messages.ServerAddress;
                txtDireccion.Width = txtUsuario.Width;
                cmdEscoger.Visible = false;
            }
            else
            {
                lblDireccion.Text = Messages.ServerPath;
                txtDireccion.Width = txtUsuario.Width - cmdEscoger.Width;
                cmdEscoger.Visible = true;
                // If the saved type is not Access, the path is reset to the default file under the
                // application path.
                if (txtDireccion.Text == string.Empty || ConnectionSettings.ServerType != ServerType.Access)
                {
                    txtDireccion.Text = IniFiles.AppPath + "BD.mdb";
                }
            }
        }

        private void cmdEscoger_Click(object sender, EventArgs e)
        {
            // A save dialog lets the user name an .mdb file that does not exist yet; TestMDB
            // creates it later.
            SaveFileDialog openFile = new SaveFileDialog();
            openFile.FileName = IniFiles.AppPath + "BD.mdb";
            openFile.DefaultExt = ".mdb";
            openFile.Filter = "MS Access (*.mdb)|*.mdb";
            openFile.AddExtension = true;
            if (openFile.ShowDialog() == DialogResult.OK)
            {
                txtDireccion.Text = openFile.FileName;
            }

            openFile.Dispose();
        }

        private void cmbAutentificacion_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetButtons();
        }

        private bool TestMDB()
        {
            // True unless Access is selected and the file is missing; in that case the result is
            // whether the blank database could be written to that path.
            return !(IDB.CurrentServer == ServerType.Access && !File.Exists(txtDireccion.Text)) || CopyResourceFile("Configurador.MDB.blank", txtDireccion.Text);
        }

        /// <summary>
        /// Writes the embedded Resources.MDB bytes to path, replacing any existing file; name only
        /// appears in the error text. Any exception shows a message box and returns false.
        /// </summary>
        private bool CopyResourceFile(string name, string path)
        {
            try
            {
                //start a write stream
                FileStream fileStreamWrite = new FileStream(path, FileMode.Create, FileAccess.Write);
                byte[] bt = Configurador.Properties.Resources.MDB;
                //write and close everythin
                fileStreamWrite.Write(bt, 0, bt.Length);
                fileStreamWrite.Close();
                //return as true if everything went fine
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Error: \n GetResourceFile('" + name + "') \n " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

        }

        private void cmdCerrar_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private bool TestConnection()
        {

            // First tries the database typed by the user; the outcome and any error are left in
            // IDB for callers to report.
            IDB.ObtainConnectionString(txtUsuario.Text, txtPassword.Text, txtDatabase.Text, cmbAutentificacion.SelectedIndex, txtDireccion.Text, false, false);

            bool ok = IDB.TestConnection();
            if (!ok && IDB.Err.Code == "6") // La base de datos no existe
            {
                // Reconnects through the server's system database so the missing database can be
                // created from there.
                IDB.ObtainConnectionString(txtUsuario.Text, txtPassword.Text, MasterDatabase, cmbAutentificacion.SelectedIndex, txtDireccion.Text, false, false);
                ok = IDB.TestConnection();

                if (ok)
                {
                    // The name is concatenated into SQL, so it must consist only of word
                    // characters; "Secu Time", for example, fails the match and no statement is
                    // sent.
                    ok = Regex.IsMatch(txtDatabase.Text, @"^\w+$") && IDB.NonQuery("CREATE DATABASE " + txtDatabase.Text);
                }
                else
                {
                    IDB.Err.Description = Configurador.Idioma.Messages.DatabaseNotExists;
                }

                if (ok)
                {
                    // After creation, the connection is tested again against the new database, so
                    // success means the typed name is now reachable.
                    IDB.ObtainConnectionString(txtUsuario.Text, txtPassword.Text, txtDatabase.Text, cmbAutentificacion.SelectedIndex, txtDireccion.Text, false, false);
                    ok = IDB.TestConnection();
                }
            }

            return ok;
        }

        private void cmdTestear_Click(object sender, EventArgs e)
        {

            TestMDB();

            if (cmbTipoServidor.SelectedIndex == 2)
            {
                database = txtDireccion.Text;
            }

            if (TestConnection())
            {
                MessageBox.Show(Messages.ConnectionSuccess, Messages.ConnectionTest, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("Error: " + IDB.Err.Code + "\n" + IDB.Err.Description, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

        }

        private void cmdAceptar_Click(object sender, EventArgs e)
        {

            TestMDB();

            if (cmbTipoServidor.SelectedIndex == 2)
            {
                database = txtDireccion.Text;
            }

            IDB.ObtainConnectionString(txtUsuario.Text, txtPassword.Text, txtDatabase.Text, cmbAutentificacion.SelectedIndex, txtDireccion.Text, false, false);

            // Settings are written only after a successful test and once CheckFile has cleared the
            // file's attributes or created its directory; if either step fails, the form stays
            // open.
            if (TestConnection())
            {
                if (CheckFile())
                {
                    // The selected keys are the numeric strings added in LoadServerType and the
                    // server-type handler, converted back to their enums.
                    ConnectionSettings.ServerType = (ServerType)Conversor.StringToInt(cmbTipoServidor.SelectedKey);
                    ConnectionSettings.AuthentificationSystem = (AuthentificationSystem)Conversor.StringToInt(cmbAutentificacion.SelectedKey);
                    ConnectionSettings.ServerAddress = txtDireccion.Text;
                    ConnectionSettings.DatabaseUser = txtUsuario.Text;
                    ConnectionSettings.DatabaseName = txtDatabase.Text;

                    // The file is locked again after saving; CheckFile sets it back to Normal
                    // before the next save.
                    File.SetAttributes(ConnectionSettings.ConnectionSettingsFilePath, FileAttributes.ReadOnly | FileAttributes.Hidden);

                    this.DialogResult = DialogResult.OK;

                    MessageBox.Show(Messages.ConfigSaved, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);

                    this.Close();
                }
            }
            else
            {
                MessageBox.Show("Error: " + IDB.Err.Code + "\n" + IDB.Err.Description, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private bool CheckFile()
        {
            try
            {
                // An existing file only needs its attributes cleared; a missing one needs its
                // directory to exist before the settings are written.
                if (File.Exists(ConnectionSettings.ConnectionSettingsFilePath))
                {
                    File.SetAttributes(ConnectionSettings.ConnectionSettingsFilePath, FileAttributes.Normal);
                }
                else if (!Directory.Exists(ConnectionSettings.ConnectionSettingsDirectory))
                {
                    Directory.CreateDirectory(ConnectionSettings.ConnectionSettingsDirectory);
                }

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        private void cmbTipoServidor_Leave(object sender, EventArgs e)
        {
            if (cmbTipoServidor.SelectedIndex == 0) // SQL Server
            {
                database = "master";
            }
            else
            {
                database = "mysql";
            }
        }

        /// <summary>
        /// Returns "master" for SQL Server (index 0) and "mysql" for any other index;
        /// TestConnection connects to it to create a missing database.
        /// </summary>
        public string MasterDatabase
        {
            get
            {
                if (cmbTipoServidor.SelectedIndex == 0) // SQL Server
                {
                    return "master";
                }
                else
                {
                    return "mysql";
                }
            }
        }
    }
}
