/*
 * Category of a device command, numbered explicitly from 0 to 9. A new category needs the next
 * free value.
 */
namespace CommonData.EnterpriseRepository
{
    public enum DeviceCommandType
    {
        Employee = 0,
        Fingerprint = 1,
        Card = 2,
        Event = 3,
        Password = 4,
        Combination = 5,
        Punch = 6,
        EmployeePhoto = 7,
        Operation=8,
        EnrollFingerprint = 9,
    }
}
