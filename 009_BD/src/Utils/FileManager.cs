/*
 * Opens text streams for writing or reading without throwing. On failure the out stream is null,
 * IDB.Err receives code "7" for denied access or "2" for any other error plus the message, and the
 * method returns false.
 */
using System;
using System.IO;

namespace Utils
{
    class FileManager
    {
        public static bool OpenFile(String path, out StreamWriter stream)
        {
            // Overwrites any existing content by default.
            return OpenFile(path, out stream, false);
        }
        public static bool OpenFile(String path, out StreamWriter stream, Boolean append)
        {
            try
            {
                // With append true, new text goes after the existing content; a missing file is
                // created.
                stream = new StreamWriter(path, append);
                return true;
            }
            catch (System.UnauthorizedAccessException e)
            {
                stream = null;
                BD.IDB.Err.Code = "7";
                BD.IDB.Err.Description = e.Message;
            }
            catch (Exception e)
            {
                stream = null;
                BD.IDB.Err.Code = "2";
                BD.IDB.Err.Description = e.Message;
            }
            return false;
        }

        public static bool OpenFile(string path, out StreamReader stream)
        {
            try
            {
                // Opening fails when the file is missing, and that failure is reported with code
                // "2".
                stream = new StreamReader(path);
                return true;
            }
            catch (System.UnauthorizedAccessException e)
            {
                stream = null;
                BD.IDB.Err.Code = "7";
                BD.IDB.Err.Description = e.Message;
            }
            catch (Exception e)
            {
                stream = null;
                BD.IDB.Err.Code = "2";
                BD.IDB.Err.Description = e.Message;
            }
            return false;
        }
    }
}
