/*
 * Manages the schema of a database made of shared system tables and per-company tables; concrete
 * subclasses fill both table lists through AddTables1_0 while the base constructor runs. Create,
 * upgrade and drop operations walk those lists and hand each step to a DbTable method, passing an
 * IDB transaction and a company id, with an empty id for system tables. Upgrades compare each
 * table's version numbers with the version the caller says the database is at, run in one
 * transaction that is committed only when every checked step succeeded, and can run on a
 * BackgroundWorker that relays progress and completion through this class's events. Two
 * switch-based methods map a DbGroup to related groups, one for loading and one for deletion.
 */
namespace BD
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Runtime.ExceptionServices;
    using System.Security;

    #region UpdateDatabaseProgressHandler

    /// <summary>
    /// Event args used by UpdateDatabaseProgressHandler
    /// </summary>
    public sealed class UpdateDatabaseProgressEventArgs
    {
        /// <summary>
        /// Total reported by a progress step; the company update sends either the number of tables
        /// to update or twice that number.
        /// </summary>
        private int m_tablesToUpdate;
        /// <summary>
        /// Position reached, 1-based, counted against the total above.
        /// </summary>
        private int m_tablesUpdated;

        /// <summary>
        /// Creates a new instance of UpdateDatabaseProgressEventArgs
        /// </summary>
        /// <param name="tablesToUpdate">Total number of tables that needs updating</param>
        /// <param name="tablesUpdated">Number of actual table being updated</param>
        public UpdateDatabaseProgressEventArgs(int tablesToUpdate, int tablesUpdated)
        {
            m_tablesToUpdate = tablesToUpdate;
            m_tablesUpdated = tablesUpdated;
        }

        /// <summary>
        /// Total number of tables that needs updating
        /// </summary>
        public int TablesToUpdate
        {
            get
            {
                return m_tablesToUpdate;
            }
        }

        /// <summary>
        /// Number of actual table being updated
        /// </summary>
        public int TablesUpdated
        {
            get
            {
                return m_tablesUpdated;
            }
        }
    }

    #endregion

    /// <summary>
    /// Base class used to define a database.
    /// </summary>
    public abstract class DbManagerBase
    {
        /// <summary>
        /// Per-company table definitions, filled by the subclass in AddTables1_0. GetAllTables and
        /// Tables return this same list object, so changes made through them affect every operation
        /// here.
        /// </summary>
        protected List<DbTable> _tables;
        /// <summary>
        /// System table definitions; creation and upgrade pass an empty company id for these.
        /// </summary>
        protected List<DbTable> _systemTables;

        /// <summary>
        /// Used as the caption of the error box shown by UpdateSystemTables.
        /// </summary>
        protected string m_applicationName;

        /// <summary>
        /// Set by UpdateVersion and disposed and cleared when the worker completes.
        /// LaunchCompanyTablesUpdate reports progress only while this is non-null, so a synchronous
        /// update made when no worker exists reports nothing.
        /// </summary>
        protected BackgroundWorker m_bw;

        protected string m_centerLabel;
        protected string m_departmentLabel;
        /// <summary>
        /// Backing field for IgnoreDefaults; false until set.
        /// </summary>
        private bool m_ignoreDefaults = false;

        #region Construction

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public DbManagerBase()
        {
            // Both lists must exist before AddTables1_0 runs, because the override fills them. It
            // is called from this constructor, so it runs before the derived class's own
            // constructor body.
            _systemTables = new List<DbTable>();

            _tables = new List<DbTable>();
            AddTables1_0();
        }

        #endregion

        #region Events

        /// <summary>
        /// Event triggered when a new portion of a table is updated
        /// </summary>
        public event UpdateDatabaseProgressHandler UpdateDatabaseProgress;

        /// <summary>
        /// Event triggered when the process of updatint the database has ended
        /// </summary>
        public event UpdateDatabaseFinishedHandler UpdateDatabaseFinished;

        #endregion

        #region Methods

        #region Abstract Methods

        /// <summary>
        /// Abstract method that adds the tables for the 1.0 version of the DB. Must be implemented by derived classes.
        /// </summary>
        protected abstract void AddTables1_0();

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Gets a list with all the companies currently defined in the company detail table.
        /// </summary>
        public List<string> LoadCompanies()
        {
            // The result is read row by row from the Codigo column of EMPRESAS and the reader is
            // closed afterwards; an empty table gives an empty list, not null.
            IDB p_oConnection;
            List<string> listCompanies = new List<string>();

            p_oConnection = IDB.Create("SELECT Codigo FROM EMPRESAS");
            while (p_oConnection.Read())
            {
                listCompanies.Add(p_oConnection.GetString("Codigo"));
            }
            p_oConnection.CloseReader();
            return listCompanies;
        }

        /// <summary>
        /// Generates a list with all the tables to delete.
        /// </summary>
        public Dictionary<string, List<DbGroup>> LoadAllTables()
        {
            // Each company code maps to its own new list from getAllDependencies. Dictionary.Add
            // throws ArgumentException if the query returns the same code twice.
            Dictionary<string, List<DbGroup>> dictGroups = new Dictionary<string, List<DbGroup>>();
            List<string> companies = this.LoadCompanies();

            if (companies.Count > 0)
            {
                for (int i = 0; i < companies.Count; i++)
                {
                    dictGroups.Add(companies[i], this.getAllDependencies());
                }

                return dictGroups;
            }
            // No companies gives null rather than an empty dictionary.
            return null;
        }

        public DbTable[] GetTablesByGroup(DbGroup dbgroup)
        {
            DbTable[] dbTables;
            // Obsolete tables are left out in both branches.
            dbTables = _tables.Where(table => table.DatabaseGroup == dbgroup && !table.IsObsolete).ToArray();
            // For the System group the result comes from _systemTables instead, replacing the
            // first filter's result.
            if (dbgroup == DbGroup.System)
            {
                dbTables = _systemTables.Where(table => table.DatabaseGroup == dbgroup && !table.IsObsolete).ToArray();
            }
            return dbTables;
        }

        
        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<DbTable> GetAllTables()
        {            
            return _tables;
        }

        /// <summary>
        /// Returns the group followed by the groups it needs, expanded recursively, and duplicates
        /// are kept. Workdays gives [Workdays, Events, Payroll]. Employees gives [Employees,
        /// Department, Centre, Workdays, Events, Payroll, Calendars, Profiles]. AccessPunches gives
        /// itself plus those eight, nine entries in all.
        /// </summary>
        public List<DbGroup> GetDependenciesByGroup(DbGroup group)
        {
            List<DbGroup> dbgroups = new List<DbGroup>();

            switch (group)
            {
                case DbGroup.AttenandancePunches:
                case DbGroup.AccessPunches:
                case DbGroup.Closure:
                    dbgroups.Add(group);
                    dbgroups = dbgroups.Concat(this.GetDependenciesByGroup(DbGroup.Employees)).ToList();
                    return dbgroups;
                case DbGroup.Petitions:
                case DbGroup.Logs:
                    dbgroups.Add(group);
                    dbgroups = dbgroups.Concat(this.GetDependenciesByGroup(DbGroup.Employees)).ToList();
                    // Petitions and Logs also pull in System, so Petitions gives 1 + 8 + 1 = 10
                    // entries.
                    dbgroups = dbgroups.Concat(this.GetDependenciesByGroup(DbGroup.System)).ToList();
                    return dbgroups;
                case DbGroup.Employees:
                    dbgroups.Add(group);
                    dbgroups = dbgroups.Concat(GetDependenciesByGroup(DbGroup.Department)).ToList();
                    dbgroups = dbgroups.Concat(GetDependenciesByGroup(DbGroup.Centre)).ToList();
                    dbgroups = dbgroups.Concat(GetDependenciesByGroup(DbGroup.Workdays)).ToList();
                    // Calendars and Profiles are added directly rather than through recursion,
                    // because their own cases call back into Employees and would never end.
                    dbgroups.Add(DbGroup.Calendars);
                    dbgroups.Add(DbGroup.Profiles);
                    return dbgroups;
                case DbGroup.Calendars:
                case DbGroup.Profiles:
                    // The list starts with Employees, not with the group asked for, though it
                    // still contains Calendars and Profiles near its end.
                    return this.GetDependenciesByGroup(DbGroup.Employees);
                case DbGroup.Events:
                case DbGroup.Department:
                case DbGroup.ReportTemplates:
                case DbGroup.Payroll:
                case DbGroup.System:
                case DbGroup.Terminals:
                case DbGroup.Centre:
                case DbGroup.Visitors:
                    dbgroups.Add(group);
                    return dbgroups;
                case DbGroup.Workdays:
                    dbgroups.Add(group);
                    dbgroups = dbgroups.Concat(GetDependenciesByGroup(DbGroup.Events)).ToList();
                    dbgroups = dbgroups.Concat(GetDependenciesByGroup(DbGroup.Payroll)).ToList();
                    return dbgroups;
                // AttendancePhotos expands through AttenandancePunches and then Employees:
                // [AttendancePhotos, AttenandancePunches] plus the eight Employees entries.
                case DbGroup.AttendancePhotos:
                    dbgroups.Add(group);
                    dbgroups = dbgroups.Concat(GetDependenciesByGroup(DbGroup.AttenandancePunches)).ToList();
                    return dbgroups;
                // Any group without a case gives null rather than an empty list.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Deletion direction: returns the group followed by the groups whose data would have to go
        /// with it. Employees gives [Employees, Profiles, AttenandancePunches, AttendancePhotos,
        /// AccessPunches, Petitions, Logs, Closure], eight entries. Centre, Department, Calendars
        /// and Workdays each put themselves before those eight, nine entries in all.
        /// </summary>
        public List<DbGroup> GetDependenciesByGroupToDel(DbGroup group)
        {
            List<DbGroup> dbgroups = new List<DbGroup>();

            switch (group)
            {
                case DbGroup.Centre:
                case DbGroup.Department:
                case DbGroup.Calendars:
                case DbGroup.Workdays:
                    dbgroups.Add(group);
                    dbgroups = dbgroups.Concat(GetDependenciesByGroupToDel(DbGroup.Employees)).ToList();
                    return dbgroups;
                case DbGroup.Employees:
                    dbgroups.Add(group);
                    // Profiles is added directly because the Profiles case recurses into
                    // Employees; calling it from here would loop without end.
                    dbgroups.Add(DbGroup.Profiles);
                    dbgroups = dbgroups.Concat(GetDependenciesByGroupToDel(DbGroup.AttenandancePunches)).ToList();

                    dbgroups = dbgroups.Concat(GetDependenciesByGroupToDel(DbGroup.AccessPunches)).ToList();

                    dbgroups = dbgroups.Concat(GetDependenciesByGroupToDel(DbGroup.Petitions)).ToList();
                    dbgroups = dbgroups.Concat(GetDependenciesByGroupToDel(DbGroup.Logs)).ToList();                   
                    dbgroups = dbgroups.Concat(GetDependenciesByGroupToDel(DbGroup.Closure)).ToList();
                   
                    return dbgroups;

                // Events gives [Events, Calendars, Workdays] plus the eight Employees entries,
                // eleven entries in all.
                case DbGroup.Events:
                    dbgroups.Add(group);
                    dbgroups.Add(DbGroup.Calendars);
                    dbgroups = dbgroups.Concat(GetDependenciesByGroupToDel(DbGroup.Workdays)).ToList();
                    return dbgroups;


                case DbGroup.Payroll:
                    dbgroups.Add(group);
                    dbgroups = dbgroups.Concat(GetDependenciesByGroupToDel(DbGroup.Workdays)).ToList();
                    return dbgroups;

                case DbGroup.AccessPunches:
                case DbGroup.ReportTemplates:
                case DbGroup.Terminals:                
                case DbGroup.Closure:
                case DbGroup.Petitions:
                case DbGroup.Visitors:
                case DbGroup.Logs:
                case DbGroup.AttendancePhotos:
                    dbgroups.Add(group);
                    return dbgroups;
                case DbGroup.Profiles:
                    // Returns the Employees list, which begins with Employees and holds Profiles
                    // second.
                    return GetDependenciesByGroupToDel(DbGroup.Employees);
                // System gives [System, Petitions, Logs].
                case DbGroup.System:
                    dbgroups.Add(group);
                    dbgroups = dbgroups.Concat(GetDependenciesByGroupToDel(DbGroup.Petitions)).ToList();
                    dbgroups = dbgroups.Concat(GetDependenciesByGroupToDel(DbGroup.Logs)).ToList();
                    return dbgroups;
                // AttenandancePunches gives [AttenandancePunches, AttendancePhotos].
                case DbGroup.AttenandancePunches:
                    dbgroups.Add(group);
                    dbgroups = dbgroups.Concat(GetDependenciesByGroupToDel(DbGroup.AttendancePhotos)).ToList();
                    return dbgroups;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Fixed list of eighteen groups, each of which has a case in both switch methods above. A
        /// new list is built on every call, so a caller can change it without affecting others.
        /// </summary>
        public List<DbGroup> getAllDependencies()
        {
            List<DbGroup> listgroups = new List<DbGroup>()
                                            { 
                                                DbGroup.AccessPunches,
                                                DbGroup.AttenandancePunches,
                                                DbGroup.Calendars,
                                                DbGroup.Centre,
                                                DbGroup.Closure,
                                                DbGroup.Department,
                                                DbGroup.Employees,
                                                DbGroup.Events,
                                                DbGroup.Logs,
                                                DbGroup.Petitions,
                                                DbGroup.Payroll,
                                                DbGroup.Profiles,
                                                DbGroup.ReportTemplates,
                                                DbGroup.System,
                                                DbGroup.Terminals,
                                                DbGroup.Visitors,
                                                DbGroup.Workdays,
                                                DbGroup.AttendancePhotos 
                                                 
                                            };

            return listgroups;
        }

        /// <summary>
        /// Creates the system tables. System tables contain the Configuration or Company tables. Not data is inserted by default.
        /// </summary>
        public bool CreateSystemTables()
        {
            // Opens its own transaction rather than taking one from the caller, and commits or
            // rolls it back before returning.
            IDB transaction = IDB.Create();
            bool result = true;
            // The loop stops at the first failed creation. Tables that already exist are skipped,
            // so calling this again only creates missing ones.
            for (int i = 0; result && i < _systemTables.Count; ++i)
            {
                if (!transaction.TransactionTableExists(_systemTables[i].TableName)) 
                { 
                    result = _systemTables[i].CreateTable(string.Empty, transaction); 
                }
            }
            if (result)
            {
                // A failed commit also makes the method return false.
                result = transaction.CommitTransaction();
            }
            else
            {
                transaction.RollbackTransaction();
            }
            return result;
        }

        /// <summary>
        /// Creates the company tables. Company tables contain all the data relative to a company. No data is inserted by default.
        /// </summary>
        public bool CreateTables(string companyId, IDB transaction)
        {
            // Works in the caller's transaction and neither commits nor rolls back. It stops at
            // the first failure and skips obsolete tables.
            bool result = true;
            for (int i = 0; result && i < _tables.Count; ++i)
            {
                if (!_tables[i].IsObsolete)
                {
                    result = _tables[i].CreateTable(companyId, transaction);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates the tables from a given version
        /// </summary>
        public bool CreateTablesFromVersion(string companyId, IDB transaction, double version)
        {
            bool result = true;
            for (int i = 0; result && i < _tables.Count; ++i)
            {
                // A table is included unless it was made obsolete at or before the given version.
                // With version 3, a table obsoleted in 4 is created and one obsoleted in 3 is
                // skipped.
                if (!_tables[i].IsObsolete || (_tables[i].IsObsolete && _tables[i].ObsoletedInVersion > version)) 
                {
                    result = _tables[i].CreateFromVersionTable(companyId, version, true, transaction);     
                }
            }
            return result;
        }

        /// <summary>
        /// Creates the tables from a given version
        /// </summary>
        public bool CreateGroupTablesFromVersion(string companyId, DbGroup dbGroup, IDB transaction, double version)
        {
            bool result = true;
            // The group filter keeps obsolete tables; the version check below decides whether each
            // is used.
            List<DbTable> tablesGroup = _tables.Where(t => t.DatabaseGroup == dbGroup).ToList();
            for (int i = 0; result && i < tablesGroup.Count; ++i)
            {
                if (!tablesGroup[i].IsObsolete || (tablesGroup[i].IsObsolete && tablesGroup[i].ObsoletedInVersion > version))
                {
                    result = tablesGroup[i].CreateFromVersionTable(companyId, version, true, transaction);
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the tables from a given version
        /// </summary>
        public bool DeleteTablesFromVersion(string companyId, IDB transaction, double version)
        {
            bool result = true;
            for (int i = 0; result && i < _tables.Count; ++i)
            {
                // Same version filter as creation, but each chosen table is dropped; the loop
                // stops at the first failure.
                if (!_tables[i].IsObsolete || (_tables[i].IsObsolete && _tables[i].ObsoletedInVersion > version))
                {
                    result = _tables[i].DropTable(companyId, transaction);
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the tables from a given version
        /// </summary>
        public bool DeleteGroupTablesFromVersion(string companyId, DbGroup dbGroup, IDB transaction, double version)
        {
            bool result = true;
            List<DbTable> tablesGroup = _tables.Where(t => t.DatabaseGroup == dbGroup).ToList();
            for (int i = 0; result && i < tablesGroup.Count; ++i)
            {
                if (!tablesGroup[i].IsObsolete || (tablesGroup[i].IsObsolete && tablesGroup[i].ObsoletedInVersion > version))
                {
                    result = tablesGroup[i].DropTable(companyId, transaction);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates the obsoleted tables. Obsoleted tables are tables still used for compatibility purposes.
        /// </summary>
        public bool CreateObsoletedTables(string companyId, IDB transaction, double version)
        {
            bool result = true;
            for (int i = 0; result && i < _tables.Count; ++i)
            {
                // Only tables that became obsolete after the given version are created, and this
                // uses the plain CreateTable rather than the version-aware one.
                if (_tables[i].IsObsolete && _tables[i].ObsoletedInVersion > version)
                {
                    result = _tables[i].CreateTable(companyId, transaction);
                }
            }
            return result;
        }

        /// <summary>
        /// Drop tables for a given companyId. Will delete all info on this company.
        /// </summary>
        public bool DropTables(string companyId, IDB transaction)
        {
            //No dropeamos las tablas de sistema.
            bool result = true;
            
            // Unlike the creation loops this does not stop on failure: every table is attempted
            // and &= makes the result false if any drop failed. Only _tables is walked, so the
            // system list is not touched here.
            for (int i = 0; i < _tables.Count; ++i)
            {
                result &= _tables[i].DropTable(companyId, transaction);   
            }
            return result;
        }

        /// <summary>
        /// Drop tables from an especific list for a given companyId. Will delete all info on this company.
        /// </summary>
        public bool DropTables(string companyId, IDB transaction, List<DbTable> listDbTable)
        {
            //No dropeamos las tablas de sistema.
            bool result = true;

            // Same keep-going behaviour as above, over whatever list the caller supplies.
            for (int i = 0; i < listDbTable.Count; ++i)
            {
                result &= listDbTable[i].DropTable(companyId, transaction);
            }
            return result;
        }

        /// <summary>
        /// Drop table for a given companyId. Will delete all info on this company.
        /// </summary>
        /// <param name="companyId">Company id</param>
        /// <param name="transaction">Transaction</param>
        /// <param name="table">Table to delete</param>
        public bool DropTable(string companyId, IDB transaction, DbTable table)
        {
            return table.DropTable(companyId, transaction);
        }

        /// <summary>
        /// Updates the database. If a company id is specified, updates the company table instead of the system tables.
        /// </summary>
        public bool UpdateVersionSynchronous(string companyId, double currentVersion)
        {
            bool result;
            // Only null selects the system path; an empty string goes to the company path. Runs on
            // the calling thread.
            result = (companyId == null) ?
                LaunchSystemTablesUpdate(currentVersion) :
                LaunchCompanyTablesUpdate(companyId, currentVersion);
            return result;
        }

        /// <summary>
        /// Updates the database. If a company id is specified, updates the company table instead of the system tables.
        /// </summary>
        public void UpdateVersion(string companyId, double currentVersion)
        {
            // Each call builds a new worker and overwrites the field. All three handlers are
            // attached before RunWorkerAsync. DoWork runs on a thread-pool thread. ProgressChanged
            // and RunWorkerCompleted are raised through the synchronization context of the
            // starting thread, such as a WinForms UI thread.
            m_bw = new BackgroundWorker();
            m_bw.WorkerReportsProgress = true;
            m_bw.DoWork += new DoWorkEventHandler(m_bw_DoWork);
            m_bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_bw_RunWorkerCompleted);
            m_bw.ProgressChanged += new ProgressChangedEventHandler(m_bw_ProgressChanged);
            // Both values travel to m_bw_DoWork inside this argument object; null CompanyId again
            // selects the system update.
            m_bw.RunWorkerAsync(new UpdateTableArguments { CurrentVerion = currentVersion, CompanyId=companyId });
        }

        /// <summary>
        /// Updates every system table to the current version.
        /// </summary>
        public bool UpdateSystemTables(double currentVersion)
        {
            // System tables only. On failure the text from IDB.Err.Description is shown with
            // ApplicationName as the caption.
            bool updateOk = LaunchSystemTablesUpdate(currentVersion);

            if (!updateOk)
            {
                MessageBox.Show(IDB.Err.Description, m_applicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return updateOk;
        }

        /// <summary>
        /// Updates every table to match the definition set on this DB generator. Launch as an external thread.
        /// Updates system tables.
        /// </summary>
        protected bool LaunchSystemTablesUpdate(double currentVersion)
        {
            bool result = true;
            // Only tables whose definition version is above the database version are touched. With
            // currentVersion 2.0, a table at 2.5 is updated and one at 2.0 is not.
            DbTable[] tablesToUpdate = _systemTables.Where(table => table.CurrentVersion > currentVersion).ToArray();

            IDB transaction = IDB.Create();

            #region Arreglar claves primarias
            // For each table the primary key is dropped if the table existed, then the table is
            // created or given new columns, then the key is rebuilt. Keys are dropped first and
            // rebuilt last, so the key is never in place while the columns change. The loop ends
            // at the first failure.
            for (int i = 0; i < tablesToUpdate.Length && result != false; ++i)
            {
                bool tableAlreadyExisted = transaction.TransactionTableExists(tablesToUpdate[i].TableName);

                if (tableAlreadyExisted)
                {
                    result = tablesToUpdate[i].DropPrimaryKey(string.Empty, transaction, currentVersion);
                }

                if (result)
                {
                    // A table introduced after the database version is created only when it is
                    // missing. If it already exists, it gets only the key drop and rebuild, with
                    // no column changes.
                    if (tablesToUpdate[i].CreationVersion > currentVersion)
                    {
                        if (!tableAlreadyExisted)
                        {
                            result = tablesToUpdate[i].CreateTable(string.Empty, transaction);
                        }
                    }
                    else
                    {
                        result = tablesToUpdate[i].AddColumns(string.Empty, transaction, currentVersion);
                    }
                }

                if (result)
                {
                    if (tableAlreadyExisted)
                    {
                        result = tablesToUpdate[i].RebuildPrimaryKey(string.Empty, transaction, currentVersion);
                    }
                }
            }
            #endregion

            #region Arreglar l'estructura de la taula
            // Column drops run in a separate second pass, after every table has had its columns
            // added, and only for tables that already existed at the database version.
            for (int i = 0; i < tablesToUpdate.Length && result != false; ++i)
            {
                if (tablesToUpdate[i].CreationVersion <= currentVersion)
                {
                    result = tablesToUpdate[i].DropColumns(string.Empty, transaction, currentVersion);
                }
            }
            #endregion

            if (result)
            {
                result = transaction.CommitTransaction();
            }

            // Also reached when the commit itself returns false, so a rollback follows a failed
            // commit.
            if (!result)
            {
                transaction.RollbackTransaction();
            }

            return result;
        }

        /// <summary>
        /// Updates every table to match the definition set on this DB generator. Launch as an external thread.
        /// </summary>
        /// <param name="companyId">Company identifier</param>
        /// <param name="currentVersion">Current version of the tables</param>
        protected virtual bool LaunchCompanyTablesUpdate(string companyId, double currentVersion)
        {
            bool result = true;

            IDB transaction = IDB.Create();

            #region Opcional - Cambiar nombres de tablas

            // Renames come first, for tables whose NameVersion is above the database version,
            // before any structural pass.
            DbTable[] tablesToChangeName = _tables.Where(table => table.NameVersion > currentVersion).ToArray();

            for (int i = 0; result && i < tablesToChangeName.Length; ++i)
            {
                tablesToChangeName[i].ChangeTableName(transaction, companyId, currentVersion);
            }

            #endregion

            DbTable[] tablesToUpdate = _tables.Where(table => table.CurrentVersion > currentVersion).ToArray();

            #region Arreglar claves primarias

            for (int j = 0; j < tablesToUpdate.Length && result != false; ++j)
            {

                // The physical name is TableName with the company id appended; for example,
                // TableName "X" and company "01" give "X01".
                bool tableAlreadyExisted = transaction.TransactionTableExists(tablesToUpdate[j].TableName + companyId);

                if (tableAlreadyExisted)
                {
                    result = tablesToUpdate[j].DropPrimaryKey(companyId, transaction, currentVersion);
                }

                if (result)
                {
                    if (tablesToUpdate[j].CreationVersion > currentVersion)
                    {
                        if (!tableAlreadyExisted)
                        {
                            result = tablesToUpdate[j].CreateTable(companyId, transaction);

                            // Only a table created in this pass gets its optional
                            // InsertUpdateMethod. That delegate runs in the same transaction and
                            // company.
                            if (result && tablesToUpdate[j].InsertUpdateMethod != null)
                            {
                                result = tablesToUpdate[j].InsertUpdateMethod(companyId, transaction);
                            }

                        }
                    }
                    else
                    {
                        result = tablesToUpdate[j].AddColumns(companyId, transaction, currentVersion);
                    }
                }

                if (result)
                {
                    if (tableAlreadyExisted)
                    {
                        result = tablesToUpdate[j].RebuildPrimaryKey(companyId, transaction, currentVersion);
                    }
                }

                //notify doing table fixes
                if (result && (m_bw != null))
                {
                    // First progress series: after each successful table, position j + 1 out of N
                    // tables.
                    m_bw.ReportProgress(0, new UpdateDatabaseProgressEventArgs(tablesToUpdate.Length, j + 1));
                }
            }

            #endregion

            #region Opcional - Cambios de valores en campos

            // Value updates run after every table has had columns added and before any column is
            // dropped; the pass stops at the first delegate returning false.
            for (int i = 0; result && i < tablesToUpdate.Length; ++i)
            {
                if (tablesToUpdate[i].UpdateMethod != null)
                {
                    result = tablesToUpdate[i].UpdateMethod(companyId, transaction);
                }
            }

            #endregion

            #region Arreglar l'estructura de la taula
            for (int i = 0; result && i < tablesToUpdate.Length; ++i)
            {
                if (tablesToUpdate[i].CreationVersion <= currentVersion)
                {
                    result = tablesToUpdate[i].DropColumns(companyId, transaction, currentVersion);
                }

                //notify doing physical changes in table
                if (result && (m_bw != null))
                {
                    // Second progress series with total 2N and position 2i + 1. For N = 3 it
                    // reports 1/6, 3/6 and 5/6.
                    m_bw.ReportProgress(0, new UpdateDatabaseProgressEventArgs(tablesToUpdate.Length * 2, i * 2 + 1));
                }
            }
            #endregion

            #region Drop obsoleted tables
            
            // Obsolete tables that went obsolete after the database version are dropped with a
            // plain DROP TABLE on TableName plus company id.
            for (int i = 0; result && i < _tables.Count; i++)
            {
                if (_tables[i].IsObsolete && (_tables[i].ObsoletedInVersion > currentVersion))
                {
                    transaction.TransactionalNonQuery(string.Format("DROP TABLE {0}{1}", _tables[i].TableName, companyId));
                }
            }
            #endregion


            #region Actualitzar taula empreses

            if (result)
            {
                // Stores LastVersionString in UltimaVersion for the EMPRESAS row whose Codigo is
                // the company id. Single quotes are doubled for the SQL literal, so O'B is written
                // as 'O''B', and a null id matches ''.
                result = transaction.TransactionSave("EMPRESAS", new string[] { "UltimaVersion" },
                    new string[] { LastVersionString }, "Codigo = '" + (companyId ?? string.Empty).Replace("'", "''") + "'");
            }

            #endregion

            if (result)
            {
                // Commit happens only after the version row is saved, so the stored version
                // changes only together with the schema.
                result = transaction.CommitTransaction();
            }

            if (!result)
            {
                transaction.RollbackTransaction();
            }

            return result;
        }

        #endregion

        #endregion

        #region Events

        void m_bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised with empty EventArgs whether or not the update succeeded.
            if (UpdateDatabaseFinished != null)
            {
                UpdateDatabaseFinished(this, new EventArgs());
            }

            if (m_bw != null)
            {
                // The worker is disposed and the field cleared, so later synchronous updates stop
                // reporting progress.
                m_bw.Dispose();
                m_bw = null;
            }
        }

        /// <summary>
        /// Event triggered on BackgroundWorker DoWork event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        void m_bw_DoWork(object sender, DoWorkEventArgs e)
        {
            bool result;

            // Same dispatch as UpdateVersionSynchronous, with the argument unpacked from the
            // object passed to RunWorkerAsync.
            result = (((UpdateTableArguments)e.Argument).CompanyId == null) ?
                LaunchSystemTablesUpdate(((UpdateTableArguments)e.Argument).CurrentVerion) :
                LaunchCompanyTablesUpdate(((UpdateTableArguments)e.Argument).CompanyId, ((UpdateTableArguments)e.Argument).CurrentVerion);

            if (!result)
            {
                // Called from the DoWork handler, so the box opens on the worker thread, with a
                // fixed caption rather than ApplicationName.
                MessageBox.Show(IDB.Err.Description,
                    "Database update",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Event triggered on BackgroundWorker ProgressChanged event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        void m_bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (UpdateDatabaseProgress != null)
            {
                // The cast holds because every ReportProgress call in this class passes an
                // UpdateDatabaseProgressEventArgs.
                UpdateDatabaseProgress(this, (UpdateDatabaseProgressEventArgs)e.UserState);
            }
        }

        #endregion

        #region Properties

        public List<DbTable> Tables
        {
            get
            {
                return _tables;
            }
        }

        public List<DbTable> SystemTables
        {
            get
            {
                return _systemTables;
            }
        }

        /// <summary>
        /// Last version of the table specifications
        /// </summary>
        public double CurrentVersion
        {
            get
            {
                // Highest CurrentVersion over both lists. Enumerable.Max on doubles throws
                // InvalidOperationException when both lists are empty.
                double version = _tables.Concat(_systemTables).Max(table => table.CurrentVersion);
                return version;
            }
        }

        /// <summary>
        /// Returns the current version as a valid version string (12.1 for instance)
        /// This string will be the one stored as last update version for this DB
        /// </summary>
        public string LastVersionString
        {
            get
            {
                // ToString follows the current culture, so a comma decimal separator is turned
                // into a dot; 12,1 becomes "12.1".
                return CurrentVersion.ToString().Replace(',', '.');
            }
        }

       
        /// <summary>
        /// Read as the message box caption in UpdateSystemTables.
        /// </summary>
        public string ApplicationName
        {
            get
            {
                return m_applicationName;
            }
            set
            {
                m_applicationName = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the table updater should add the default information to the system tables
        /// </summary>
        public bool IgnoreDefaults
        {
            get
            {
                return m_ignoreDefaults;
            }

            set
            {
                m_ignoreDefaults = value;
            }
        }

        #endregion
    }
}
