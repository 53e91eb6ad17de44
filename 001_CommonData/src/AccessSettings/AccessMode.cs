/*
 * Chooses whether access uses individual user slots or group slots.
 */
namespace CommonData.AccessSettings
{
    public enum AccessMode
    {
        UserSlots = 1,
        GroupSlots = 0
    }
}
