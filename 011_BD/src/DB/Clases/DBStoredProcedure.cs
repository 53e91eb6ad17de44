/*
 * Describes one stored procedure by its base name, the version it belongs to and whether and in
 * which version it became obsolete, and builds per-company names and, for SQL Server only, its
 * text.
 */
using System;
using System.Data.Common;

namespace DB.Clases
{
    public partial class DBStoredProcedure
    {
        /// <summary>
        /// Base name, kept apart from the company ID so each company gets its own procedure name.
        /// </summary>
        protected string m_procedureName;

        public double Version { get; private set; }
        public bool IsObsolete { get; private set; }
        public double ObsoletedInVersion { get; private set; }

        public DBStoredProcedure(
            string procedureName,
            double version,
            bool isObsolete,
            double obsoletedInVersion = 0
            )
        {
            m_procedureName = procedureName;
            Version = version;
            IsObsolete = isObsolete;
            ObsoletedInVersion = obsoletedInVersion;
        }

        public string GetStoredProcedureForDatabase(BD.ServerType serverType,
                                                    string companyID
                                                   )
        {
            switch (serverType)
            {
                case BD.ServerType.SqlServer:
                    return GetSQLServerStoredProcedure(companyID);
                default:
                    break;
            }
            // Every server type except SqlServer, such as Oracle or SQLite, reaches here and gets
            // an empty string.
            return string.Empty;
        }

        public string GetProcedureName(string companyID)
        {
            // The company ID is appended with no separator, e.g. base "GetData" and company "01"
            // give "GetData01".
            return String.Format("{0}{1}",
                                 m_procedureName,
                                 companyID
                                 );
        }
    }
}
