/*
 * Stored procedure name templates. Each ends in a {0} placeholder for string.Format. For example,
 * formatting InsertEventPushSDK with "_A" gives "INSERT_EVENT_PUSHSDK_A".
 */
namespace CommonData.Repositories.StoredProcedures
{
    public static class StoredProcedureNames
    {
        public const string InsertEmployeePushSDK = "INSERT_EMPLOYEE_PUSHSDK{0}";
        public const string FillDeviceWithData = "FILL_DEVICE_WITH_DATA{0}";
        public const string InsertEventPushSDK = "INSERT_EVENT_PUSHSDK{0}";
        public const string InsertFingerprintPushSDK = "INSERT_FINGERPRINT_PUSHSDK{0}";
        public const string InsertFacePushSDK = "INSERT_FACE_PUSHSDK{0}";
    }
}
