using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Linq;
using DB.Clases;
using ExtensionMethods;

namespace BD
{
    /// <summary>
    /// Holds the table and stored procedure definitions for every version and applies them per
    /// company: table names get the company code appended, and system tables get an empty suffix.
    /// </summary>
    public abstract class DbManagerBase
    {
        protected List<DbTable> _tables;
        protected List<DbTable> _systemTables;

        protected List<DBStoredProcedure> m_storedProcedures;

        protected String m_applicationName;

        protected BackgroundWorker m_bw;

        protected String m_centerLabel;

        protected String m_departmentLabel;

        private Boolean m_ignoreDefaults;

        public DbManagerBase()
        {
            _systemTables = new List<DbTable>();
            _tables = new List<DbTable>();
            m_storedProcedures = new List<DBStoredProcedure>();

            // Both calls run from the base constructor, so a derived override runs before the
            // derived constructor body has run. It can only rely on fields set by initializers.
            AddTables1_0(); // Añadir tablas que fueron creadas en la primera versión de la BD
                         
            AddStoredProcedures(); // Añadir procedimientos almacenados
                 
        }

        protected abstract void AddTables1_0();
        protected abstract void AddStoredProcedures();

        public event UpdateDatabaseProgressHandler UpdateDatabaseProgress;
        public event UpdateDatabaseFinishedHandler UpdateDatabaseFinished;

        #region Database Update Methods

        #region Version Management
        /// <summary>
        /// Obtiene la versión actual en formato de cadena de texto para poder guardarla en la tabla EMPRESAS
        /// </summary>        
        public string LastVersionString
        {
            get
            {
                // ToString follows the current culture, which may use a comma as the decimal
                // separator. The text stored in EMPRESAS always uses a dot.
                return CurrentVersion.ToString().Replace(',', '.');
            }
        }

        /// <summary>
        /// Reads the codes of all companies in EMPRESAS, in the order the reader returns them.
        /// </summary>
        public List<string> LoadCompanies()
        {
            List<string> companies = new List<string>();            
            IDB queryable = IDB.Create("SELECT Codigo FROM EMPRESAS");
                        
            while (queryable.Read())
            {                
                    companies.Add(queryable.GetString("Codigo"));                
            }
            queryable.CloseReader();
            
            return companies;
        }        

        /// <summary>
        /// Carga todas las dependencias de todas las empresas.
        /// </summary>
        /// <returns>Todas las dependencias de todas las empresas en formato Diccionario: 
        /// - String -> Cod de Empresa
        /// - List<DbGroup>-> Grupos a los que tiene acceso la empresa </returns>
        public Dictionary<string,List<DbGroup>> LoadAllTables()
        {
            // Every company gets its own new list holding all groups. The result is null, not an
            // empty dictionary, when there are no companies.
            Dictionary<string,List<DbGroup>> dict = new Dictionary<string, List<DbGroup>>();
            List<string> companies = LoadCompanies();
            if(companies.Count > 0){
                for (int i = 0; i < companies.Count; i++)
                {
                    dict.Add(companies[i], getAllDependencies());
                }
                return dict;
            }
            return null;
        }

        /// <summary>
        /// Devuelve la lista de tablas que pertenecen a cierto grupo
        /// Estas tablas se usarán para exportar y eliminar tablas en la importación
        /// </summary>
        /// <param name="dbgroup">Grupo con el cual se filtrará</param>
        /// <returns>Lista de tablas asociadas a ese grupo</returns>
        public IEnumerable<DbTable> GetTablesByGroup(DbGroup dbgroup)
        {
            // The query is lazy, so it is evaluated when the caller enumerates it and sees the
            // lists as they are then.
            IEnumerable<DbTable> dbTablesByGroup = _tables.Where(table => table.DatabaseGroup == dbgroup && !table.IsObsolete);

            // System tables live in a separate list, so the System group is looked up there
            // instead of in the company tables.
            if (dbgroup == DbGroup.System)
                dbTablesByGroup = _systemTables.Where(table => table.DatabaseGroup == dbgroup && !table.IsObsolete);
            
            return dbTablesByGroup;
        }

