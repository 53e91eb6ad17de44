namespace CommonData.AccessSettings
{
    /// <summary>
    /// Per-device access entry for one employee. A default instance reports IsEmpty, since the
    /// default AccessMode value 0 is GroupSlots.
    /// </summary>
    public struct UserAccessSettings
    {
        /// <summary>
        /// Device to which user has access
        /// </summary>
        public string DeviceId;

        /// <summary>
        /// Will the employee have access to the device
        /// </summary>
        public bool HasAccess;

        /// <summary>
        /// Indicates if the employee has slot access or group slot access
        /// </summary>
        public AccessMode AccessMode;

        /// <summary>
        /// Slot id 1, this works only if it's UserSlots mode
        /// </summary>
        public string SlotId1;

        /// <summary>
        /// Slot id 2, this works only if it's UserSlots mode
        /// </summary>
        public string SlotId2;

        /// <summary>
        /// Slot id 3, this works only if it's UserSlots mode
        /// </summary>
        public string SlotId3;

        /// <summary>
        /// Group access id, this works only if it's GroupSlots mode
        /// </summary>
        public string GroupId;

        /// <summary>
        /// True only for the all-default struct: null strings, no access and AccessMode 0.
        /// TimeZones is not checked, so a value with only TimeZones set still counts as empty.
        /// </summary>
        public bool IsEmpty => DeviceId == null
            && !HasAccess
            && AccessMode == AccessMode.GroupSlots
            && SlotId1 == null
            && SlotId2 == null
            && SlotId3 == null
            && GroupId == null;


        /// <summary>
        /// Not part of IsEmpty, so filling it alone does not make the settings non-empty.
        /// </summary>
        public System.Collections.Generic.List<TimeSlot> TimeZones;
    }
}
