using CommonData;
using DB.Clases;
using MySql.Data.MySqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Windows.Forms;

namespace BD
{
    #region Enumerados

    /// <summary>
    /// These are the column kinds used when describing a table; TinyInt to BigInt hold 8, 16, 32
    /// and 64 bits, and Text is for strings of up to 255 characters.
    /// </summary>
    public enum DbType
    {
        Text,       // Cadena de caracteres
        LongText,   // Cadena de caracteres, con longitud elevada (> 255 caracteres)
        Binary,     // Campo binario
        TinyInt,    // Entero de 8 bits
        SmallInt,   // Entero de 16 bits
        Int,        // Entero de 32 bits
        BigInt,     // Entero de 64 bits
        Float,      // Punto flotante
        Autonumeric // Campo autonumerico
    }

    /// <summary>
    /// Only Finished marks the end of a backup; Table, Group and Company report progress after each
    /// table, table group or company completes.
    /// </summary>
    public enum BackupState
    {
        Table,      //En proceso, finalizada una tabla
        Finished,   //Se ha terminado
        Company,    //En Proceso, Finalizada una empresa
        Group       //En proceso, finalizado un grupo de tablas
    }

    public enum ServerType
    {
        SqlServer,
        Oracle,
        MySql,
        Access,
        Xml,
        SQLite
    }

    /// <summary>
    /// DatabaseLogin and TrustedConnection are login modes, and NoTNS and TNS are connection modes,
    /// all sharing one enum.
    /// </summary>
    public enum AuthentificationSystem
    {
        DatabaseLogin,
        TrustedConnection,
        NoTNS,
        TNS
    }

    public enum DbRowState
    {
        ToDelete,
        ToUpdate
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
        Errors,
        Fundae
    }

    public enum FieldExists
    {
        /// <summary>
        /// The member name is spelled FieldExits; code that refers to it by name must use that
        /// spelling.
        /// </summary>
        FieldExits,
        FieldNotExists,
        DbError,
    }

    #endregion Enumerados

    #region Eventos y delegados

    public delegate void UpdateDatabaseProgressHandler(Object sender,
                                                       UpdateDatabaseProgressEventArgs e);

    public delegate void UpdateDatabaseFinishedHandler(Object sender,
                                                       EventArgs e);

    /// <summary>
    /// An update step gets the company ID and the open IDB it must run on, and returns whether the
    /// step succeeded.
    /// </summary>
    public delegate bool UpdateMethod(string companyId,
                                      IDB transaction);

    public delegate bool InsertDefaults(string companyId,
                                        IDB transaction);

    /// <summary>
    /// These mirror UpdateMethod and InsertDefaults, but take an TELVORIA instead of an IDB.
    /// </summary>
    public delegate bool NSUpdateMethod(string companyId,
                                      TELVORIA transaction);

    public delegate bool NSInsertDefaults(string companyId,
                                        TELVORIA transaction);

    #endregion Eventos y delegados

    public struct UpdateTableArguments
    {
        public string CompanyId;
        /// <summary>
        /// The field name is spelled CurrentVerion and holds a version number as a double.
        /// </summary>
        public double CurrentVerion;
    }

    public delegate IEnumerable<DbSettings> LoadSettings();
}
