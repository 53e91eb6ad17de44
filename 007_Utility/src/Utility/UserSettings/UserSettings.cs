using System;
using System.Windows.Forms;
using Utils;
using System.Globalization;
using System.IO;

namespace Utility.UserSettings
{
    /// <summary>
    /// Provides all necessary properties to save and retrieve user settings.
    /// </summary>
    public static class UserSettings
    {
        static UserSettings()
        {
            UpdateConfigFile();
        }

        /// <summary>
        /// Upgrades user settings using older ini files.
        /// </summary>
        static void UpdateConfigFile()
        {
            // this method moves the old config to the new configuration system
            if (Directory.Exists(UserSettingsDirectory)) //Config Folder Exists, we haven't changed yet
                return;

            //Create directory
            if (!Directory.Exists(UserSettingsDirectory))
                Directory.CreateDirectory(UserSettingsDirectory);
            
            // AppPath is joined with no separator, so it has to end with one.
            string connectionIni = IniFiles.AppPath + @"Conexion.ini";
            string languageIni = IniFiles.AppPath + @"language.ini";

            if (File.Exists(connectionIni))
            {
                LastUser = IniFiles.ReadKey(connectionIni, "TipoConexion", "Usuario");
                LastCompany = IniFiles.ReadKey(connectionIni, "Empresa", "Codigo");
            }

            if (File.Exists(languageIni))
            {
                Language = IniFiles.ReadKey(languageIni, "Language", "Value");
            }
        }

        static string GetDefaultLanguage()
        {
            // Falls back to "en" when the defaults file has no value.
            return IniFiles.ReadKey(IniFiles.AppPath + @"DefaultSettings.ini", "Language", "Language", "en");
        }

        /// <summary>
        /// Path to current user settings directory.
        /// </summary>
        public static string UserSettingsDirectory
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                    + @"\" + Application.ProductName;
            }
        }

        /// <summary>
        /// Path to current user settings .ini file
        /// </summary>
        public static string UserSettingsFile
        {
            get
            {
                return UserSettingsDirectory + @"\UserSettings.ini";
            }
        }

        /// <summary>
        /// Last company user has logged in
        /// </summary>
        public static string LastCompany
        {
            get
            {
                return IniFiles.ReadKey(UserSettingsFile, "CurrentSettings", "LastCompany");
            }
            set
            {
                IniFiles.WriteKey(UserSettingsFile, "CurrentSettings", "LastCompany", value);
            }
        }

        /// <summary>
        /// Last user name
        /// </summary>
        public static string LastUser
        {
            get
            {
                return IniFiles.ReadKey(UserSettingsFile, "CurrentSettings", "LastUser");
            }
            set
            {
                IniFiles.WriteKey(UserSettingsFile, "CurrentSettings", "LastUser", value);
            }
        }

        /// <summary>
        /// Language code (us, es-cu, en) etc.
        /// </summary>
        public static string Language
        {
            get
            {
                var lang = IniFiles.ReadKey(UserSettingsFile, "CurrentSettings", "Language");
                // An empty stored value means no language has been chosen; the defaults file then
                // supplies one.
                if (lang == string.Empty)
                    lang = GetDefaultLanguage();

                return lang;
            }
            set
            {
                IniFiles.WriteKey(UserSettingsFile, "CurrentSettings", "Language", value);
            }
        }

        /// <summary>
        /// Gets the CultureInfo for the ccurrently selected user language
        /// </summary>
        public static CultureInfo CurrentCulture
        {
            get
            {
                // Throws if the stored code is not a culture name .NET knows.
                return new CultureInfo(Language, false);
            }
        }
    }
}
