namespace Utils
{
    /// <summary>
    /// Code lengths of the Lite software (the old punch file keeps 5-digit employee codes).
    /// </summary>
    public static class LiteCodeLength
    {
        public const int EmployeeId = 5;
    }
}
