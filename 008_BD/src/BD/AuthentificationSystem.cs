/*
 * Declares the shared enums, one argument struct and the delegate signatures used for database
 * connection, backup, schema updates and progress reporting. The update and default-insert
 * delegates all take a company id and a transaction object, which is IDB for the plain pair and
 * TELVORIA for the NS pair, and return bool. The two event handler delegates follow the standard
 * sender and event-args shape.
 */
using System;
using System.Collections.Generic;

namespace BD
{
    public enum AuthentificationSystem
    {
        DatabaseLogin,
        TrustedConnection,
        NoTNS,
        TNS
    }

    public enum BackupState
    {
        Table,
        Finished,
        Company,
        Group
    }

    public enum DbGroup
    {
        Employees,
        Centre,
        Department,
        AttenandancePunches,
        AccessPunches,
        Events,
        ReportTemplates,
        Terminals,
        Calendars,
        Workdays,
        Closure,
        Petitions,
        Payroll,
        Profiles,
        Visitors,
        Logs,
        System,
        None,
        AttendancePhotos,
        Settings,
        Errors
    }

    /// <summary>
    /// Public fields on a struct, so it is copied by value and a default instance has CurrentVerion
    /// 0 and CompanyId null.
    /// </summary>
    public struct UpdateTableArguments
    {
        public double CurrentVerion;
        public string CompanyId;
    }

    public enum DbRowState
    {
        ToDelete,
        ToUpdate
    }

    /// <summary>
    /// Members get implicit values 0 to 8 in declaration order, so inserting or reordering members
    /// changes the number behind each name.
    /// </summary>
    public enum DbType
    {
        Text,
        LongText,
        Binary,
        TinyInt,
        SmallInt,
        Int,
        BigInt,
        Float,
        Autonumeric
    }

    /// <summary>
    /// A three-way result, so a database error is reported apart from a field that is simply
    /// absent.
    /// </summary>
    public enum FieldExists
    {
        FieldExits,
        FieldNotExists,
        DbError
    }

    /// <summary>
    /// The NS-prefixed delegates mirror these but take an TELVORIA transaction. Each returns false
    /// when the step fails.
    /// </summary>
    public delegate bool InsertDefaults(string companyId, IDB transaction);

    public delegate IEnumerable<DbSettings> LoadSettings();

    public delegate bool NSInsertDefaults(string companyId, TELVORIA transaction);

    public delegate bool NSUpdateMethod(string companyId, TELVORIA transaction);

    public enum ServerType
    {
        SqlServer,
        Oracle,
        MySql,
        Access,    
        Xml ,
        SQLite      
    }

    public delegate void UpdateDatabaseFinishedHandler(Object sender, EventArgs e);

    public delegate void UpdateDatabaseProgressHandler(Object sender, UpdateDatabaseProgressEventArgs e);

    public delegate bool UpdateMethod(string companyId, IDB transaction);
}
