/*
 * Alarm codes with explicit, unordered values. AlarmCancelled is 65535, the largest unsigned
 * 16-bit value.
 */
namespace CommonData.PushSDK
{
    public enum AlarmType
    {
        DoorCloseDetected = 50,
        DoorOpenDetected = 51,
        MachineBeenBroken = 55,
        OutDoorButton = 53,
        DoorBrokenAccidentally = 54,
        TryInvalidVerification = 58,
        AlarmCancelled = 65535
    }
}
