/*
 * Keeps the catalogue of company tables and system tables for one database id, and creates, drops
 * or migrates them to the version their definitions describe. A derived class fills both lists in
 * AddTables1_0, which the constructor calls. Migration compares each table's version numbers with
 * the stored current version. System tables get an empty suffix, and company tables get the
 * company id appended to their name. Each update gets its own TELVORIA from TELVORIAProvider,
 * works in its transaction, and commits only when every step succeeded, otherwise it rolls back.
 * Updates run either on the calling thread or on a BackgroundWorker that raises progress and
 * finished events.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;

namespace BD
{
    /// <summary>
    /// JaldeDorManagerBase updates using threads
    /// </summary>
    public abstract class JaldeDorManagerBase
    {
        #region Functions
        /// <summary>
        /// Adds the tables of the first version
        /// </summary>
        protected abstract void AddTables1_0();
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dbId">Database identificator</param>
        public JaldeDorManagerBase(string dbId)
        {
            m_dbId = dbId;
            // Both lists are created before AddTables1_0 runs, so an override can add tables to
            // them from inside the constructor.
            _systemTables = new List<JaldeDorTable>();
            _tables = new List<JaldeDorTable>();
            // Add tables
            AddTables1_0();
        }
        /// <summary>
        /// Load all companies
        /// </summary>
        /// <returns>The list with the id of all companies</returns>
        public List<string> LoadCompanies()
        {
            TELVORIA idbInstance;
            List<string> companies = new List<string>();
            // Each call fetches its own TELVORIA for m_dbId; the reader is closed before the instance
            // is dropped.
            idbInstance = TELVORIAProvider.GetTELVORIA(m_dbId);
            // Each Codigo value read is taken as one company id, kept in reader order; with no
            // rows the returned list is empty.
            idbInstance.Query("SELECT Codigo FROM EMPRESAS");
            while (idbInstance.Read())
            {
                companies.Add(idbInstance.GetString("Codigo"));
            }
            idbInstance.CloseReader();
            idbInstance = null;
            return companies;
        }
        /// <summary>
        /// Maps each company id to a new list of all 18 groups from getAllDependencies. It returns
        /// null, not an empty dictionary, when EMPRESAS has no rows. A repeated company code would
        /// make Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<string, List<DbGroup>> LoadAllTables()
        {
            Dictionary<string, List<DbGroup>> tablesPerCompany = new Dictionary<string, List<DbGroup>>();
            List<string> companies = LoadCompanies();
            if (companies.Count != 0)
            {
                for (int i = 0; i < companies.Count; i++)
                {
                    tablesPerCompany.Add(companies[i], getAllDependencies());
                }
                return tablesPerCompany;
            }
            else
                return null;
        }
        public JaldeDorTable[] GetTablesByGroup(DbGroup dbgroup)
        {
            // && binds before the query ends, so obsolete tables are always left out whatever
            // their group.
            JaldeDorTable[] tables = (from table in _tables
                                  where table.DatabaseGroup == dbgroup && !table.IsObsolete
                                  select table).ToArray();// Tables of group dbgroup that aren't obsolete

            // For System the result is replaced by a search of _systemTables, so System tables
            // held in _tables are not returned for that group.
            if (dbgroup == DbGroup.System)
                tables = (from table in _systemTables
                          where table.DatabaseGroup == dbgroup && !table.IsObsolete
                          select table).ToArray();// System tables it's other entity
            return tables;
        }
        public List<JaldeDorTable> GetAllTables()
        {
            // Returns the live list, not a copy, so changes made by a caller change what every
            // other method here works on.
            return _tables;
        }
        /// <summary>
        /// Gets group tables dependencies 
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public List<DbGroup> GetDependenciesByGroup(DbGroup group)
        {
            // Builds the given group followed, through recursion, by the groups this map links it
            // to. It may hold repeats. For Employees the result is [Employees, Department, Centre,
            // Workdays, Events, Payroll, Calendars, Profiles]. Calendars and Profiles are added
            // directly and not through recursion, so Employees never recurses into itself. A value
            // not listed in the switch returns null.
            List<DbGroup> groups = new List<DbGroup>();
            switch (group)
            {
                case DbGroup.Employees:
                    groups.Add(group);
                    groups = groups.Concat(GetDependenciesByGroup(DbGroup.Department)).ToList();
                    groups = groups.Concat(GetDependenciesByGroup(DbGroup.Centre)).ToList();
                    groups = groups.Concat(GetDependenciesByGroup(DbGroup.Workdays)).ToList();
                    groups.Add(DbGroup.Calendars);
                    groups.Add(DbGroup.Profiles);
                    return groups;
                case DbGroup.Calendars:
                case DbGroup.Profiles:
                    // Calendars and Profiles return the whole Employees list, which holds them but
                    // not at its head.
                    return GetDependenciesByGroup(DbGroup.Employees);
                case DbGroup.AttendancePhotos:
                    groups.Add(group);
                    groups = groups.Concat(GetDependenciesByGroup(DbGroup.AttenandancePunches)).ToList();
                    return groups;
                case DbGroup.AccessPunches:
                    groups.Add(group);
                    groups = groups.Concat(GetDependenciesByGroup(DbGroup.Employees)).ToList();
                    return groups;
                case DbGroup.Closure:
                    groups.Add(group);
                    groups = groups.Concat(GetDependenciesByGroup(DbGroup.Employees)).ToList();
                    return groups;
                case DbGroup.AttenandancePunches:
                    groups.Add(group);
                    groups = groups.Concat(GetDependenciesByGroup(DbGroup.Employees)).ToList();
                    return groups;
                case DbGroup.Workdays:
                    groups.Add(group);
                    groups = groups.Concat(GetDependenciesByGroup(DbGroup.Events)).ToList();
                    groups = groups.Concat(GetDependenciesByGroup(DbGroup.Payroll)).ToList();
                    return groups;
                case DbGroup.Events:
                case DbGroup.ReportTemplates:
                case DbGroup.Terminals:
                case DbGroup.Payroll:
                case DbGroup.Department:
                case DbGroup.Centre:
                case DbGroup.Visitors:
                case DbGroup.System:
                    groups.Add(group);
                    return groups;
                case DbGroup.Logs:
                case DbGroup.Petitions:
                    groups.Add(group);
                    groups = groups.Concat(GetDependenciesByGroup(DbGroup.Employees)).ToList();
                    // Logs gives Logs, the eight Employees entries and System, ten in all.
                    groups = groups.Concat(GetDependenciesByGroup(DbGroup.System)).ToList();
                    return groups;
            }
            return null;
        }
        /// <summary>
        /// Follows the links in the other direction from GetDependenciesByGroup. For Employees it
        /// yields [Employees, Profiles, AttenandancePunches, AttendancePhotos, AccessPunches,
        /// Petitions, Logs, Closure]. Events yields Events and Calendars, then Workdays and the
        /// whole Employees list. Unlisted values return null.
        /// </summary>
        public List<DbGroup> GetDependenciesByGroupToDel(DbGroup group)
        {
            List<DbGroup> groups = new List<DbGroup>();
            switch (group)
            {
                case DbGroup.AttendancePhotos:
                case DbGroup.AccessPunches:
                case DbGroup.ReportTemplates:
                case DbGroup.Terminals:
                case DbGroup.Closure:
                case DbGroup.Petitions:
                case DbGroup.Visitors:
                case DbGroup.Logs:
                    groups.Add(group);
                    return groups;
                case DbGroup.Employees:
                    groups.Add(group);
                    groups.Add(DbGroup.Profiles);
                    groups = groups.Concat(GetDependenciesByGroupToDel(DbGroup.AttenandancePunches)).ToList();
                    groups = groups.Concat(GetDependenciesByGroupToDel(DbGroup.AccessPunches)).ToList();
                    groups = groups.Concat(GetDependenciesByGroupToDel(DbGroup.Petitions)).ToList();
                    groups = groups.Concat(GetDependenciesByGroupToDel(DbGroup.Logs)).ToList();
                    groups = groups.Concat(GetDependenciesByGroupToDel(DbGroup.Closure)).ToList();
                    return groups;
                case DbGroup.Centre:
                case DbGroup.Department:
                case DbGroup.Calendars:
                case DbGroup.Workdays:
                    groups.Add(group);
                    groups = groups.Concat(GetDependenciesByGroupToDel(DbGroup.Employees)).ToList();
                    return groups;
                case DbGroup.AttenandancePunches:
                    groups.Add(group);
                    groups = groups.Concat(GetDependenciesByGroupToDel(DbGroup.AttendancePhotos)).ToList();
                    return groups;
                case DbGroup.Events:
                    groups.Add(group);
                    groups.Add(DbGroup.Calendars);
                    groups = groups.Concat(GetDependenciesByGroupToDel(DbGroup.Workdays)).ToList();
                    return groups;
                case DbGroup.Payroll:
                    groups.Add(group);
                    groups = groups.Concat(GetDependenciesByGroupToDel(DbGroup.Workdays)).ToList();
                    return groups;
                case DbGroup.Profiles:
                    // Profiles is not added itself; it comes back inside the Employees list,
                    // second in order.
                    return GetDependenciesByGroupToDel(DbGroup.Employees);
                case DbGroup.System:
                    groups.Add(group);
                    groups = groups.Concat(GetDependenciesByGroupToDel(DbGroup.Petitions)).ToList();
                    groups = groups.Concat(GetDependenciesByGroupToDel(DbGroup.Logs)).ToList();
                    return groups;
            }
            return null;
        }
        /// <summary>
        /// A new list is built on each call, so every company in LoadAllTables gets its own
        /// instance that it can change without touching the others.
        /// </summary>
        public List<DbGroup> getAllDependencies()
        {
            return new List<DbGroup>()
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
        }
        /// <summary>
        /// Create system tables
        /// </summary>
        /// <returns></returns>
        public bool CreateSystemTables()
        {
            // System tables are created with an empty company suffix, and tables that already
            // exist are skipped. With nothing to create, result stays true and the transaction is
            // still committed.
            TELVORIA idbInstance = TELVORIAProvider.GetTELVORIA(m_dbId);
            bool result = true;
            // Unlike CreateTables, this loop does not stop at the first failure, so every missing
            // table is attempted before the rollback.
            for (int i = 0; i < _systemTables.Count; i++)
            {
                // Any failed create makes result false, so the whole transaction is rolled back.
                if (!idbInstance.TransactionTableExists(_systemTables[i].TableName))
                    result = _systemTables[i].CreateTable(string.Empty, idbInstance) && result;
            }
            if (result)
                result = idbInstance.CommitTransaction();
            else
                idbInstance.RollbackTransaction();
            idbInstance = null;
            return result;
        }
        /// <summary>
        /// Create all tables
        /// </summary>
        /// <param name="companyId">Company identificator or null (for system tables)</param>
        /// <returns>True if success</returns>
        public bool CreateTables(string companyId, TELVORIA transaction)
        {
            bool result = true;
            // Stops at the first failed create and skips obsolete tables. It neither commits nor
            // rolls back; the caller owns the transaction.
            for (int i = 0; result && i < _tables.Count; i++)
            {
                if (!_tables[i].IsObsolete)
                {
                    result = _tables[i].CreateTable(companyId, transaction);
                }
            }
            return result;
        }
        public bool CreateTablesFromVersion(string companyId, TELVORIA transaction, double version)
        {
            bool result = true;
            for (int i = 0; result && i < _tables.Count; i++)
            {
                // Reads as !IsObsolete || (IsObsolete && ObsoletedInVersion > version), so the
                // tables that still existed at version are kept. A table obsoleted in 2.0 is
                // included for version 1.5 and left out for 2.0.
                if (!_tables[i].IsObsolete || _tables[i].IsObsolete && _tables[i].ObsoletedInVersion > version)
                {
                    result = _tables[i].CreateFromVersionTable(companyId, version, true, transaction);
                }
            }
            return result;
        }

        public bool CreateGroupTablesFromVersion(string companyId, DbGroup dbGroup, TELVORIA transaction, double version)
        {
            bool result = true;
            // Filters by group only; obsolete tables are removed by the version test inside the
            // loop.
            List<JaldeDorTable> listDbTable = _tables.Where(t => t.DatabaseGroup == dbGroup).ToList();
            for (int i = 0; result && i < listDbTable.Count; i++)
            {
                if (!listDbTable[i].IsObsolete || listDbTable[i].IsObsolete && listDbTable[i].ObsoletedInVersion > version)
                {
                    result = listDbTable[i].CreateFromVersionTable(companyId, version, true, transaction);
                }
            }
            return result;
        }

        public bool DeleteTablesFromVersion(string companyId, TELVORIA transaction, double version)
        {
            bool result = true;
            // Uses the same version filter as CreateTablesFromVersion but drops instead, and stops
            // at the first failure, unlike DropTables.
            for (int i = 0; result && i < _tables.Count; i++)
            {
                if (!_tables[i].IsObsolete || _tables[i].IsObsolete && _tables[i].ObsoletedInVersion > version)
                {
                    result = _tables[i].DropTable(companyId, transaction);
                }
            }
            return result;
        }
        public bool DeleteGroupTablesFromVersion(string companyId, DbGroup dbGroup, TELVORIA transaction, double version)
        {
            bool result = true;
            List<JaldeDorTable> listDbTable = _tables.Where(t => t.DatabaseGroup == dbGroup).ToList();
            for (int i = 0; result && i < listDbTable.Count; i++)
            {
                if (!listDbTable[i].IsObsolete || listDbTable[i].IsObsolete && listDbTable[i].ObsoletedInVersion > version)
                {
                    result = listDbTable[i].DropTable(companyId, transaction);
                }
            }
            return result;
        }

        public bool CreateObsoletedTables(string companyId, TELVORIA transaction, double version)
        {
            bool result = true;
            for (int i = 0; result && i < _tables.Count; i++)
            {
                // Only tables obsoleted after version, which still existed at that version, are
                // recreated here.
                if (_tables[i].IsObsolete && _tables[i].ObsoletedInVersion > version)
                {
                    result = _tables[i].CreateTable(companyId, transaction);
                }
            }
            return result;
        }
        public bool DropTables(string companyId, TELVORIA transaction)
        {
            bool result = true;
            // Every drop is attempted; the return value is false if any table failed.
            for (int i = 0; i < _tables.Count; i++)
                result &= _tables[i].DropTable(companyId, transaction);
            return result;
        }
        public bool DropTables(string companyId, TELVORIA transaction, List<JaldeDorTable> listDbTable)
        {
            bool result = true;
            // Works on whatever list is passed, which need not come from _tables; every drop is
            // attempted and any failure makes the result false.
            for (int i = 0; i < listDbTable.Count; i++)
                result &= listDbTable[i].DropTable(companyId, transaction);
            return result;
        }
        public bool DropTable(string companyId, TELVORIA transaction, JaldeDorTable table)
        {
            return table.DropTable(companyId, transaction);
        }
        /// <summary>
        /// Update db version for company or system tables
        /// </summary>
        /// <param name="companyId">Company identificator or null (for system tables)</param>
        /// <param name="currentVersion">Current db version</param>
        /// <returns>True if success</returns>
        public bool UpdateVersionSynchronous(string companyId, double currentVersion)
        {
            bool result;
            // Runs on the calling thread. LaunchCompanyTablesUpdate reports progress only through
            // m_bw, so no progress events come unless a background update has set it.
            if (companyId == null)
                result = LaunchSystemTablesUpdate(currentVersion);
            else result = LaunchCompanyTablesUpdate(companyId, currentVersion);
            return result;
        }
        /// <summary>
        /// Events handlers
        /// </summary>
        public event UpdateDatabaseProgressHandler UpdateDatabaseProgress;
        /// <summary>
        /// UpdateDatabaseProgress is fed from the worker's ProgressChanged, and
        /// UpdateDatabaseFinished from its RunWorkerCompleted.
        /// </summary>
        public event UpdateDatabaseFinishedHandler UpdateDatabaseFinished;
        /// <summary>
        /// Launch an update thread
        /// </summary>
        /// <param name="currentVersion">Current db version</param>
        /// <param name="companyId">Company identificator or null (for system tables)</param>
        public void UpdateVersion(string companyId, double currentVersion)
        {
            // Each call creates a new worker and overwrites m_bw, then returns at once.
            // BackgroundWorker raises ProgressChanged and RunWorkerCompleted on the
            // synchronization context of the thread that called RunWorkerAsync, if it has one.
            m_bw = new BackgroundWorker();
            m_bw.WorkerReportsProgress = true;
            m_bw.DoWork += new DoWorkEventHandler(m_bw_DoWork);
            m_bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_bw_RunWorkerCompleted);
            m_bw.ProgressChanged += new ProgressChangedEventHandler(m_bw_ProgressChanged);
            // The company id and version travel in UpdateTableArguments, which m_bw_DoWork casts
            // back; a null CompanyId selects the system tables update.
            m_bw.RunWorkerAsync(new UpdateTableArguments() { CurrentVerion = currentVersion, CompanyId = companyId });
        }
        /// <summary>
        /// Update system tables to the current version
        /// </summary>
        /// <param name="currentVersion">Current system version</param>
        /// <returns>True if success</returns>
        public bool UpdateSystemTables(double currentVersion)
        {
            // A failure is turned into an exception, so whenever this returns normally the value
            // is true.
            bool result = LaunchSystemTablesUpdate(currentVersion);
            if (!result)
                throw new DB.Exceptions.DatabaseConnectionErrorException("Error updating system tables");
            return result;
        }
        /// <summary>
        /// Create or update an entire database
        /// </summary>
        /// <param name="currentVersion">Current database version</param>
        /// <returns>True if success</returns>
        protected bool LaunchSystemTablesUpdate(double currentVersion)
        {
            bool result = true;
            // Only tables whose CurrentVersion is above the stored version are touched; with
            // stored 1.2, a table at 1.3 is updated and one at 1.2 is left alone.
            JaldeDorTable[] list = (from table in _systemTables
                                where (table.CurrentVersion > currentVersion)
                                select table).ToArray();
            TELVORIA idbInstance = TELVORIAProvider.GetTELVORIA(m_dbId);
            // For each changed table: if it exists, its primary key is dropped first, then the
            // table is created or gets its new columns, then the key is rebuilt. The loop stops at
            // the first failure.
            for (int i = 0; i < list.Length && result != false; i++)
            {
                // Record if table already exists
                bool tableExists = idbInstance.TransactionTableExists(list[i].TableName);
                if (tableExists)
                    result = list[i].DropPrimaryKey(string.Empty, idbInstance, currentVersion);
                if (result)
                {
                    // A table newer than the stored version that already exists gets neither a
                    // create nor AddColumns, only the primary key drop and rebuild.
                    if (list[i].CreationVersion > currentVersion)
                    {// New table
                        if (!tableExists)
                            result = list[i].CreateTable(string.Empty, idbInstance);
                    }
                    else
                        result = list[i].AddColumns(string.Empty, idbInstance, currentVersion);
                }
                if (result)
                {
                    if (tableExists)
                        result = list[i].RebuildPrimaryKey(string.Empty, idbInstance, currentVersion);
                }
            }
            // Column drops for tables that existed at currentVersion happen only after the first
            // pass has succeeded for every table.
            for (int i = 0; i < list.Length && result != false; i++)
            {
                if (list[i].CreationVersion <= currentVersion)
                    result = list[i].DropColumns(string.Empty, idbInstance, currentVersion);
            }
            if (result)
                result = idbInstance.CommitTransaction();
            // This also catches a failed commit, which is followed by a rollback.
            if (!result)
                idbInstance.RollbackTransaction();
            idbInstance = null;
            return result;
        }
        /// <summary>
        /// Create of update a table from all companies
        /// </summary>
        /// <param name="companyId">Company identificator</param>
        /// <param name="currentVersion">Current database version</param>
        /// <returns>True if success</returns>
        protected virtual bool LaunchCompanyTablesUpdate(string companyId, double currentVersion)
        {
            bool result = true;
            // Company table names are TableName plus companyId. Renames run first so that the
            // existence checks below see the new names. Then come the structure changes, the data
            // methods and the column drops, in that order. Last, obsolete tables are dropped and
            // the new version is written to EMPRESAS, all in one transaction.
            TELVORIA idbInstance = TELVORIAProvider.GetTELVORIA(m_dbId);
            // First table name change
            JaldeDorTable[] list2 = (from table in _tables
                                 where (table.NameVersion > currentVersion)
                                 select table).ToArray();
            for (int i = 0; result && i < list2.Length; i++)
            {
                // The outcome of ChangeTableName does not feed result, so every table in list2
                // gets its rename attempted.
                list2[i].ChangeTableName(idbInstance, companyId, currentVersion);
            }
            // Second data change
            JaldeDorTable[] list = (from table in _tables
                                where (table.CurrentVersion > currentVersion)
                                select table).ToArray();
            for (int i = 0; i < list.Length && result != false; i++)
            {
                // Record if table already exists
                bool tableExists = idbInstance.TransactionTableExists(list[i].TableName + companyId);
                if (tableExists)
                    result = list[i].DropPrimaryKey(companyId, idbInstance, currentVersion);
                if (result)
                {
                    if (list[i].CreationVersion > currentVersion)
                    {// New table
                        if (!tableExists)
                        {
                            result = list[i].CreateTable(companyId, idbInstance);
                            // InsertUpdateMethod runs only for a table created in this pass, right
                            // after the table is created.
                            if (result && list[i].InsertUpdateMethod != null)
                                result = list[i].InsertUpdateMethod(companyId, idbInstance);
                        }
                    }
                    else
                        result = list[i].AddColumns(companyId, idbInstance, currentVersion);
                }
                if (result)
                {
                    if (tableExists)
                        result = list[i].RebuildPrimaryKey(companyId, idbInstance, currentVersion);
                }
                // Reports list.Length and i+1; with 4 changed tables, the third one done reports 4
                // and 3.
                if (result && m_bw != null)
                    m_bw.ReportProgress(0, new UpdateDatabaseProgressEventArgs(list.Length, i+1));
            }
            // UpdateMethod runs for every changed table, new ones included, after all columns are
            // added and before any are dropped, so old columns are still there when it runs.
            for (int i = 0; result && i < list.Length; i++)
            {
                if (list[i].UpdateMethod != null)
                    result = list[i].UpdateMethod(companyId, idbInstance);
            }
            for (int i = 0; result && i < list.Length; i++)
            {
                if (list[i].CreationVersion <= currentVersion)
                    result = list[i].DropColumns(companyId, idbInstance, currentVersion);
                if (result && m_bw != null)
                    m_bw.ReportProgress(0, new UpdateDatabaseProgressEventArgs(list.Length * 2, i * 2 + 1));
            }
            for (int i = 0; result && i < _tables.Count; i++)
            {
                // Drops tables obsoleted after the stored version, using TableName plus companyId.
                // The return of TransactionalNonQuery does not feed result.
                if (_tables[i].IsObsolete && _tables[i].ObsoletedInVersion > currentVersion)
                    idbInstance.TransactionalNonQuery(string.Format("DROP TABLE {0}{1}", _tables[i].TableName, companyId));
            }
            if (result)
                result = idbInstance.TransactionSave("EMPRESAS", new string[] { "UltimaVersion" }, new string[] { LastVersionString }, "Codigo = '" + (companyId ?? string.Empty).Replace("'", "''") + "'");
            if (result)
                result = idbInstance.CommitTransaction();
            if (!result)
                idbInstance.RollbackTransaction();
            idbInstance = null;
            return result;
        }
        void m_bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised on success and on failure alike; listeners get e, whose Error holds the
            // exception from DoWork.
            if (UpdateDatabaseFinished != null)
                UpdateDatabaseFinished(this, e);
            // The worker is disposed and m_bw cleared after listeners run, so later synchronous
            // updates report no progress.
            if (m_bw != null)
            {
                m_bw.Dispose();
                m_bw = null;
            }
        }
        void m_bw_DoWork(object sender, DoWorkEventArgs e)
        {
            bool result;
            // Runs on the worker thread. A false result becomes an exception, which
            // BackgroundWorker hands to RunWorkerCompleted in e.Error, as it does any exception
            // thrown by the update steps.
            if (((UpdateTableArguments)e.Argument).CompanyId == null)
                result = LaunchSystemTablesUpdate(((UpdateTableArguments)e.Argument).CurrentVerion);
            else result = LaunchCompanyTablesUpdate(((UpdateTableArguments)e.Argument).CompanyId, ((UpdateTableArguments)e.Argument).CurrentVerion);
            if (!result)
                throw new DB.Exceptions.DatabaseConnectionErrorException("Error updating db");
        }
        void m_bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The percentage is always 0 here; listeners get the UpdateDatabaseProgressEventArgs
            // passed as UserState by ReportProgress.
            if (UpdateDatabaseProgress != null)
                UpdateDatabaseProgress.Invoke(this, (UpdateDatabaseProgressEventArgs)e.UserState);
        }
        #endregion
        #region Properties
        /// <summary>
        /// Database tables
        /// </summary>
        public List<JaldeDorTable> Tables { get { return _tables; } }
        /// <summary>
        /// Returns the live list, like Tables.
        /// </summary>
        public List<JaldeDorTable> SystemTables { get { return _systemTables; } }
        /// <summary>
        /// Current db version
        /// </summary>
        public double CurrentVersion
        {
            get
            {
                // The highest CurrentVersion over company and system tables. With 1.0 and 1.3 in
                // _tables and 1.1 in _systemTables, this is 1.3. Max throws
                // InvalidOperationException when both lists are empty.
                double max = (from table in _tables.Concat(_systemTables)
                              select table.CurrentVersion).Max();
                return max;
            }
        }

        public string LastVersionString
        {
            get
            {
                // ToString follows the current culture, so 1.3 may come out as "1,3"; the Replace
                // gives "1.3" either way, which is the form saved in UltimaVersion.
                return CurrentVersion.ToString().Replace(',', '.');
            }
        }
        /// <summary>
        /// Application name
        /// </summary>
        public string ApplicationName
        {
            get { return m_applicationName; }
            set { m_applicationName = value; }
        }
        /// <summary>
        /// Ignore database defaults
        /// </summary>
        public bool IgnoreDefaults
        {
            get { return m_ignoreDefaults; }
            set { m_ignoreDefaults = value; }
        }
        #endregion
        #region Variables
        /// <summary>
        /// Key passed to TELVORIAProvider.GetTELVORIA for every connection this class opens.
        /// </summary>
        protected string m_dbId;
        /// <summary>
        /// Tables to create/update
        /// </summary>
        protected List<JaldeDorTable> _tables;
        /// <summary>
        /// Tables with no company suffix, used by CreateSystemTables, LaunchSystemTablesUpdate and
        /// the System group lookup.
        /// </summary>
        protected List<JaldeDorTable> _systemTables;
        protected string m_applicationName;
        /// <summary>
        /// Update thread
        /// </summary>
        protected BackgroundWorker m_bw;

        protected string m_centerLabel;
        protected string m_departmentLabel;
        private bool m_ignoreDefaults;
        #endregion
    }
}
