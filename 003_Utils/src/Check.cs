namespace Utils
{
    /// <summary>
    /// How the employee id is stored in the device
    /// </summary>
    public enum IdInDevice
    {
        /// <summary>
        /// Members are used by position, so reordering any enum below changes stored or cast
        /// values.
        /// </summary>
        EmployeeCode,
        CardNumber,
    }

    /// <summary>
    /// Devices available in the software
    /// </summary>
    public enum DeviceModel
    {
        ZkFingerprint,
        ZkCard,
        ZkIClockFingerprint,
        ZkIClockCard,
        ZkIFace,
        USBFingerprint,
        ZkCSeries,
        Computer,
    }

    /// <summary>
    /// Type of terminals in the software
    /// </summary>
    public enum DeviceType
    {
        AccessOnly,
        AttendanceAccess,
        AttendanceOnly,
    }

    /// <summary>
    /// Type of incident in the calendar
    /// </summary>
    public enum IncidentType
    {
        EntryIncident,
        ExitIncident,
        MixedIncident,
        AccessIncident,
        None,
    }

    /// <summary>
    /// Type of incident for the terminal
    /// </summary>
    public enum CheckType
    {
        /// <summary>
        /// Separate from IncidentType, which also carries entry, exit and mixed kinds.
        /// </summary>
        AccessIncident,
        AttendanceIncident,
    }

    /// <summary>
    /// Version of the program
    /// </summary>
    public enum Software
    {
        /// <summary>
        /// Selects field widths when reading punch files: Pro uses a two-digit terminal and a
        /// four-digit incident.
        /// </summary>
        ZkTimePro,
        ZkTimeLite,
    }

    /// <summary>
    /// Version of the checks file
    /// </summary>
    public enum CopReader
    {
        OldReader,
        NewReader,
    }

    /// <summary>
    /// Possible values of the access or attendance limits of
    /// the workday
    /// </summary>
    public enum WorkdayLimits
    {
        EntryAndExitInside,
        OnlyEntryInside,
    }

    /// <summary>
    /// Possible values of the calendar of a specific day
    /// </summary>
    public enum AssignedType
    {
        Incident,
        Variant,
        DayType,
    }

    /// <summary>
    /// Possible values of the record on the DB
    /// </summary>
    public enum RecordState
    {
        Untouched,
        New,
        /// <summary>
        /// Kept apart from New so virtual records can be told from ones read in.
        /// </summary>
        NewVirtual,
        ToUpdate
    }

    /// <summary>
    /// Possible values of the operation when saving checks
    /// </summary>
    public enum SaveResult
    {
        AlreadyInDB,
        DBError,
        EmployeeNotExists,
        Saved,
        InvalidDateTime,
    }

    /// <summary>
    /// Holds a check.
    /// </summary>
    public struct Check
    {
        /// <summary>
        /// Index of the header line the check was read under.
        /// </summary>
        public int Group;
        public string Code;
        public string Name;
        public string Time;
        public string Date;
        public string TerminalId;
        public Incident Incident;
        /// <summary>
        /// Holds a DeviceType value cast to int.
        /// </summary>
        public int TerminalType;
    }

    /// <summary>
    /// Holds an employee.
    /// </summary>
    public struct Employee
    {
        public string Code;
        public string Card;
        public string Name;
        public string DepartmentId;
        public string CenterId;
        /// <summary>
        /// Whether the employee was found on lookup.
        /// </summary>
        public bool Exists;
    }

    /// <summary>
    /// Holds a terminal.
    /// </summary>
    public struct Terminal
    {
        public string Code;
        public string Description;
        public DeviceType Type;
        public DeviceModel Model;
        public IdInDevice IdInDevice;
        public string Ip;
        public int Port;
        public int Ethernet;
        public bool Workcode;
    }

    /// <summary>
    /// Holds an incident.
    /// </summary>
    public struct Incident
    {
        public string Code;
        public string Description;
        public CheckType CheckType;
        public IncidentType IncidentType;
        public bool AllowCheck;
    }

    /// <summary>
    /// Holds the calendar information of a day.
    /// </summary>
    public struct CalendarDays
    {
        /// <summary>
        /// Assigned is read according to this kind: an incident, variant or day type code.
        /// </summary>
        public AssignedType AssignedType; // -> Incident, Variant, DayType
        public string Assigned; // -> IncidenceCode, VariantCode, DayTypeCode
        public string WorkdayId;
    }
}
