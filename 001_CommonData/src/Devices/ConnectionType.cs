/*
 * Ways to reach a device. The values are implicit, starting at zero.
 */
namespace CommonData.Devices
{
    public enum ConnectionType
    {
        ZKSDK,
        PushSDK,
        ZKProto,
        Mobile
    }
}
