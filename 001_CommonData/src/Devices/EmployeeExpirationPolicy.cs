using System.Security.Policy;

namespace CommonData.Devices
{
    /// <summary>
    /// Defines what to do when a user date has expired
    /// </summary>
    public enum EmployeeExpirationPolicy
    {
        /// <summary>
        /// The default value None applies no expiry rule.
        /// </summary>
        None,
        Date,
        Entries,
        DateAndEntries,
    }
}
