/*
 * Static helpers: a digits-only test, and methods that open a file for writing or reading without
 * throwing. Failure is reported through the false return value and the Code and Description of
 * BD.IDB.Err.
 */
using System;
using System.IO;

namespace Utils
{
    public class Functions
    {
        /// <summary>
        /// True when the text is made of digits only (an empty text is not a number).
        /// </summary>
        public static bool IsNumeric(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            // Only ASCII '0' to '9' pass, so a sign, decimal point, space or non-ASCII digit gives
            // false.
            foreach (char c in value)
                if (c < '0' || c > '9')
                    return false;
            return true;
        }

        public static bool OpenFile(string path, out StreamWriter stream)
        {
            // With append false, StreamWriter truncates an existing file or creates a new one.
            return OpenFile(path, out stream, false);
        }

        public static bool OpenFile(string path, out StreamWriter stream, bool append)
        {
            try
            {
                stream = new StreamWriter(path, append);
                return true;
            }
            catch (UnauthorizedAccessException uex)
            {
                // UnauthorizedAccessException is caught before the general case and recorded as
                // code 7; every other failure gets code 2. The out stream is set to null, so
                // callers must check the result before using it.
                stream = null;
                BD.IDB.Err.Code = "7";
                BD.IDB.Err.Description = uex.Message;
            }
            catch (Exception ex)
            {
                stream = null;
                BD.IDB.Err.Code = "2";
                BD.IDB.Err.Description = ex.Message;
            }
            return false;
        }

        public static bool OpenFile(string path, out StreamReader stream)
        {
            try
            {
                stream = new StreamReader(path);
                return true;
            }
            catch (UnauthorizedAccessException uex)
            {
                stream = null;
                BD.IDB.Err.Code = "7";
                BD.IDB.Err.Description = uex.Message;
            }
            catch (Exception ex)
            {
                stream = null;
                BD.IDB.Err.Code = "2";
                BD.IDB.Err.Description = ex.Message;
            }
            return false;
        }
    }
}
