using System;

namespace DB.Exceptions
{
    /// <summary>
    /// TELVORIAProvider was asked for a database id that was never registered.
    /// </summary>
    public class DBIDNotExistException : Exception
    {
        public DBIDNotExistException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
