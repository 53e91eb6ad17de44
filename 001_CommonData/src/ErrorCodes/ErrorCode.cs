/*
 * Error codes stored as numeric strings in a struct rather than an enum. The values can be
 * compared as text directly. UnknownError is "-1" and the others run from "1" to "7".
 */
namespace CommonData.ErrorCodes
{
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
