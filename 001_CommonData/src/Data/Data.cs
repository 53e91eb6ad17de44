using System;
using System.IO;

namespace CommonData
{
    public static class Data
    {
        /// <summary>
        /// Appends the exception to Exceptions.log beside the program (debug builds).
        /// </summary>
        public static void SaveException(Exception ex)
        {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Exceptions.log"),
                string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, ex, Environment.NewLine));
        }
    }
}
