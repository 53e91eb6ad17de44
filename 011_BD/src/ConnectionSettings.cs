/*
 * Keeps database connection settings and monitor-service settings in an INI file. The file sits in
 * a subfolder named after the product, under the common application data folder. Every property
 * reads or writes that file through IniFiles on each access, so nothing is cached and the file is
 * the only shared state: a value set by one caller is seen by the next read. The static
 * constructor runs once before first use. Only when the settings file is missing does it create
 * the folder and copy values from a legacy Conexion.ini in the application path, through the same
 * setters. The server type is stored as display text and mapped to and from the enum by the two
 * private helpers, and the authentication getter needs that type to interpret its stored flag.
 */
using System;
using Utils;
using System.IO;
using Library.ExtensionMethods;
using System.Windows.Forms;

namespace BD
{
    public static class ConnectionSettings
    {
        #region Private Methods

        /// <summary>
        /// Runs once per process before any static member is used, so the migration check below
        /// happens at most once per run, however often the properties are read.
        /// </summary>
        static ConnectionSettings()
        {
            UpdateConfigFile();
        }

        private static void UpdateConfigFile()
        {
            //Solo si el archivo no existe
            if (!File.Exists(ConnectionSettingsFilePath))
            {
                // The folder is created even when no legacy file exists; in that case the settings
                // file stays missing, and each getter returns its own default or whatever
                // IniFiles.ReadKey gives for a missing key.
                if (!Directory.Exists(ConnectionSettingsDirectory))
                    Directory.CreateDirectory(ConnectionSettingsDirectory);

                string appDirectory = IniFiles.AppPath + "Conexion.ini";

                if (File.Exists(appDirectory))
                {
                    // The server type is written first, because the authentication getter reads it
                    // to decide what the stored flag means.
                    ServerType = (GetServerType(IniFiles.ReadKey(appDirectory, "TipoConexion", "TipoServidor")));
                    // The legacy value is converted to an integer and cast straight to the enum;
                    // the setter then collapses it to "0" or "1", and a value outside the known
                    // members is stored as "0".
                    AuthentificationSystem = (AuthentificationSystem)Convert.ToInt32(IniFiles.ReadKey(appDirectory, "TipoConexion", "TipoAutentificacion"));
                    ServerAddress = (IniFiles.ReadKey(appDirectory, "TipoConexion", "DireccionServidor"));
                    DatabaseUser = (IniFiles.ReadKey(appDirectory, "TipoConexion", "Login"));
                    DatabasePassword = (IniFiles.ReadKey(appDirectory, "TipoConexion", "Password"));
                    DatabaseName = (IniFiles.ReadKey(appDirectory, "TipoConexion", "Database"));
                }
            }
        }

        /// <summary>
        /// Matches exact, case-sensitive text. Any other text yields Oracle, including "Oracle"
        /// itself and unknown or lower-case names such as "mysql".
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
        /// Writes exactly the text GetServerType recognises, so a set followed by a get returns the
        /// same member; values outside the four members are stored as "MySQL".
        /// </summary>
        private static void SetServerType(ServerType currentType)
        {
            string dbEngine;

            switch (currentType)
            {
                case ServerType.SqlServer:
                    dbEngine = "SQL Server";
                    break;
                case ServerType.MySql:
                    dbEngine = "MySQL";
                    break;
                case ServerType.Access:
                    dbEngine = "Access";
                    break;
                case ServerType.Oracle:
                    dbEngine = "Oracle";
                    break;
                default:
                    dbEngine = "MySQL";
                    break;
            }

            IniFiles.WriteKey(ConnectionSettingsFilePath, "ConnectionInfo", "DatabaseEngine", dbEngine);
        }

        #endregion

        #region Public Properties
        public static string ConnectionSettingsFilePath => ConnectionSettingsDirectory + "\\DatabaseSettings.ini";

        /// <summary>
        /// Depends on Application.ProductName, so programs with different product names use
        /// different settings files.
        /// </summary>
        public static string ConnectionSettingsDirectory => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + Application.ProductName;

