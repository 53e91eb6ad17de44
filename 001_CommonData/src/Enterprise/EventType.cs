/*
 * Event direction or kind. None is 4, after the real kinds.
 */
namespace CommonData.Enterprise
{
    public enum EventType
    {
        EntryEvent = 0,
        ExitEvent = 1,
        MixedEvent = 2,
        AccessEvent = 3,
        None =4
    }
}
