using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using CommonData;
using DB.Exceptions;

namespace BD
{
    /// <summary>
    /// Base for the per-database schema managers. Company tables and system tables are kept in
    /// separate lists; company tables get the company id appended to their name, while system
    /// tables are handled with an empty company id.
    /// </summary>
    public abstract class JaldeDorManagerBase
    {
        #region members

        /// <summary> id de la base de datos</summary>
        protected string m_dbId;

        /// <summary> lista con las tablas de las empresa </summary>
        protected List<JaldeDorTable> _tables;
        /// <summary> lista con las tablas del sistema </summary>
        protected List<JaldeDorTable> _systemTables;
        protected string m_applicationName;
        protected BackgroundWorker m_bw;
        protected string m_centerLabel;
        protected string m_departmentLabel;

        #endregion

        /// <summary>
        /// Runs from the base constructor before any derived constructor body, so an override must
        /// not rely on fields the derived class sets in its own constructor.
        /// </summary>
        protected abstract void AddTables1_0();

        #region constructors

        public event UpdateDatabaseProgressHandler UpdateDatabaseProgress;
        public event UpdateDatabaseFinishedHandler UpdateDatabaseFinished;

        /// <summary>
        /// Constructor de JaldeDorManagerBase
        /// </summary>
        public JaldeDorManagerBase(string dbId)
        {
            m_dbId = dbId;
            _systemTables = new List<JaldeDorTable>();
            _tables = new List<JaldeDorTable>();
            // The lists must exist before this call because the override fills them.
            AddTables1_0();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Gets a list of companies in the database.
        /// </summary>
        public List<string> LoadCompanies()
        {
            TELVORIA telvoRia;
            var companies = new List<string>();
            // Rows are read inside the using block; the connection is disposed once the last
            // company code has been read.
            using (telvoRia = TELVORIAProvider.GetTELVORIA(m_dbId, IsolationLevel.Snapshot))
            {
                telvoRia.Query("SELECT Codigo FROM EMPRESAS");
                while (telvoRia.Read())
                {
                    companies.Add(telvoRia.GetString("Codigo"));
                }
            }
            return companies;
        }

        public Dictionary<string, List<DbGroup>> LoadAllTables()
        {
            var dictionary = new Dictionary<string, List<DbGroup>>();
            var companies = LoadCompanies();

            // With no companies this returns null, not an empty dictionary, so callers must check
            // for null.
            if (companies.Count > 0)
            {
                for (int i = 0; i < companies.Count; i++)
                {
                    // Each company gets its own new list, so changing one company's list leaves
                    // the others unchanged.
                    dictionary.Add(companies[i], getAllDependencies());
                }
                return dictionary;
            }

            return null;
        }

        /// <summary>
        /// Devuelve los DbTables del grupo especificado
        /// </summary>
        public JaldeDorTable[] GetTablesByGroup(DbGroup dbgroup)
        {
            // System-group tables live in _systemTables, so for DbGroup.System the company-list
            // result is replaced by a filter over the system list.
            JaldeDorTable[] tablesFiltered = _tables.Where(table => table.DatabaseGroup == dbgroup && !table.IsObsolete).ToArray();
            if (dbgroup == DbGroup.System)
                tablesFiltered = _systemTables.Where(table => table.DatabaseGroup == dbgroup && !table.IsObsolete).ToArray();
            return tablesFiltered;
        }
        /// <summary>
        /// Returns the live list, obsolete tables included; changes made by callers affect this
        /// manager.
        /// </summary>
        public List<JaldeDorTable> GetAllTables()
        {
            return _tables;
        }        

        /// <summary>
        /// Retorna las dependencias del grupo.
        /// y si existe un padre también lo añade.
        /// </summary>
        /// <param name="group">Grupo del que se quiere enconctrar las dependencias.</param>
        /// <returns>Lista de DbGroup dependientes del grupo.</returns>
        public List<DbGroup> GetDependenciesByGroup(DbGroup group)
        {
            // Loading order: a group pulls in the groups it needs. The result may hold repeats,
            // e.g. Petitions yields Petitions, Employees, Department, Centre, Workdays, Events,
            // Payroll, Calendars, Profiles, System. Callers that need a set must remove duplicates
            // themselves.
            List<DbGroup> dependencies = new List<DbGroup>();
            switch (group)
            {
                case DbGroup.AttenandancePunches:
                    dependencies.Add(DbGroup.AttenandancePunches);
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Employees)).ToList();
                    break;
                case DbGroup.AccessPunches:
                    dependencies.Add(DbGroup.AccessPunches);
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Employees)).ToList();
                    break;
                case DbGroup.Calendars:
                // Calendars and Profiles do not add themselves here; they still appear in the
                // result because Employees adds both.
                case DbGroup.Profiles:
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Employees)).ToList();
                    break;
                case DbGroup.Closure:
                    dependencies.Add(DbGroup.Closure);
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Employees)).ToList();
                    break;
                case DbGroup.Employees:
                    dependencies.Add(DbGroup.Employees);
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Department)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Centre)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Workdays)).ToList();
                    // Calendars and Profiles are added directly instead of recursing, since their
                    // own cases recurse back into Employees and would never end.
                    dependencies.Add(DbGroup.Calendars);
                    dependencies.Add(DbGroup.Profiles);
                    break;
                case DbGroup.Petitions:
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Employees)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.System)).ToList();
                    break;
                case DbGroup.Logs:
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Employees)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.System)).ToList();
                    break;
                case DbGroup.Workdays:
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Events)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Payroll)).ToList();
                    break;
                case DbGroup.AttendancePhotos:
                    dependencies.Add(DbGroup.AttendancePhotos);
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.AttenandancePunches)).ToList();
                    break;
                case DbGroup.Centre:
                case DbGroup.Department:
                case DbGroup.Events:
                case DbGroup.ReportTemplates:
                case DbGroup.Terminals:
                case DbGroup.Payroll:
                case DbGroup.Visitors:
                case DbGroup.System:
                    dependencies.Add(group);
                    break;
                default:
                    // Returns null for any group not listed, so a new DbGroup value must be added
                    // here.
                    return null;
            }
            return dependencies;
        }

        /// <summary>
        /// Deletion order: a group pulls in the groups that depend on it and must be cleared with
        /// it. For example, Centre yields Centre, Employees, Profiles, AttenandancePunches,
        /// AttendancePhotos, AccessPunches, Petitions, Logs, Closure. Repeats are possible here as
        /// well.
        /// </summary>
        public List<DbGroup> GetDependenciesByGroupToDel(DbGroup group)
        {
            List<DbGroup> dependencies = new List<DbGroup>();
            switch (group)
            {
                case DbGroup.Centre:
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Employees)).ToList();
                    break;
                case DbGroup.Department:
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Employees)).ToList();
                    break;
                case DbGroup.Events:
                    dependencies.Add(group);
                    dependencies.Add(DbGroup.Calendars);
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Workdays)).ToList();
                    break;
                case DbGroup.Calendars:
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Employees)).ToList();
                    break;
                case DbGroup.Closure:
                    dependencies.Add(group);
                    break;
                case DbGroup.Employees:
                    dependencies.Add(DbGroup.Employees);
                    // Profiles is added directly; its own case recurses into Employees, so
                    // recursing from here would never end.
                    dependencies.Add(DbGroup.Profiles);
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.AttenandancePunches)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.AccessPunches)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Petitions)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Logs)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Closure)).ToList();
                    break;
                case DbGroup.ReportTemplates:
                    dependencies.Add(group);
                    break;
                case DbGroup.Terminals:
                    dependencies.Add(group);
                    break;
                case DbGroup.Payroll:
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Workdays)).ToList();
                    break;
                case DbGroup.Workdays:
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Employees)).ToList();
                    break;
                case DbGroup.Profiles:
                    // Profiles does not add itself; it comes back through the Employees case.
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Employees)).ToList();
                    break;
                case DbGroup.Petitions:
                    dependencies.Add(group);
                    break;
                case DbGroup.Visitors:
                    dependencies.Add(group);
                    break;
                case DbGroup.Logs:
                    dependencies.Add(group);
                    break;
                case DbGroup.System:
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Petitions)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Logs)).ToList();
                    break;
                case DbGroup.AttenandancePunches:
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.AttendancePhotos)).ToList();
                    break;
                case DbGroup.AccessPunches:
                    dependencies.Add(group);
                    break;
                case DbGroup.AttendancePhotos:
                    dependencies.Add(DbGroup.AttendancePhotos);
                    break;
                default:
                    return null;
            }
            return dependencies;
        }

        /// <summary>
        /// Fixed list of every group; LoadAllTables gives it to each company.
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
        /// Crea las tablas del sistema.
        /// </summary>
        public bool CreateSystemTables()
        {
            // All system tables are created inside one transaction. A failure rolls the whole set
            // back.
            TELVORIA telvoRia = TELVORIAProvider.GetTELVORIA(m_dbId, IsolationLevel.Snapshot);
            bool rs = true;

            for (int i = 0; rs && i < _systemTables.Count; i++)
            {
                // Tables that already exist are skipped, so a second call only creates the missing
                // ones.
                if (!telvoRia.TransactionTableExists(_systemTables[i].TableName))
                {
                    // The loop stops at the first failure, and that failure decides the rollback.
                    rs = _systemTables[i].CreateTable(string.Empty, telvoRia);
                }
            }

            if (rs)
                rs = telvoRia.CommitTransaction();
            else
                telvoRia.RollbackTransaction();

            return rs;
        }

        public bool CreateTables(string companyId, TELVORIA transaction)
        {
            bool rs = true;
            // Stops at the first failure and leaves commit or rollback to the owner of the
            // transaction.
            for (int i = 0; rs && i < _tables.Count; i++)
            {
                if (!_tables[i].IsObsolete)
                {
                    rs = _tables[i].CreateTable(companyId, transaction);
                }
            }
            return rs;
        }

        /// <summary>
        /// Create all tables of the active company.
        /// When active company is new, this method create all tables of the company.
        /// When active company exists, this method create only the new tables.
        /// </summary>
        /// <param name="companyId">Active company id.</param>
        /// <param name="transaction">Database object transaction.</param>
        /// <param name="version">Previous company database version.</param>
        /// <returns>If the creation of all table finished correctly return true else return false.</returns> 
        public bool CreateTablesFromVersion(string companyId, TELVORIA transaction, double version)
        {
            bool rs = true;
            for (int i = 0; rs && i < _tables.Count; i++)
            {
                // A table obsoleted after the given version still existed at that version, so it
                // is included. With version 2.0, a table obsoleted in 2.5 is created and one
                // obsoleted in 1.5 is skipped.
                if (_tables[i].IsObsolete == false || (_tables[i].IsObsolete && _tables[i].ObsoletedInVersion > version))
                {
                    // Default rows are always skipped here, whatever the IgnoreDefaults property
                    // says.
                    rs = _tables[i].CreateFromVersionTable(companyId, version, ignoreDefaults: true, transaction);
                }
            }
            return rs;
        }

        /// <summary>
        /// Create group tables of the active company.
        /// When active company is new, this method create all group tables of the company.
        /// When active company exists, this method create only the new group tables.
        /// </summary>
        /// <param name="companyId">Active company id.</param>
        /// <param name="dbGroup">Database table group.</param> 
        /// <param name="transaction">Database object transaction.</param>
        /// <param name="version">Previous company database version.</param>
        /// <returns>If the creation of all table finished correctly return true else return false.</returns> 
        public bool CreateGroupTablesFromVersion(string companyId, DbGroup dbGroup, TELVORIA transaction, double version)
        {
            bool rs = true;
            // Obsolete tables of the group stay in the list; the check below filters them using
            // the version.
            List<JaldeDorTable> groupTables = _tables.Where(t => t.DatabaseGroup == dbGroup).ToList();

            for (int i = 0; rs && i < groupTables.Count; i++)
            {
                if (groupTables[i].IsObsolete == false || (groupTables[i].IsObsolete && groupTables[i].ObsoletedInVersion > version))
                {
                    rs = groupTables[i].CreateFromVersionTable(companyId, version, ignoreDefaults: true, transaction);
                }
            }
            return rs;
        }

        /// <summary>
        /// Delete all tables of the active company.
        /// When active company is new, this method delete all tables of the company.
        /// When active company exists, this method delete only the new tables.
        /// </summary>
        /// <param name="companyId">Active company id.</param>
        /// <param name="transaction">Database object transaction.</param>
        /// <param name="version">Previous company database version.</param>
        /// <returns>If the delete of all table finished correctly return true else return false.</returns> 
        public bool DeleteTablesFromVersion(string companyId, TELVORIA transaction, double version)
        {
            bool rs = true;
            for (int i = 0; rs && i < _tables.Count; i++)
            {
                // Same version rule as creation, so this drops what CreateTablesFromVersion
                // created for the same version.
                if (_tables[i].IsObsolete == false || (_tables[i].IsObsolete && _tables[i].ObsoletedInVersion > version))
                {
                    rs = _tables[i].DropTable(companyId, transaction);
                }
            }
            return rs;
        }

        /// <summary>
        /// Delete group tables of the active company.
        /// When active company is new, this method delete all group tables of the company.
        /// When active company exists, this method delete only the new group tables.
        /// </summary>
        /// <param name="companyId">Active company id.</param>
        /// <param name="dbGroup">Database table group.</param> 
        /// <param name="transaction">Database object transaction.</param>
        /// <param name="version">Previous company database version.</param>
        /// <returns>If the delete of all table finished correctly return true else return false.</returns> 
        public bool DeleteGroupTablesFromVersion(string companyId, DbGroup dbGroup, TELVORIA transaction, double version)
        {
            bool rs = true;
            List<JaldeDorTable> groupTables = _tables.Where(t => t.DatabaseGroup == dbGroup).ToList();

            for (int i = 0; rs && i < groupTables.Count; i++)
            {
                if (groupTables[i].IsObsolete == false || (groupTables[i].IsObsolete && groupTables[i].ObsoletedInVersion > version))
                {
                    rs = groupTables[i].DropTable(companyId, transaction);
                }
            }
            return rs;
        }

        /// <summary>
        /// Crear las tablas obsoletas.
        /// </summary>
        public bool CreateObsoletedTables(string companyId, TELVORIA transaction, double version)
        {
            bool rs = true;
            for (int i = 0; rs && i < _tables.Count; i++)
            {
                // Only tables obsoleted after the given version, which still existed at that
                // version, are rebuilt.
                if (_tables[i].IsObsolete && _tables[i].ObsoletedInVersion > version)
                {
                    rs = _tables[i].CreateTable(companyId, transaction);
                }
            }
            return rs;
        }

        /// <summary>
        /// Elimina todas las tablas
        /// </summary>
        /// <param name="transaction">Objeto TELVORIA</param>
        /// <returns>'True' si es correcto el procedimiento en caso contrario, 'False'.</returns>
        public bool DropTables(string companyId, TELVORIA transaction)
        {
            bool rs = true;
            // Unlike the create loops, every table is attempted, and the result is false if any
            // drop failed.
            for (int i = 0; i < _tables.Count; i++)
            {
                rs &= _tables[i].DropTable(companyId, transaction);
            }
            return rs;
        }

        /// <summary>
        /// Elimina la lista de tablas
        /// </summary>
        /// <param name="transaction">Objeto TELVORIA</param>
        /// <param name="listDbTable">Objeto DbTable</param>
        /// <returns>'True' si es correcto el procedimiento en caso contrario, 'False'.</returns>
        public bool DropTables(string companyId, TELVORIA transaction, List<JaldeDorTable> listDbTable)
        {
            bool rs = true;
            for (int i = 0; i < listDbTable.Count; i++)
            {
                rs &= listDbTable[i].DropTable(companyId, transaction);
            }
            return rs;
        }

        public bool DropTable(string companyId, TELVORIA transaction, JaldeDorTable table)
        {
            return table.DropTable(companyId, transaction);
        }

        /// <summary>
        /// Actualiza la versión de la BD bloqueando el hilo actual.
        /// </summary>
        /// <param name="currentVersion">Version actual</param>
        /// <returns>'True' si es correcto el procedimiento en caso contrario, 'False'.</returns>
        public bool UpdateVersionSynchronous(string companyId, double currentVersion)
        {
            // A null company id means the system tables; any other value updates that company's
            // tables.
            return companyId == null ? LaunchSystemTablesUpdate(currentVersion) : LaunchCompanyTablesUpdate(companyId, currentVersion);
        }

        /// <summary>
        /// Actualiza la versión de la BD sobre un trabajador independiente al hilo actual.
        /// </summary>
        /// <param name="currentVersion">Version actual</param>
        public void UpdateVersion(string companyId, double currentVersion)
        {
            // A new worker replaces any earlier one. While it is set, LaunchCompanyTablesUpdate
            // reports progress through it.
            m_bw = new BackgroundWorker();
            m_bw.WorkerReportsProgress = true;
            m_bw.DoWork += new DoWorkEventHandler(m_bw_DoWork);
            m_bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_bw_RunWorkerCompleted);
            m_bw.ProgressChanged += new ProgressChangedEventHandler(m_bw_ProgressChanged);
            m_bw.RunWorkerAsync(new UpdateTableArguments() { CurrentVerion = currentVersion, CompanyId = companyId });
        }

        /// <summary>
        /// Actualiza la versión de la BD bloqueando el hilo actual unicamente para las tablas del sistema.
        /// </summary>
        /// <param name="currentVersion">Version actual</param>
        /// <returns>'True' si es correcto el procedimiento en caso contrario, 'False'.</returns>
        public bool UpdateSystemTables(double currentVersion)
        {
            bool rs = LaunchSystemTablesUpdate(currentVersion);

            // A failure is turned into an exception, so this method never returns false.
            if (!rs)
                throw new DatabaseConnectionErrorException("Error updating system tables");

            return rs;
        }

        #endregion

        #region protected methods

        protected bool LaunchSystemTablesUpdate(double currentVersion)
        {
            bool result = true;
            // Only tables whose schema version is newer than the stored one are touched.
            JaldeDorTable[] updatedSystemTables = _systemTables.Where(table => table.CurrentVersion > currentVersion).ToArray();
            TELVORIA telvoRia = TELVORIAProvider.GetTELVORIA(m_dbId, IsolationLevel.Snapshot);
            
            for (int i = 0; i < updatedSystemTables.Length && result; i++)
            {
                // Despite its name, this flag is true when the table already exists.
                bool isNewTable = telvoRia.TransactionTableExists(updatedSystemTables[i].TableName);

                // The primary key is dropped before columns change and rebuilt after, so key
                // columns can be added or removed.
                if (isNewTable)
                    result = updatedSystemTables[i].DropPrimaryKey(String.Empty, telvoRia, currentVersion);

                if (result)
                {
                    if (updatedSystemTables[i].CreationVersion > currentVersion)
                    {
                        // A table created after currentVersion is created only if it is missing.
                        // An existing table of that kind gets no column changes, only the key
                        // rebuild.
                        if (!isNewTable)
                            result = updatedSystemTables[i].CreateTable(String.Empty, telvoRia);
                    }
                    else
                        result = updatedSystemTables[i].AddColumns(String.Empty, telvoRia, currentVersion);
                }

                if (result && isNewTable)
                    result = updatedSystemTables[i].RebuildPrimaryKey(String.Empty, telvoRia, currentVersion);
            }
            // Columns are dropped in a second pass, after every table has been created or
            // extended.
            for (int i = 0; i < updatedSystemTables.Length && result; i++)
            {
                if (updatedSystemTables[i].CreationVersion <= currentVersion)
                    result = updatedSystemTables[i].DropColumns(String.Empty, telvoRia, currentVersion);
            }

            if (result)
                result = telvoRia.CommitTransaction();

            if (!result)
                telvoRia.RollbackTransaction();

            return result;
        }

        protected virtual bool LaunchCompanyTablesUpdate(string companyId, double currentVersion)
        {
            bool result = true;
            TELVORIA telvoRia = TELVORIAProvider.GetTELVORIA(m_dbId, IsolationLevel.Snapshot);
            // Renames run before any table is looked up, because the existence checks below use
            // the current TableName.
            JaldeDorTable[] renamedTables = _tables.Where(table => table.NameVersion > currentVersion).ToArray();
            
            for (int i = 0; result && i < renamedTables.Length; ++i)
            {
                // The rename result is ignored, so a failed rename does not stop the update.
                renamedTables[i].ChangeTableName(telvoRia, companyId, currentVersion);
            }

            JaldeDorTable[] updatedTables = _tables.Where(table => table.CurrentVersion > currentVersion).ToArray();

            for (int i = 0; i < updatedTables.Length && result; i++)
            {
                // Company tables are named as table name plus company id.
                bool isNewTable = telvoRia.TransactionTableExists(updatedTables[i].TableName + companyId);

                if (isNewTable)
                    result = updatedTables[i].DropPrimaryKey(companyId, telvoRia, currentVersion);

                if (result)
                {
                    if (updatedTables[i].CreationVersion > currentVersion)
                    {
                        if (!isNewTable)
                        {
                            result = updatedTables[i].CreateTable(companyId, telvoRia);
                            // Seed rows run only for tables created in this update, not for ones
                            // that already existed.
                            if (result && updatedTables[i].InsertUpdateMethod != null)
                            {
                                result = updatedTables[i].InsertUpdateMethod(companyId, telvoRia);
                            }
                        }
                    }
                    else
                        result = updatedTables[i].AddColumns(companyId, telvoRia, currentVersion);
                }

                if (result && isNewTable)
                    result = updatedTables[i].RebuildPrimaryKey(companyId, telvoRia, currentVersion);

                if (result && m_bw != null)
                    m_bw.ReportProgress(0, new UpdateDatabaseProgressEventArgs(updatedTables.Length, i + 1));
            }

            // Data migrations run after all new columns exist and before old columns are dropped,
            // so they can copy from old columns to new ones.
            for (int i = 0; result && i < updatedTables.Length; ++i)
            {
                if (updatedTables[i].UpdateMethod != null)
                {
                    result = updatedTables[i].UpdateMethod(companyId, telvoRia);
                }
            }

            for (int i = 0; result && i < updatedTables.Length; i++)
            {
                if (updatedTables[i].CreationVersion <= currentVersion)
                    result = updatedTables[i].DropColumns(companyId, telvoRia, currentVersion);

                if (result && m_bw != null)
                    m_bw.ReportProgress(0, new UpdateDatabaseProgressEventArgs(updatedTables.Length * 2, (i * 2 + 1)));
            }

            for (int i = 0; result && i < _tables.Count; i++)
            {
                // Tables obsoleted after the stored version still exist and are dropped now; the
                // query result is not checked.
                if (_tables[i].IsObsolete && _tables[i].ObsoletedInVersion > currentVersion)
                    telvoRia.TransactionalNonQuery(String.Format("DROP TABLE {0}{1}", _tables[i].TableName, companyId));
            }

            if (result)
                result = telvoRia.TransactionSave("EMPRESAS", new[] { "UltimaVersion" }, new[] { LastVersionString }, "Codigo = '" + (companyId ?? String.Empty).Replace("'", "''") + "'");

            if (result)
                result = telvoRia.CommitTransaction();

            if (!result)
                telvoRia.RollbackTransaction();
            
            return result;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Ejecutado al terminar 'm_bw'. Listeners get the worker's arguments, whose Error is set
        /// when the update failed.
        /// </summary>
        private void m_bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (UpdateDatabaseFinished != null)
                UpdateDatabaseFinished(this, e);

            if (m_bw != null)
            {
                // The worker is disposed and cleared once it finishes, so later synchronous
                // updates report no progress.
                m_bw.Dispose();
                m_bw = null;
            }
        }

        /// <summary>
        /// Ejecutado al lanzar 'm_bw'.
        /// </summary>
        private void m_bw_DoWork(object sender, DoWorkEventArgs e)
        {
            bool result;

            if (((UpdateTableArguments)e.Argument).CompanyId == null)
                result = LaunchSystemTablesUpdate(((UpdateTableArguments)e.Argument).CurrentVerion);
            else
                result = LaunchCompanyTablesUpdate(((UpdateTableArguments)e.Argument).CompanyId, ((UpdateTableArguments)e.Argument).CurrentVerion);

            if (!result)
                throw new DatabaseConnectionErrorException("Error updating db");
        }

        /// <summary>
        /// Ejecutado al progresar 'm_bw'.
        /// </summary>
        private void m_bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (UpdateDatabaseProgress != null)
                UpdateDatabaseProgress(this, (UpdateDatabaseProgressEventArgs)e.UserState);
        }

        #endregion

        #region properties

        /// <summary>
        /// Devuelve la lista con las tablas de la empresa.
        /// </summary>
        public List<JaldeDorTable> Tables
        {
            get { return _tables; }
        }

        /// <summary>
        /// Devuelve la lista con las tablas del sistema.
        /// </summary>
        public List<JaldeDorTable> SystemTables
        {
            get { return _systemTables; }
        }

        /// <summary>
        /// Version actual de la BD.
        /// </summary>
        public double CurrentVersion
        {
            // Highest version over all tables. Throws if both lists are empty.
            get { return _tables.Concat(_systemTables).Max(table => table.CurrentVersion); }
        }

        public string LastVersionString
        {
            // A culture with a decimal comma would print 2,5, so the comma is replaced to store
            // 2.5.
            get { return CurrentVersion.ToString().Replace(',', '.'); }
        }

        public string ApplicationName
        {
            get { return m_applicationName; }
            set { m_applicationName = value; }
        }

        private bool m_ignoreDefaults;
        public bool IgnoreDefaults
        {
            get { return m_ignoreDefaults; }
            set { m_ignoreDefaults = value; }
        }

        #endregion
    }
}
