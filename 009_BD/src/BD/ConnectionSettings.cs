/*
 * Keeps the connection parameters in DatabaseSettings.ini, stored under the common
 * application-data folder in a directory named after the product. Each property reads or writes
 * that file through IniFiles on every access, so nothing is cached and changes take effect at
 * once. The database engine and authentication mode are stored as text codes, and the meaning of
 * the authentication code depends on the stored engine. UpdateConfigFile copies values from an
 * older Conexion.ini in the application directory, but only while the new file does not exist yet.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;

namespace BD
{
    /// <summary>
    /// Clase para controlar los parametros de construccion de cadenas de conexion.
    /// </summary>
    public static class ConnectionSettings
    {
        /// <summary>
        /// Copies the settings of the legacy file "Conexion.ini" into the shared settings file.
        /// </summary>
        private static void UpdateConfigFile()
        {
            // Once the new file exists, migration never runs again. If Conexion.ini is also
            // absent, nothing is written and the check repeats on the next call.
            if (File.Exists(ConnectionSettingsFilePath))
                return;

            if (!Directory.Exists(ConnectionSettingsDirectory))
                Directory.CreateDirectory(ConnectionSettingsDirectory);

            string filepath = IniFiles.AppPath + @"Conexion.ini";

            if (File.Exists(filepath))
            {
                ServerType = GetServerType(IniFiles.ReadKey(filepath, "TipoConexion", "TipoServidor"));
                // Convert.ToInt32 throws for an empty or non-numeric value. The cast does not
                // check whether the number is a defined member.
                AuthentificationSystem = (AuthentificationSystem)Convert.ToInt32(IniFiles.ReadKey(filepath, "TipoConexion", "TipoAutentificacion"));
                ServerAddress = IniFiles.ReadKey(filepath, "TipoConexion", "DireccionServidor");
                DatabaseUser = IniFiles.ReadKey(filepath, "TipoConexion", "Login");
                DatabasePassword = IniFiles.ReadKey(filepath, "TipoConexion", "Password");
                DatabaseName = IniFiles.ReadKey(filepath, "TipoConexion", "Database");
            }
        }

        // Get ServerType from string.
        private static ServerType GetServerType(string newServer)
        {
            // Empty or unknown text maps to Oracle. A missing key still gives SQL Server, because
            // the ServerType getter supplies that default.
            switch (newServer)
            {
                case "SQL Server":
                    return ServerType.SqlServer;
                case "MySQL":
                    return ServerType.MySql;
                case "Access":
                    return ServerType.Access;
                default:
                    return ServerType.Oracle;
            }
        }

        // Write ServerType as string.
        private static void SetServerType(ServerType currentType)
        {
            // MySql and any undefined value are both written as "MySQL".
            string serverName;
            switch (currentType)
            {
                case ServerType.SqlServer:
                    serverName = "SQL Server";
                    break;
                case ServerType.MySql:
                default:
                    serverName = "MySQL";
                    break;
                case ServerType.Access:
                    serverName = "Access";
                    break;
                case ServerType.Oracle:
                    serverName = "Oracle";
                    break;
            }
            IniFiles.WriteKey(ConnectionSettingsFilePath, "ConnectionInfo", "DatabaseEngine", serverName);
        }

        /// <summary>
        /// Gets the path of the settings file.
        /// </summary>
        public static string ConnectionSettingsFilePath
        {
            // The file name is appended to ConnectionSettingsDirectory.
            get { return ConnectionSettingsDirectory + @"\DatabaseSettings.ini"; }
        }

        /// <summary>
        /// Gets the directory of the settings file.
        /// </summary>
        public static string ConnectionSettingsDirectory
        {
            // Uses the WinForms product name, so each product gets its own settings directory.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + Application.ProductName;  }
        }

        /// <summary>
        /// Gets or sets AuthentificationSystem.
        /// </summary>
        public static AuthentificationSystem AuthentificationSystem
        {
            get
            {
                AuthentificationSystem aut = AuthentificationSystem.DatabaseLogin;
                // A missing key reads as "0".
                string aux = IniFiles.ReadKey(ConnectionSettingsFilePath, "ConnectionInfo", "Authentication", "0");
                switch (ServerType)
                {
                    // For Oracle, "0" means NoTNS and anything else means TNS. For other engines
                    // "0" means DatabaseLogin and anything else means TrustedConnection, so "1"
                    // under Access reads as TrustedConnection.
                    case ServerType.Oracle:
                        if (aux == "0")
                            aut = AuthentificationSystem.NoTNS;
                        else
                            aut = AuthentificationSystem.TNS;
                        break;
                    default:
                        if (aux == "0")
                            aut = AuthentificationSystem.DatabaseLogin;
                        else
                            aut = AuthentificationSystem.TrustedConnection;
                        break;
                }
                return aut;
            }
            set
            {
                string aux;
                // The engine is not consulted here, so TNS written while the engine is SQL Server
                // is read back as TrustedConnection.
                switch (value)
                {
                    case AuthentificationSystem.DatabaseLogin:
                    default:
                        aux = "0";
                        break;
                    case AuthentificationSystem.TrustedConnection:
                        aux = "1";
                        break;
                    case AuthentificationSystem.NoTNS:
                        aux = "0";
                        break;
                    case AuthentificationSystem.TNS:
                        aux = "1";
                        break;
                }

                IniFiles.WriteKey(ConnectionSettingsFilePath, "ConnectionInfo", "Authentication", aux);
            }
        }
        /// <summary>
        /// Gets or Sets ServerType.
        /// </summary>
        public static ServerType ServerType
        {
            get
            {
                // A missing key means SQL Server.
                string aux = IniFiles.ReadKey(ConnectionSettingsFilePath, "ConnectionInfo", "DatabaseEngine", "SQL Server");
                return GetServerType(aux);
            }
            set { SetServerType(value); }
        }
        /// <summary>
        /// Gets or Sets ServerAddress.
        /// </summary>
        public static string ServerAddress
        {
            // With no default, a missing key gives an empty string. Access uses this value as the
            // Data Source path.
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "ConnectionInfo", "ServerAddress"); }
            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "ConnectionInfo", "ServerAddress", value); }
        }
        /// <summary>
        /// Gets or sets DatabaseUser.
        /// </summary>
        public static string DatabaseUser
        {
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "ConnectionInfo", "Login"); }
            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "ConnectionInfo", "Login", value); }
        }
        /// <summary>
        /// Gets or sets DatabaseName.
        /// </summary>
        public static string DatabaseName
        {
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "ConnectionInfo", "DatabaseName"); }
            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "ConnectionInfo", "DatabaseName", value); }
        }
        /// <summary>
        /// Gets or sets DatabasePassword.
        /// </summary>
        public static string DatabasePassword
        {
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "ConnectionInfo", "Password"); }
            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "ConnectionInfo", "Password", value); }
        }
        /// <summary>
        /// Gets or sets ServiceIP.
        /// </summary>
        public static string ServiceIP
        {
            // Monitor service settings live in their own section, with defaults supplied when a
            // key is missing.
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "MonitorService", "ServiceIP", "localhost"); }
            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "MonitorService", "ServiceIP", value); }
        }
        /// <summary>
        /// Gets or sets ServicePort.
        /// </summary>
        public static string ServicePort
        {
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "MonitorService", "ServicePort", "4535"); }
            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "MonitorService", "ServicePort", value); }
        }
        /// <summary>
        /// Gets or sets ServiceType.
        /// </summary>
        public static string ServiceType
        {
            // The key is written as "Servicetype" in both directions, so reads and writes match.
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "MonitorService", "Servicetype", "Server"); }
            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "MonitorService", "Servicetype", value); }
        }
    }
}
