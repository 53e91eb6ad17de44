/*
 * Pattern that matches any input beginning with ten binary digits.
 */
namespace CommonData.PushSDK
{
    static class ValueFormats
    {
        public const string TRANSFLAGEXPRESSION = "^([0-1]){10}";
    }
}
