namespace Utils
{
    /// <summary>
    /// Codes are string constants, so they compare as strings; UnknownError is "-1" and the others
    /// run "1" to "7". As const values they are compiled into any code that uses them.
    /// </summary>
    public struct ErrorCode
    {
        public const string UnknownError = "-1";
        public const string InvalidPassword = "1";
        public const string IOError = "2";
        public const string TerminalCommError = "3";
        public const string OnRetrieveDataError = "4";
        public const string WriteFileError = "5";
        public const string DatabaseNotExists = "6";
        public const string FileAccessDenied = "7";
    }
}
