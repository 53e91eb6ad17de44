/*
 * Separates function keys that have no role from keys used as status keys.
 */
namespace CommonData.Communications.FunctionKeys
{
    public enum FunctionKeyPurpose
    {
        Undefined = 0,
        StatusKey = 1

    }
}