        public List<DbTable> GetAllTables()
        {
            return _tables;
        }

        /// <summary>
        /// Busca las dependencias que tiene cada grupo recursivamente
        /// </summary>
        /// <param name="group">Grupo cuyas dependencias buscamos</param>
        /// <returns>Lista de grupos de los cuales depende el grupo que le pasamos</returns>
        public List<DbGroup> GetDependenciesByGroup(DbGroup group)
        {
            List<DbGroup> dependencies = new List<DbGroup>();

            switch (group)
            {
                case DbGroup.AccessPunches:
                case DbGroup.AttenandancePunches:
                case DbGroup.Closure:         
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Employees)).ToList();
                    return dependencies;

                // Calendars and Profiles resolve to the Employees chain, which already lists them.
                case DbGroup.Calendars:                
                case DbGroup.Profiles:
                    return GetDependenciesByGroup(DbGroup.Employees);

                case DbGroup.Employees:
                    dependencies.Add(group);                  
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Department)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Centre)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Workdays)).ToList();
                    // Calendars and Profiles are added directly, not through recursion, because
                    // their cases call back into Employees and would never end.
                    dependencies.Add(DbGroup.Calendars);
                    dependencies.Add(DbGroup.Profiles);
                    return dependencies;

                case DbGroup.Petitions:
                case DbGroup.Logs:
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Employees)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.System)).ToList();
                    return dependencies;          

                case DbGroup.Centre:
                case DbGroup.Department:
                case DbGroup.Events:
                case DbGroup.ReportTemplates:
                case DbGroup.Terminals:
                case DbGroup.Payroll:
                case DbGroup.Visitors:
                case DbGroup.System:
                    dependencies.Add(group);
                    return dependencies;

                case DbGroup.Workdays:                    
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Events)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.Payroll)).ToList();
                    return dependencies;

                case DbGroup.AttendancePhotos:
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroup(DbGroup.AttenandancePunches)).ToList();
                    return dependencies;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gives the groups that must also be removed when this group is deleted, which is the
        /// reverse of the dependency direction. The list may contain repeats, and an unknown group
        /// yields null.
        /// </summary>
        public List<DbGroup> GetDependenciesByGroupToDel(DbGroup group)
        {
            List<DbGroup> dependencies = new List<DbGroup>();

            switch (group)
            {
                case DbGroup.AccessPunches:
                case DbGroup.ReportTemplates:
                case DbGroup.Terminals:
                case DbGroup.Closure:
                case DbGroup.Petitions:
                case DbGroup.Visitors:
                case DbGroup.Logs:
                case DbGroup.AttendancePhotos:
                    dependencies.Add(group);
                    return dependencies;

                case DbGroup.Centre:
                case DbGroup.Department:                
                case DbGroup.Calendars:
                case DbGroup.Workdays:  
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Employees)).ToList();
                    return dependencies;

                case DbGroup.Employees:
                    dependencies.Add(group);
                    // Profiles is added directly because its case recurses into Employees, so
                    // recursing from here would loop forever.
                    dependencies.Add(DbGroup.Profiles);
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.AttenandancePunches)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.AccessPunches)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Petitions)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Logs)).ToList();
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Closure)).ToList();                    
                    return dependencies;

                case DbGroup.Events:
                    dependencies.Add(group);
                    // Calendars is added without recursing, since Workdays on the next line
                    // already reaches Employees.
                    dependencies.Add(DbGroup.Calendars);
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Workdays)).ToList();                    
                    return dependencies;

                case DbGroup.Payroll:
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Workdays)).ToList();  
                    return dependencies;                                   

                case DbGroup.Profiles:
                    // Deleting Profiles means deleting Employees, whose list starts with Employees
                    // and Profiles.
                    return GetDependenciesByGroupToDel(DbGroup.Employees);
                
                case DbGroup.System:
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Petitions)).ToList();                    
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.Logs)).ToList();                                        
                    return dependencies;

                case DbGroup.AttenandancePunches:
                    dependencies.Add(group);
                    dependencies = dependencies.Concat(GetDependenciesByGroupToDel(DbGroup.AttendancePhotos)).ToList();
                    return dependencies;
                    
                default:
                    return null;
            }
        }

        /// <summary>
        /// Obtiene todos los grupos. Usada para exportar la base de datos o crear una tabla.
        /// </summary>
        /// <returns>Todos los grupos.</returns>
        public List<DbGroup> getAllDependencies()
        {
            return new List<DbGroup>() { 
                DbGroup.AccessPunches, DbGroup.AttenandancePunches, DbGroup.Calendars, DbGroup.Centre, DbGroup.Closure, DbGroup.Department, DbGroup.Employees, DbGroup.Events, 
                DbGroup.Logs, DbGroup.Petitions, DbGroup.Payroll, DbGroup.Profiles, DbGroup.ReportTemplates, DbGroup.System, DbGroup.Terminals, DbGroup.Visitors, DbGroup.Workdays, DbGroup.AttendancePhotos
            };
        }
        
        /// <summary>
        /// Crear tablas del sistema
        /// </summary>
        /// <returns>Indica si las tablas se crearon correctamente</returns>
        public bool CreateSystemTables()
        {
            // All system tables are created in one transaction. The transaction is committed only
            // when success is still true after the loop, and rolled back otherwise.
            IDB transaction = IDB.Create();
            bool success = true;

            for (int i = 0; success && i < _systemTables.Count; i++)
            {
                // Tables that already exist are skipped, so the method can be run again on an
                // existing database.
                if (!transaction.TransactionTableExists(_systemTables[i].TableName))
                    success = _systemTables[i].CreateTable(String.Empty, transaction);
            }

            if (success)
                success = transaction.CommitTransaction();
            else
                transaction.RollbackTransaction();

            return success;
        }
        
        /// <summary>
        /// Crea las tablas pertenecientes a una empresa
        /// </summary>
        /// <param name="companyId">Identificador de empresa</param>
        /// <param name="transaction">Transaccion en curso</param>
        /// <returns>Devuelve si ha ido bien</returns>
        public bool CreateTables(string companyId, IDB transaction)
        {
            bool success = true;
            // The loop stops at the first failure and leaves commit or rollback to the owner of
            // the transaction.
            for (int i = 0; success && i < _tables.Count; i++)
            {
                if (!_tables[i].IsObsolete)
                    success = _tables[i].CreateTable(companyId, transaction);
            }

            return success;
        }

        /// <summary>
        ///  Crea los procedimientos almacenados
        /// </summary>
        /// <param name="code">Código de empresa</param>
        /// <param name="transaction">Transacción</param>
        /// <returns>true si se han creado los procedimientos correctamente</returns>
        public bool CreateStoredProcedures(string code, IDB transaction)
        {
            bool success = true;
            // This is a lazy query. Count() and ElementAt(i) re-run the filter on every pass.
            var procedures = m_storedProcedures.Where(procedure => !procedure.IsObsolete);

            for (int i = 0; success && i < procedures.Count(); i++)
            {
                // A procedure runs only where it has a script for this server. An empty script
                // is skipped, so a server without scripts runs nothing and the method returns true.
                string script = procedures.ElementAt(i).GetStoredProcedureForDatabase(IDB.CurrentServer, code);
                if (script != string.Empty)
                    success = transaction.TransactionalNonQuery(script);
            }
            return success;
        }

        /// <summary>
        /// Crea los procedimientos almacenados de la version actual hasta una que le pasemos
        /// </summary>
        /// <param name="code">Código de la empresa</param>
        /// <param name="currentVersion">Version hasta la que crear procedimientos</param>
        /// <param name="transaction">Transaccion en curso</param>
        /// <returns>true si se han creado los procedimientos correctamente</returns>
        public bool CreateStoredProceduresFromVersion(string code, double currentVersion, IDB transaction)
        {
            bool success = true;
            // Only procedures newer than the stored version are created. For example, with
            // currentVersion 2.1, a procedure at 2.15 is created and one at 2.1 is not.
            var procedures = m_storedProcedures.Where(procedure => !procedure.IsObsolete && procedure.Version > currentVersion);

            for (int i = 0; success && i < procedures.Count(); i++)
            {
                string script = procedures.ElementAt(i).GetStoredProcedureForDatabase(IDB.CurrentServer, code);
                if (script != string.Empty)
                    success = transaction.TransactionalNonQuery(script);
            }
            return success;
        }

        /// <summary>
        /// Crear tablas originadas de una versión en curso
        /// </summary>
        /// <param name="companyId">Identificador de empresa</param>
        /// <param name="transaction">Transaccion en curso</param>
        /// <returns>Devuelve si ha ido bien</returns>
        public bool CreateTablesFromVersion(string companyId, IDB transaction, double version)
        {
            bool success = true;

            for (int i = 0; success && i < _tables.Count; i++)
            {
                // A table obsoleted after the given version still existed at that version, so it
                // is rebuilt as well. A table obsoleted at or before that version is skipped.
                if (!_tables[i].IsObsolete || _tables[i].IsObsolete && _tables[i].ObsoletedInVersion > version)
                    success = _tables[i].CreateFromVersionTable(companyId, version, true, transaction);
            }

            return success;
        }


        /// <summary>
        /// Crear tablas por grupo originadas de una versión en curso
        /// </summary>        
        /// <returns>Devuelve si ha ido bien</returns>
        public bool CreateGroupTablesFromVersion(string companyId, DbGroup dbGroup, IDB transaction, double version)
        {
            bool success = true;
            // Unlike GetTablesByGroup, this filter does not exclude obsolete tables. The version
            // check in the loop decides which ones are used.
            List<DbTable> listTables = _tables.Where(t=> t.DatabaseGroup == dbGroup).ToList();
            for (int i = 0; success && i < listTables.Count; i++)
            {
                if(!listTables[i].IsObsolete || listTables[i].IsObsolete && listTables[i].ObsoletedInVersion > version)
                    success = listTables[i].CreateFromVersionTable(companyId, version, true, transaction);                
            }

            return success;
        }

        

        /// <summary>
        /// Borrar tablas de una version en curso
        /// </summary>
        /// <param name="companyId">Identificador de empresa</param>
        /// <param name="transaction">Transaccion en curso</param>
        /// <returns>Devuelve si ha ido bien</returns>
        public bool DeleteTablesFromVersion(string companyId, IDB transaction, double version)
        {
            bool success = true;

            for (int i = 0; success && i < _tables.Count; i++)
            {
                // The same version rule as CreateTablesFromVersion picks which tables to drop, so
                // a drop followed by a create handles the same set.
                if (!_tables[i].IsObsolete || _tables[i].IsObsolete && _tables[i].ObsoletedInVersion > version)
                    success = _tables[i].DropTable(companyId, transaction);
            }

            return success;
        }

        /// <summary>
        /// Borrar las tablas obtenidas del grupo de una versión en curso
        /// </summary>
        /// <param name="companyId">Identificador de empresa</param>
        /// <param name="dbGroup">Grupo de base de datos</param>
        /// <param name="transaction">Transaccion en curso</param>
        /// <param name="version">Versión</param>
        /// <returns>Devuelve si ha ido bien</returns>
        public bool DeleteGroupTablesFromVersion(string companyId, DbGroup dbGroup, IDB transaction, double version)
        {
            bool success = true;
            List<DbTable> listTables = _tables.Where(t => t.DatabaseGroup == dbGroup).ToList();
            for (int i = 0; success && i < listTables.Count; i++)
            {
                if (!listTables[i].IsObsolete || listTables[i].IsObsolete && listTables[i].ObsoletedInVersion > version)
                    success = listTables[i].DropTable(companyId, transaction);
            }

            return success;
        }


        /// <summary>
        /// Crear tablas que se obsoletaron en una versión en curso
        /// </summary>
        /// <param name="companyId">Identificador empresa</param>
        /// <param name="transaction">Transacción en curso</param>
        /// <param name="version">Version actual</param>
        /// <returns>Devuelve si todo ha ido bien</returns>
        public bool CreateObsoletedTables(string companyId, IDB transaction, double version)
        {
            bool success = true;

            for (int i = 0; success && i < _tables.Count; i++)
            {
                // Brings back only the tables that were still present at the given version but
                // have since become obsolete.
                if (_tables[i].IsObsolete && _tables[i].ObsoletedInVersion > version)
                    success = _tables[i].CreateTable(companyId, transaction);
            }

            return success;
        }

        public bool DropTables(string companyId, IDB transaction)
        {
            bool success = true;

            for (int i = 0; i < _tables.Count; i++)
            {
                success &= _tables[i].DropTable(companyId, transaction);
            }

            return success;
        }
     
         public bool DropTables(string companyId, IDB transaction, List<DbTable> listDbTable)
        {
            bool success = true;

            for (int i = 0; i < listDbTable.Count; i++)
            {
                success &= listDbTable[i].DropTable(companyId, transaction);
            }

            return success;
        }

        public bool DropTable(string companyId, IDB transaction, DbTable table)
        {
                return table.DropTable(companyId, transaction);            
        }

        #region Update Database

        /// <summary>
        /// Actualiza la base de datos hasta la versión máxima posible (en sincrono)
        /// se utiliza para importar ya que es necesario que el proceso se dirija a la conformidad del usuario
        /// </summary>
        /// <returns>devuelve si ha ido bien o no</returns>
        public bool UpdateDatabase()
        {
            bool resultado = true;
            IDB queryable = IDB.Create("SELECT * FROM EMPRESAS");            
            while (queryable.Read() & resultado)
            {
                double dVersion = queryable.GetString("UltimaVersion").ToDouble();

                resultado = UpdateVersionSynchronous(queryable.GetString("Codigo"), dVersion);
            }            
            return resultado;
        }

        /// <summary>
        /// Actualiza las tablas de una empresa desde la versión de su última actualización hasta la versión actual
        /// </summary>
        /// <param name="companyId">código de empresa (null para sistema)</param>
        /// <param name="currentVersion">Versión actual</param>
        /// <returns>Devuelve si ha ido bien la actualización</returns>
        public bool UpdateVersionSynchronous(string companyId, double currentVersion)
        {
            bool resultado = true;
            // A null company code selects the system tables, not a company.
            if (companyId == null)
            { 
                resultado = LaunchSystemTablesUpdate(currentVersion); // Actualiza las tablas de sistema
            }
            else
            {
                try
                {
                    resultado = LaunchCompanyTablesUpdate(companyId, currentVersion); // Actualiza las tablas de la empresa dada
                    if (resultado)
                        resultado = LaunchStoredProceduresUpdate(companyId, currentVersion); // Actualiza los procedimientos de la empresa
                }
                catch
                {                    
                    resultado = false;
                }                
            }
            
            return resultado;
        }

        /// <summary>
        /// Actualiza la empresa pasada por parámetros
        /// </summary>
        /// <param name="companyId">Identificador de la empresa a actualizar</param>
        /// <param name="currentVersion">Versión hasta la que actualizará</param>
        public void UpdateVersion(string companyId, double currentVersion)
        {
            // A new worker is created on each call. While it exists, LaunchCompanyTablesUpdate
            // reports progress through it. The completion handler disposes it and sets it to null,
            // so synchronous updates report no progress.
            m_bw = new BackgroundWorker();
            m_bw.WorkerReportsProgress = true;
            m_bw.DoWork += new DoWorkEventHandler(m_bw_DoWork);
            m_bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_bw_RunWorkerCompleted);
            m_bw.ProgressChanged += new ProgressChangedEventHandler(m_bw_ProgressChanged);
            // The worker starts at once. Completion is signalled through UpdateDatabaseFinished
            // whatever the result, and failures are shown in a message box from DoWork.
            m_bw.RunWorkerAsync(new UpdateTableArguments { CurrentVerion = currentVersion, CompanyId=companyId});
        }

        public bool UpdateSystemTables(double currentVersion)
        {
            bool success = LaunchSystemTablesUpdate(currentVersion);
            if (!success)
                MessageBox.Show(IDB.Err.Description, m_applicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);

            return success;
        }

        /// <summary>
        /// Pads stored versions shorter than five characters with trailing zeros, for example "2.1"
        /// becomes "2.100", to match the format written after an update. When several rows are
        /// fixed, success reflects only the last save.
        /// </summary>
        public bool FixDatabaseVersionIfNeeded()
        {
            bool success = true;

            IDB queryable = IDB.Create("SELECT * FROM EMPRESAS");
            while (queryable.Read())
            {
                string version = queryable.GetString("UltimaVersion");
                if (version.Length < 5)
                {
                    version = version.PadRight(5, '0');
                    // The code is read from the database but still has its quotes escaped, because
                    // it is inserted into the WHERE text.
                    success = IDB.Save("EMPRESAS", new String[] { "UltimaVersion" }, new String[] { version }, String.Format("Codigo='{0}'", EscapeSqlValue(queryable.GetString("Codigo"))));
                }
            }
            queryable.CloseReader();

            return success;
        }

        /// <summary>
        /// All system tables newer than currentVersion are changed in one transaction. It is
        /// committed only if every step succeeds, and rolled back otherwise.
        /// </summary>
        protected bool LaunchSystemTablesUpdate(double currentVersion)
        {
            bool resultado = true;
            IDB transaccion = IDB.Create();
            DbTable[] dbSistema = _systemTables.Where(table => table.CurrentVersion > currentVersion).ToArray();
            for (int i = 0; i < dbSistema.Length & resultado; i++)
            {
                bool exists = transaccion.TransactionTableExists(dbSistema[i].TableName);

                // On an existing table the primary key is dropped before columns change and
                // rebuilt afterwards, so the key can cover columns added in the new version.
                if (exists)
                    resultado = dbSistema[i].DropPrimaryKey(String.Empty, transaccion, currentVersion);
                // Tables created after currentVersion are created whole. Older ones only receive
                // the columns added since currentVersion.
                if (resultado) if (dbSistema[i].CreationVersion > currentVersion)
                    {
                        if (!exists)
                            resultado = dbSistema[i].CreateTable(String.Empty, transaccion);
                    }                 
                    else
                        resultado = dbSistema[i].AddColumns(String.Empty, transaccion, currentVersion);
                if (resultado & exists) resultado = dbSistema[i].RebuildPrimaryKey(String.Empty, transaccion, currentVersion);

            }

            // Columns are dropped in a second pass, after every table has gained its new columns
            // and its keys have been rebuilt.
            for (int i = 0; i < dbSistema.Length & resultado; i++)
            {
                if (dbSistema[i].CreationVersion <= currentVersion)
                    resultado = dbSistema[i].DropColumns(String.Empty, transaccion, currentVersion);
            }
            if (resultado)
                resultado = transaccion.CommitTransaction();
            if (!resultado)
                transaccion.RollbackTransaction();

            return resultado;
        }

        private bool LaunchStoredProceduresUpdate(string companyId, double currentVersion)
        {
            bool resultado = true;
            IDB transaccion = IDB.Create();
            // Procedures obsoleted after the stored version still exist in the database and are
            // dropped. Their names include the company code.
            var deletingProcedures = m_storedProcedures.Where(procedure => procedure.IsObsolete && procedure.ObsoletedInVersion > currentVersion);

            for (int i = 0; resultado && i < deletingProcedures.Count(); i++)
            {
                resultado = transaccion.TransactionalNonQuery(String.Format("DROP PROCEDURE {0}", deletingProcedures.ElementAt(i).GetProcedureName(companyId)));
            }
                                  
            // Drops run before creates in the same transaction, so a procedure can be dropped and
            // then recreated under the same name.
            if (resultado)
                resultado = CreateStoredProceduresFromVersion(companyId, currentVersion, transaccion);

            if (resultado)
                resultado = transaccion.CommitTransaction();

            if (!resultado)
                transaccion.RollbackTransaction();           
            
            return resultado;
        }

        /// <summary>
        /// Runs the whole company upgrade in one transaction, in this order: renames, new tables or
        /// added columns, key rebuilds, data update methods, column drops, drops of obsolete
        /// tables, and finally recording the new version in EMPRESAS. The commit happens only if
        /// every step succeeded.
        /// </summary>
        protected virtual bool LaunchCompanyTablesUpdate(string companyId, double currentVersion)
        {
            bool resultado = true;
            IDB transaccion = IDB.Create();
            // Renames come first, so later steps, which build the table name plus the company
            // code, find the tables under their current names.
            DbTable[] dbEmpresa = _tables.Where(table => table.NameVersion > currentVersion).ToArray();
            for (int i = 0; resultado && i < dbEmpresa.Length; i++)
            {
                dbEmpresa[i].ChangeTableName(transaccion, companyId, currentVersion);
            }
            dbEmpresa = _tables.Where(table => table.CurrentVersion > currentVersion).ToArray();
            for (int i = 0; i < dbEmpresa.Length & resultado; i++)
            {
                // The existence check happens before any change is made, so exists still refers to
                // the state before this update.
                bool exists = transaccion.TransactionTableExists(dbEmpresa[i].TableName + companyId);
                if (resultado)
                {
                    if (dbEmpresa[i].CreationVersion > currentVersion)
                    {
                        if (!exists)
                        {
                            resultado = dbEmpresa[i].CreateTable(companyId, transaccion);

                            // InsertUpdateMethod only fills tables that were just created. Tables
                            // that already existed are not filled again.
                            if (resultado && dbEmpresa[i].InsertUpdateMethod != null)
                            {
                                resultado = dbEmpresa[i].InsertUpdateMethod(companyId, transaccion);
                            }

                        }   
                    }
                    else
                    {                        
                        resultado = dbEmpresa[i].AddColumns(companyId, transaccion, currentVersion);
                    }
                }

                if (resultado && exists)
                    resultado = dbEmpresa[i].DropPrimaryKey(companyId, transaccion, currentVersion);

                if (resultado && exists)
                    resultado = dbEmpresa[i].RebuildPrimaryKey(companyId, transaccion, currentVersion);

                if (resultado && m_bw != null)
                    m_bw.ReportProgress(0, new UpdateDatabaseProgressEventArgs(dbEmpresa.Length, i + 1));
            }

            // Update methods run after every table has its new columns, so data can be moved into
            // them before old columns are dropped.
            for (int i = 0; resultado && i < dbEmpresa.Length; i++)
            {
                if (dbEmpresa[i].UpdateMethod != null)
                    resultado = dbEmpresa[i].UpdateMethod(companyId, transaccion);
                if (!resultado)
                    MessageBox.Show(i.ToString());
            }

            for (int i = 0; resultado && i < dbEmpresa.Length; i++)
            {
                if (dbEmpresa[i].CreationVersion <= currentVersion)
                    resultado = dbEmpresa[i].DropColumns(companyId, transaccion, currentVersion);
                if (resultado && m_bw != null)
                    m_bw.ReportProgress(0, new UpdateDatabaseProgressEventArgs(dbEmpresa.Length * 2, i * 2 + 1));
            }

            // This loop goes over all tables, not only the ones being updated. It drops the tables
            // that were obsoleted after the stored version.
            for (int i = 0; resultado && i < _tables.Count; i++)
            {
                if (_tables[i].IsObsolete && _tables[i].ObsoletedInVersion > currentVersion)
                {
                    resultado = transaccion.TransactionalNonQuery(String.Format("DROP TABLE {0}{1}", _tables[i].TableName, companyId));
                }
            }

            if (resultado)//Actualizamos la empresa para que refleje su última versión de actualización
                resultado = transaccion.TransactionSave("EMPRESAS", new String[] { "UltimaVersion" }, new String[] { LastVersionString.PadRight(5, '0') }, "Codigo = '" + EscapeSqlValue(companyId) + "'"); 

            if (resultado)
                resultado = transaccion.CommitTransaction();

            if (!resultado)
                transaccion.RollbackTransaction();

            return resultado;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal. Null stays null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            if (value == null)
                return null;

            return value.Replace("'", "''");
        }

        /// <summary>
        /// Raises UpdateDatabaseFinished on success and on failure alike. Listeners get no result
        /// flag.
        /// </summary>
        void m_bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (UpdateDatabaseFinished != null)
                UpdateDatabaseFinished(this, new EventArgs());

            if (m_bw != null)
            {
                m_bw.Dispose();
                m_bw = null;
            }
        }

        void m_bw_DoWork(object sender, DoWorkEventArgs e)
        {
            bool resultado = true;

            // Mirrors UpdateVersionSynchronous, but the exception text and stack trace are stored
            // in IDB.Err so the message box shows them.
            if (((UpdateTableArguments)e.Argument).CompanyId == null)
            {
                resultado = LaunchSystemTablesUpdate(((UpdateTableArguments)e.Argument).CurrentVerion); // Actualiza las tablas de sistema
            }
            else
            {
                try
                {                    
                    resultado = LaunchCompanyTablesUpdate(((UpdateTableArguments)e.Argument).CompanyId, ((UpdateTableArguments)e.Argument).CurrentVerion); // Actualiza las tablas de la empresa dada
                    if (resultado)
                        resultado = LaunchStoredProceduresUpdate(((UpdateTableArguments)e.Argument).CompanyId, ((UpdateTableArguments)e.Argument).CurrentVerion); // Actualiza los procedimientos de la empresa
                }
                catch (Exception ex)
                {
                    resultado = false;
                    IDB.Err.Description = ex.Message + "\n\n" + ex.StackTrace;
                }
            }
            // This message box is shown from inside DoWork, not from the completion handler.
            if (!resultado)   
                MessageBox.Show(IDB.Err.Description, "Database update", MessageBoxButtons.OK, MessageBoxIcon.Error);

        }

        void m_bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (UpdateDatabaseProgress != null)
                UpdateDatabaseProgress(this, (UpdateDatabaseProgressEventArgs)e.UserState);
        }

        #endregion

        #endregion

        #region Propiedades

        /// <summary>
        /// Obtiene la lista actual de tablas (solo se debe de usar para consulta)
        /// </summary>
        public List<DbTable> Tables { get { return _tables; } }


        public List<DbTable> SystemTables { get { return _systemTables; } }

        /// <summary>
        /// Obtiene la  versión actual de la base de datos
        /// </summary>
        public double CurrentVersion
        {
            // The version is the highest version of any table, system table or stored procedure.
            // For example, tables at most 2.15 and procedures at most 2.2 give 2.2. With no
            // procedures, the minimum is 1. Max throws when there are no tables at all.
            get
            {
                double max = 1;
                double tablesMax = (_tables.Concat(_systemTables)).Max(table => table.CurrentVersion);
                
                if (m_storedProcedures.Count > 0)
                    max = m_storedProcedures.Max(procedure => procedure.Version);

                return (tablesMax > max) ? tablesMax : max;
            }
        }

        /// <summary>
        /// Nombre de la aplicación
        /// </summary>
        public String ApplicationName
        {
            set { m_applicationName = value; }
            get { return m_applicationName; }
        }

        /// <summary>
        /// Indica si se usan los valores por defecto de los campos para la creación o actualización de las tablas
        /// </summary>
        public Boolean IgnoreDefaults
        {
            set
            {
                m_ignoreDefaults = value;
            }

            get
            {
                return m_ignoreDefaults;
            }
        }

        #endregion




        #endregion        
    }

    /// <summary>
    /// Evento que se lanza desde el runner de base de datos en segundo plano
    /// para informar del evento de actualización prgresiva
    /// </summary>
    public sealed class UpdateDatabaseProgressEventArgs
    {
        private Int32 m_tablesToUpdate;
        
        private Int32 m_tablesUpdated;

        /// <summary>
        /// Lanza el evento de progreso
        /// </summary>
        /// <param name="tablesToUpdate">Número de tablas a actualizar</param>
        /// <param name="tablesUpdated">Número de tablas actualizadas</param>
        public UpdateDatabaseProgressEventArgs(Int32 tablesToUpdate, Int32 tablesUpdated)
        {
            m_tablesUpdated = tablesUpdated;
            m_tablesToUpdate = tablesToUpdate;
        }
    
        /// <summary>
        /// Número de tablas a actualizar
        /// </summary>
        public int TablesToUpdate
        {
            get { return m_tablesToUpdate; }
        }

        /// <summary>
        /// Número de tablas actualizadas
        /// </summary>
        public int TablesUpdated
        {
            get { return m_tablesUpdated; }
        }
    }

    
}
