using System.Text;
using System.Runtime.InteropServices;
using System.IO;


namespace Utils
{
    public class IniFiles
    {
        /// <summary>
        /// Escribe en el archivo el valor indicado por los parametros.
        /// </summary>
        [DllImport("kernel32")]
        static extern long WritePrivateProfileString(string section,
            string key, string val, string filePath);

        /// <summary>
        /// Obtiene un valor del archivo en los parametros indicados.
        /// </summary>
        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section, string key,
            string def, System.Text.StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Devuelve la ruta del directorio de la aplicacion.
        /// </summary>
        public static string AppPath
        {
            // Ends with a backslash so callers can append a file name directly.
            get { return System.IO.Path.GetDirectoryName(
                System.Reflection.Assembly.GetExecutingAssembly().Location).ToString() + @"\"; }
        }

        /// <summary>
        /// Obtiene un valor del archivo en los parametros indicados.
        /// </summary>
        public static string ReadKey(string file, string section, string key)
        {
            return ReadKey(file, section, key, string.Empty);
        }

        /// <summary>
        /// Obtiene un valor del archivo en los parametros indicados.
        /// </summary>
        public static string ReadKey(string file, string section, string key, string sDefault)
        {
            // Values longer than the 255-character buffer are cut off. A missing file, section or
            // key returns sDefault.
            System.Text.StringBuilder buffer = new System.Text.StringBuilder(255);
            GetPrivateProfileString(section, key, sDefault, buffer, 255, file);
            return buffer.ToString();
        }

        /// <summary>
        /// Escribe en el archivo el valor indicado por los parametros.
        /// </summary>
        public static void WriteKey(string path, string section, string key, string Value)
        {
            // The result is ignored, so a failed write goes unnoticed. A null Value removes the
            // key.
            WritePrivateProfileString(section, key, Value, path);
        }
    }
}
