/*
 * Says whether a punch event comes from function keys or workcodes.
 */
namespace CommonData.Devices
{
    public enum EventPunchType
    {
        FunctionKeys=0,
        Workcode=1,
    }
}
