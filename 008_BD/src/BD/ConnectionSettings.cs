/*
 * Keeps the database connection settings and the monitor-service settings in an INI file under the
 * machine-wide application data folder, with one static property per key. Each getter and setter
 * calls IniFiles on every access, so nothing is cached and a value that is written is seen by the
 * next read. Server type and authentication are stored as text and are turned into enums, and back
 * again, by helper methods. The stored authentication flag is read differently depending on the
 * stored server type. A private routine fills in the new file from a legacy Conexion.ini found
 * under IniFiles.AppPath when the new file does not exist yet.
 */
using System;
using System.IO;

using Utils;

namespace BD
{
    public static class ConnectionSettings
    {
        

        #region Private

        /// <summary>
        /// Copies each legacy value from the "TipoConexion" section through the public setters, so
        /// the new file is written under "ConnectionInfo" with the new key names. If the legacy
        /// file is absent, only the directory is created and no key is written.
        /// </summary>
        private static void UpdateConfigFile()
        {
            // If the settings file does not exist, it means we are loading for
            // the first time, so we have to port the configuration file from older versions

            if (File.Exists(ConnectionSettingsFilePath))
                return;

            // Created first because every setter called below writes into DatabaseSettings.ini
            // inside this directory.
            if (!Directory.Exists(ConnectionSettingsDirectory))
                Directory.CreateDirectory(ConnectionSettingsDirectory);

            string configurationFilePath = IniFiles.AppPath + "Conexion.ini";

            if (File.Exists(configurationFilePath))
            {
                ServerType = GetServerType(IniFiles.ReadKey(configurationFilePath, "TipoConexion",
                                                            "TipoServidor"));

                // The legacy number is cast straight to the enum, and the setter then reduces it
                // to "0" or "1".
                AuthentificationSystem = (AuthentificationSystem)Convert.ToInt32(
                    IniFiles.ReadKey(configurationFilePath, "TipoConexion", "TipoAutentificacion"));


                ServerAddress = IniFiles.ReadKey(configurationFilePath, "TipoConexion", "DireccionServidor");

                DatabaseUser = IniFiles.ReadKey(configurationFilePath, "TipoConexion", "Login");

                DatabasePassword = IniFiles.ReadKey(configurationFilePath, "TipoConexion", "Password");

                DatabaseName = IniFiles.ReadKey(configurationFilePath, "TipoConexion", "Database");
            }
        }

        #region Aux Helpers

        /// <summary>
        /// Matches exact, case-sensitive labels, and any other text falls to Oracle. For example
        /// "SQL Server" gives SqlServer, while "sql server", "Oracle" or an empty string all give
        /// Oracle.
        /// </summary>
        private static ServerType GetServerType(string newServer)
        {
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

        /// <summary>
        /// Writes the label that GetServerType reads back under "DatabaseEngine". Any enum value
        /// without its own case uses the default branch and is stored as "MySQL".
        /// </summary>
        private static void SetServerType(ServerType currentType)
        {
            string t;
            switch (currentType)
            {
                case ServerType.SqlServer:
                    t = "SQL Server";
                    break;
                case ServerType.MySql:
                default:
                    t = "MySQL";
                    break;
                case ServerType.Access:
                    t = "Access";
                    break;
                case ServerType.Oracle:
                    t = "Oracle";
                    break;
            }
            IniFiles.WriteKey(ConnectionSettingsFilePath, "ConnectionInfo", "DatabaseEngine", t);
        }

        #endregion

        #endregion

        #region Public

        public static string ConnectionSettingsFilePath
        {
            get { return ConnectionSettingsDirectory + "\\DatabaseSettings.ini"; }
        }

        /// <summary>
        /// Environment.SpecialFolder.CommonApplicationData is shared by all users of the machine,
        /// and the subfolder name comes from the WinForms ProductName, so each product gets its own
        /// settings file.
        /// </summary>
        public static string ConnectionSettingsDirectory
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" +
                       System.Windows.Forms.Application.ProductName;
            }
        }

        /// <summary>
        /// Reads "Authentication" with "0" passed as the default and interprets it against the
        /// stored engine. "0" means NoTNS for Oracle and DatabaseLogin otherwise, and any other
        /// text means TNS or TrustedConnection. For example, engine "Oracle" with flag "1" gives
        /// TNS.
        /// </summary>
        public static AuthentificationSystem AuthentificationSystem
        {
            get
            {
                AuthentificationSystem at = global::BD.AuthentificationSystem.DatabaseLogin;
                string cAuthType = IniFiles.ReadKey(ConnectionSettingsFilePath, "ConnectionInfo", "Authentication",
                                                    "0");
                ServerType c = ServerType;

                if (c == ServerType.Oracle)
                {
                    if (cAuthType == "0")
                        at = global::BD.AuthentificationSystem.NoTNS;
                    else
                        at = global::BD.AuthentificationSystem.TNS;
                    
                }
                else
                {
                    if (cAuthType == "0")
                        at = global::BD.AuthentificationSystem.DatabaseLogin;
                    else
                        at = global::BD.AuthentificationSystem.TrustedConnection;
                } 
            

                return at;
            }
            // TrustedConnection and TNS write "1", and every other value writes "0". Only the flag
            // is stored, so if the engine changes later, a saved NoTNS ("0") is read back as
            // DatabaseLogin.
            set
            {
                string cAuthType;
                switch (value)
                {
                    case AuthentificationSystem.TrustedConnection:
                    case AuthentificationSystem.TNS:
                        cAuthType = "1";
                        break;
                    default:
                        cAuthType = "0";
                        break;
                }

                IniFiles.WriteKey(ConnectionSettingsFilePath, "ConnectionInfo", "Authentication", cAuthType);
            }
        }

        /// <summary>
        /// Each get reads "DatabaseEngine", defaulting to "SQL Server", and each set rewrites it
        /// through SetServerType.
        /// </summary>
        public static ServerType ServerType
        {
            get
            {
                string cServerType = IniFiles.ReadKey(ConnectionSettingsFilePath, "ConnectionInfo", "DatabaseEngine",
                                                      "SQL Server");

                return GetServerType(cServerType);
            }
            set { SetServerType(value); }
        }

        /// <summary>
        /// These plain string settings map one-to-one to keys in "ConnectionInfo" and read or write
        /// the file directly on every access.
        /// </summary>
        public static string ServerAddress
        {
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "ConnectionInfo", "ServerAddress"); }
            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "ConnectionInfo", "ServerAddress", value); }
        }

        public static string DatabaseUser
        {
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "ConnectionInfo", "Login"); }
            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "ConnectionInfo", "Login", value); }
        }

        public static string DatabaseName
        {
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "ConnectionInfo", "DatabaseName"); }
            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "ConnectionInfo", "DatabaseName", value); }
        }

        public static string DatabasePassword
        {
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "ConnectionInfo", "Password"); }
            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "ConnectionInfo", "Password", value); }
        }

        /// <summary>
        /// The monitor-service keys live in their own "MonitorService" section and pass defaults to
        /// ReadKey.
        /// </summary>
        public static string ServiceIP
        {
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "MonitorService", "ServiceIP", "localhost"); }
            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "MonitorService", "ServiceIP", value); }
        }

        public static string ServicePort
        {
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "MonitorService", "ServicePort", "4535"); }
            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "MonitorService", "ServicePort", value); }
        }

        public static string ServiceType
        {
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "MonitorService", "Servicetype", "Server"); }
            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "MonitorService", "Servicetype", value); }
        }

        #endregion
    };
}
