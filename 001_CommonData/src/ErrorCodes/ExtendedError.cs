namespace CommonData.ErrorCodes
{
    /// <summary>
    /// The last error of a database or file operation: its ErrorCode, its text and who raised it.
    /// </summary>
    public struct ExtendedError
    {
        public string Code;
        public string Description;
        public string Sender;
    }
}
