/*
 * Supported device families. The values are implicit, so reordering the members changes their
 * numbers.
 */
namespace CommonData.Devices
{
    public enum DeviceModel
    {
        ZkFingerprint,
        ZkCard,
        ZkIClockFingerprint,
        ZkIClockCard,
        ZkIface,
        ZkCSeries,
        ZkIFaceNoFingerprint,
        ZkZMMFingerprint,
        ZkZMMCard
    }
}
