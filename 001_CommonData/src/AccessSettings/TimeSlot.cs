namespace CommonData.AccessSettings
{
    /// <summary>
    /// A time zone of a user's access settings (UserAccessSettings.TimeZones).
    /// </summary>
    public class TimeSlot
    {
    }
}