        public static AuthentificationSystem AuthentificationSystem
        {
            get
            {
                //Por defaul is siempre database login
                AuthentificationSystem newAuthentificationSystem = AuthentificationSystem.DatabaseLogin;
                // The stored value is only a flag, and its meaning depends on the current server
                // type. Example: "1" reads as TNS when the engine is Oracle and as
                // TrustedConnection for SqlServer; "0" reads as NoTNS or DatabaseLogin
                // respectively.
                string newAuth = IniFiles.ReadKey(ConnectionSettingsFilePath, "ConnectionInfo", "Authentication", "0");

                switch (ServerType)
                {
                    case ServerType.Oracle:
                        
                        if (newAuth == "0")
                            newAuthentificationSystem = AuthentificationSystem.NoTNS;
                        else
                            newAuthentificationSystem = AuthentificationSystem.TNS;

                        break;

                    default:
                        
                        if (newAuth == "0")
                            newAuthentificationSystem = AuthentificationSystem.DatabaseLogin;
                        else
                            newAuthentificationSystem = AuthentificationSystem.TrustedConnection;

                        break;
                }

                return newAuthentificationSystem;
            }

            set
            {
                string newAuth;

                // DatabaseLogin and NoTNS share "0", and TrustedConnection and TNS share "1".
                // Because only the flag is kept, storing TNS and then setting ServerType to
                // SqlServer makes this property read back TrustedConnection.
                switch (value)
                {
                    case AuthentificationSystem.DatabaseLogin:
                        newAuth = "0";
                        break;
                    case AuthentificationSystem.TrustedConnection:
                        newAuth = "1";
                        break;
                    case AuthentificationSystem.NoTNS:
                        newAuth = "0";
                        break;
                    case AuthentificationSystem.TNS:
                        newAuth = "1";
                        break;
                    default:
                        newAuth = "0";
                        break;
                }

                IniFiles.WriteKey(ConnectionSettingsFilePath, "ConnectionInfo", "Authentication", newAuth);
            }
        }

        public static ServerType ServerType
        {
            get
            {
                //En caso de que este null siempre coloque el mysql por defecto
                return GetServerType(IniFiles.ReadKey(ConnectionSettingsFilePath, "ConnectionInfo", "DatabaseEngine", "MySQL"));
            }

            set
            {
                // Only the engine text is written; the authentication flag is left as it was and
                // is reinterpreted on the next read.
                SetServerType(value);
            }
        }

        //SSL support
        public static bool EncryptConnection
        {
            // Stored as text through the ToBool and ToStringExt extensions, with "0" passed as the
            // default when the key is absent.
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "ConnectionInfo", "EncryptConnection", "0").ToBool(); }
            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "ConnectionInfo", "EncryptConnection", value.ToStringExt()); }
        }

        public static bool AcceptAnyCertificate
        {
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "ConnectionInfo", "AcceptAnyCertificate", "0").ToBool(); }
            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "ConnectionInfo", "AcceptAnyCertificate", value.ToStringExt()); }
        }

        public static string ServerAddress
        {
            // No default is passed, so the result for a missing key is whatever IniFiles.ReadKey
            // returns.
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "ConnectionInfo", "ServerAddress"); }
            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "ConnectionInfo", "ServerAddress", value); }
        }

        public static string DatabaseUser
        {
            // Stored under the key Login, which is also the key name the legacy file used.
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

        #region Monitor Service Configuration

        public static string ServiceIP
        {
            // "localhost" is passed as the default; the port and type below likewise default to
            // "4535" and "Server".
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
            // Both accessors use the key spelled Servicetype, so anything else reading this file
            // must use that spelling.
            get { return IniFiles.ReadKey(ConnectionSettingsFilePath, "MonitorService", "Servicetype", "Server"); }

            set { IniFiles.WriteKey(ConnectionSettingsFilePath, "MonitorService", "Servicetype", value); }
        }

        #endregion
        #endregion
    }
}
