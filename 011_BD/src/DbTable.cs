using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BD
{
    /// <summary>
    /// Clase base de tablas
    /// </summary>
    public abstract class DbTable
    {
        #region Atributos Protegidos

        /// <summary>
        /// Indicador de que es obsoleta (abandonada)
        /// </summary>
        protected bool m_IsObsolete;

        /// <summary>
        /// Obsoleta en esta versión
        /// </summary>
        protected double m_ObsoletedInVersion;

        /// <summary>
        /// Listado de columnas que forman esta tabla
        /// </summary>
        protected List<DBColumn> m_columns;

        /// <summary>
        /// Nombre de la tabla en la base de datos
        /// </summary>
        protected string m_tableName;

        /// <summary>
        /// Nombre abreviado de la tabla
        /// </summary>
        protected string m_ShortTableName;

        /// <summary>
        /// Nombres que ha tenido la tabla en la base de datos según la versión
        /// </summary>
        protected IList<DBTableName> m_tableNames;

        protected Object m_filter;

        /// <summary>
        /// Método que inserta los valores por defecto en una nueva tabla
        /// </summary>
        protected InsertDefaults m_insertDefaultsMethod;

        /// <summary>
        /// Método que establece valores por defecto en la actualización de una tabla
        /// </summary>
        protected InsertDefaults m_insertUpdateMethod;

        /// <summary>
        /// Template de nombre de trigger.
        /// 0: Nombre abreviado de la tabla
        /// 1: Columna
        /// 2: Parámetro IDEmpresa
        /// </summary>
        private const string triggerNameTemplate = "{0}_{1}t_{2}";

        /// <summary>
        /// Template de nombre de secuencia.
        /// 0: Nombre abreviado de la tabla
        /// 1: Columna
        /// 2: Parámetro IDEmpresa
        /// </summary>
        private const string sequenceNameTemplate = "{0}_{1}s_{2}";

        /// <summary>
        /// Metodo que indica el modo en que deben actualizarse ciertos datos de la tabla (normalmente campos calculados
        /// necesitarán un refresco ahora que el formato se puede adaptar a las necesidades de los usuario
        /// </summary>
        protected UpdateMethod m_updateMethod;
        #endregion

        #region Propiedades Públicas

        /// <summary>
        /// Grupo al que pertenece la tabla
        /// </summary>
        public abstract DbGroup DatabaseGroup { get; }

        /// <summary>
        /// Listado de columnas que forman esta tabla
        /// </summary>
        public List<DBColumn> Columns
        {
            get { return m_columns; }
            set { m_columns = value; }
        }

        /// <summary>
        /// Listado de columnas requeridas inicialmente por las tablas
        /// </summary>
        public List<DBColumn> DefaultColumns
        {
            // Only columns introduced in version 1 count as default columns. Columns added later
            // are excluded even if they are active.
            get { return m_columns.FindAll(x => x.Version == 1); }
        }

        /// <summary>
        /// Método que inserta los valores por defecto en una nueva tabla
        /// </summary>
        public InsertDefaults InsertDefaultsMethod { get { return m_insertDefaultsMethod; } set { m_insertDefaultsMethod = value; } }

        /// <summary>
        /// Método que reinserta los valores por defecto en una tabla en caso de actualizacion
        /// </summary>
        public InsertDefaults InsertUpdateMethod { get { return m_insertUpdateMethod; } set { m_insertUpdateMethod = value; } }

        /// <summary>
        /// Version maxima de las columnas que contiene la tabla
        /// </summary>
        public double CurrentVersion
        {
            get
            {
                double nameVersion;
                // A column counts at its highest version, whether that is when it was added or
                // when it was made obsolete. A column added in 1 and obsoleted in 3 counts as 3.
                // Max throws when the column list is empty.
                double columnVersion = m_columns.Max(item => item.Version > item.ObsoletedInVersion ? item.Version : item.ObsoletedInVersion);
                if (m_tableNames != null)
                    nameVersion = m_tableNames.Max(item => item.Version);
                else
                    nameVersion = CreationVersion;
                // The result is the higher of the column version and the table-name version, so a
                // table rename alone also raises the version.
                return columnVersion > nameVersion ? columnVersion : nameVersion;
            }
        }

        /// <summary>
        /// Versión maxima de los nombres de una tabla
        /// </summary>
        public double NameVersion
        {
            get
            {
                // With no rename history, the name version falls back to the lowest column
                // version.
                double returnValue = CreationVersion;
                if (m_tableNames != null)
                    returnValue = m_tableNames.Max(item => item.Version);
                return returnValue;
            }
        }

        /// <summary>
        /// Version mínima de las columnas que contiene la tabla
        /// </summary>
        public double CreationVersion
        {
            get
            {
                // Min throws on an empty column list, so every table needs at least one column.
                return m_columns.Min(item => item.Version);
            }
        }

        /// <summary>
        /// Nombre de la tabla en la base de datos
        /// </summary>
        public string TableName { get { return m_tableName; } set { m_tableName = value; } }

        /// <summary>
        /// Indicador de que es obsoleta (abandonada)
        /// </summary>
        public bool IsObsolete { get { return m_IsObsolete; } }

        /// <summary>
        /// Obsoleta en esta versión
        /// </summary>
        public double ObsoletedInVersion { get { return m_ObsoletedInVersion; } }

        /// <summary>
        /// Metodo que indica el modo en que deben actualizarse ciertos datos de la tabla (normalmente campos calculados
        /// necesitarán un refresco ahora que el formato se puede adaptar a las necesidades de los usuario
        /// </summary>
        public UpdateMethod UpdateMethod { get { return m_updateMethod; } set { m_updateMethod = value; } }
        #endregion

        #region Métodos Protegidos
        /// <summary>
        /// Añade una columna a la tabla
        /// </summary>
        /// <param name="item">Especificaciones de la columna</param>
        protected void AddColumn(DBColumn item)
        {
            m_columns.Add(item);
        }
        #endregion

        #region Métodos Públicos

        /// <summary>
        /// Obtiene el nombre que tenía la tabla en la versión indicada
        /// </summary>
        /// <param name="version">Versión a consultar</param>
        /// <returns>Nombre de la tabla en esa versión</returns>
        public string GetOldTableName(double version)
        {
            double oldTableNameVersion = 1;
            string oldTableName = string.Empty;
            if (m_tableNames != null)
            {
                foreach (var item in m_tableNames)
                {
                    // This picks the name with the highest version that is not above the requested
                    // one; on equal versions the later entry wins. With names {1:"A", 3:"B"},
                    // version 2 gives "A" and version 3 gives "B". If no entry qualifies the
                    // result is an empty string.
                    if (item.Version <= version && item.Version >= oldTableNameVersion)
                    {
                        oldTableNameVersion = item.Version;
                        oldTableName = item.Name;
                    }
                }
            }
            else
                oldTableName = m_tableName;
            return oldTableName;
        }

        /// <summary>
        /// Renombrado de una tabla.
        /// </summary>
        /// <param name="transaction">Transacción en cuyo contexto se realiza el cambio</param>
        /// <param name="companyId">Identificador de la empresa</param>
        /// <param name="currentVersion">Versión actual de la tabla</param>
        public void ChangeTableName(IDB transaction, string companyId, double currentVersion)
        {
            string query = string.Empty;
            string oldName = string.Empty;
            oldName = GetOldTableName(currentVersion);
            // The rename runs only when the name differs and the old table still exists, so
            // running it twice does nothing the second time.
            if (oldName != m_tableName && transaction.TransactionTableExists(oldName + companyId))
            {
                query = GetChangeTableNameQuery(oldName + companyId, m_tableName + companyId);
                transaction.TransactionalNonQuery(query);
            }
        }

        /// <summary>
        /// Genera la sentecia para renombrar una tabla.
        /// </summary>
        /// <param name="oldName">Nombre original de la tabla</param>
        /// <param name="newName">Nombre nuevo</param>
        /// <returns>Sentencia SQL</returns>
        private string GetChangeTableNameQuery(string oldName, string newName)
        {
            string query = string.Empty;
            switch (IDB.CurrentServer)
            {
                case ServerType.MySql:
                    query = String.Format("RENAME TABLE {0} TO {1}", oldName, newName);
                    break;
                case ServerType.Oracle:
                    query = String.Format("RENAME {0} TO {1}", oldName, newName);
                    break;
                case ServerType.SqlServer:
                    query = String.Format("EXEC sp_rename '{0}', '{1}'", oldName, newName);
                    break;
            }
            return query;
        }

        /// <summary>
        /// Método auxiliar para escribir una lista de campos/valores en las tablas redefinidas
        /// </summary>
        /// <param name="transaction">Transacción actual o null</param>
        /// <param name="companyId">Identificador de la empresa</param>
        /// <param name="fields">Campos a escribir</param>
        /// <param name="values">Valores de los campos</param>
        /// <returns>Éxito de la operación</returns>
        protected bool SaveValue(IDB transaction, string companyId, string[] fields, string[] values)
        {
            bool success;
            // With no transaction the write goes through the static IDB.Save; otherwise it joins
            // the caller's transaction. Both write to table name plus company id.
            if (transaction == null)
            {
                success = IDB.Save(m_tableName + companyId, fields, values);
            }
            else
            {
                success = transaction.TransactionSave(m_tableName + companyId, fields, values);
            }
            return success;
        }

        private string GetMySQLDataTypeDescription(DbType type, int length)
        {
            string dataTypeDescription = String.Empty;
            switch (type)
            {
                case DbType.Text:
                    dataTypeDescription = "CHAR(" + length.ToString() + ")";
                    break;
                case DbType.LongText:
                    dataTypeDescription = "TEXT";
                    break;
                case DbType.SmallInt:
                    dataTypeDescription = "SMALLINT";
                    break;
                case DbType.Int:
                    dataTypeDescription = "INT";
                    break;
                case DbType.TinyInt:
                    dataTypeDescription = "TINYINT";
                    break;
                case DbType.BigInt:
                    dataTypeDescription = "BIGINT";
                    break;
                case DbType.Float:
                    dataTypeDescription = "FLOAT";
                    break;
                case DbType.Binary:
                    dataTypeDescription = "BLOB";
                    break;
                case DbType.Autonumeric:
                    dataTypeDescription = "BIGINT AUTO_INCREMENT";
                    break;
            }
            return dataTypeDescription;
        }

        private string GetSqlServerDataTypeDescription(DbType type, Int32 length)
        {
            string dataTypeDescription = String.Empty;
            switch (type)
            {
                case DbType.Text:
                    dataTypeDescription = "CHAR(" + length.ToString() + ")";
                    break;
                case DbType.LongText:
                    dataTypeDescription = "TEXT";
                    break;
                case DbType.SmallInt:
                    dataTypeDescription = "SMALLINT";
                    break;
                case DbType.TinyInt:
                    dataTypeDescription = "TINYINT";
                    break;
                case DbType.Int:
                    dataTypeDescription = "INT";
                    break;
                case DbType.Float:
                    dataTypeDescription = "FLOAT";
                    break;
                case DbType.BigInt:
                    dataTypeDescription = "BIGINT";
                    break;
                case DbType.Binary:
                    dataTypeDescription = "IMAGE";
                    break;
                case DbType.Autonumeric:
                    dataTypeDescription = "BIGINT IDENTITY";
                    break;
            }
            return dataTypeDescription;
        }

        private string GetOracleDataTypeDescription(DbType type, int length)
        {
            string dataTypeDescription = String.Empty;
            switch (type)
            {
                case DbType.Text:
                    // Text columns are declared with twice the requested length on Oracle; for
                    // example, length 10 becomes CHAR(20).
                    dataTypeDescription = "CHAR(" + (length * 2).ToString() + ")";
                    break;
                case DbType.LongText:
                    dataTypeDescription = "VARCHAR2(4000)";
                    break;
                case DbType.SmallInt:
                    dataTypeDescription = "NUMBER(3)";
                    break;
                case DbType.TinyInt:
                    dataTypeDescription = "NUMBER(2)";
                    break;
                case DbType.Int:
                    dataTypeDescription = "NUMBER(5)";
                    break;
                case DbType.BigInt:
                    dataTypeDescription = "NUMBER(20)";
                    break;
                case DbType.Float:
                    dataTypeDescription = "FLOAT";
                    break;
                case DbType.Binary:
                    dataTypeDescription = "BLOB";
                    break;
                case DbType.Autonumeric:
                    // Oracle gets no auto-increment type here. The value comes from the sequence
                    // and trigger made in CreateSequences.
                    dataTypeDescription = "NUMBER(20)";
                    break;
            }
            return dataTypeDescription;
        }

        private string GetDataTypeDescription(DBColumn column, bool update = true)
        {
            StringBuilder dataTypeDescription = new StringBuilder();
            switch (IDB.CurrentServer)
            {
                case ServerType.MySql:
                    dataTypeDescription.Append(GetMySQLDataTypeDescription(column.DataType, column.Length));
                    break;
                case ServerType.Oracle:
                    dataTypeDescription.Append(GetOracleDataTypeDescription(column.DataType, column.Length));
                    break;
                case ServerType.SqlServer:
                    dataTypeDescription.Append(GetSqlServerDataTypeDescription(column.DataType, column.Length));
                    break;
            }
            switch (IDB.CurrentServer)
            {
                case ServerType.Oracle:
                    if (column.DefaultValue != null)
                    {
                        if (column.DataType == DbType.Text || column.DataType == DbType.LongText)
                            dataTypeDescription.Append(" DEFAULT " + "'" +
                            column.DefaultValue.ToString() + "'");
                        else
                            dataTypeDescription.Append(" DEFAULT " +
                            column.DefaultValue.ToString());
                    }
                    // Oracle writes DEFAULT before NOT NULL and leaves NOT NULL off primary-key
                    // columns, because the PRIMARY KEY constraint already makes them non-null.
                    if (column.IsNotNull && !column.IsPrimaryKey)
                    {
                        dataTypeDescription.Append(" NOT NULL");
                    }
                    break;
                default:
                    // The other servers put NOT NULL first and always mark primary-key columns NOT
                    // NULL.
                    if (column.IsNotNull || column.IsPrimaryKey)
                    {
                        dataTypeDescription.Append(" NOT NULL");
                    }
                    // When update is false the DEFAULT clause is left out. ChangeMicrosoftColumn
                    // relies on this because ALTER COLUMN takes no DEFAULT; it adds the default in
                    // a separate statement.
                    if (update)
                        if (column.DefaultValue != null)
                        {
                            if (column.DataType == DbType.Text || column.DataType == DbType.LongText)
                                dataTypeDescription.Append(" DEFAULT " + "'" +
                                column.DefaultValue.ToString() + "'");
                            else
                                dataTypeDescription.Append(" DEFAULT " +
                                column.DefaultValue.ToString());
                        }
                    break;
            }
            return dataTypeDescription.ToString();
        }
        #endregion

        #region Métodos Públicos

        /// <summary>
        /// Crea la tabla en la base de datos
        /// </summary>
        /// <param name="companyId">Identificador de la empresa</param>
        public bool CreateTable(string companyId)
        {
            return CreateTable(companyId, null);
        }

        /// <summary>
        /// Crea la tabla en la base de datos
        /// </summary>
        /// <param name="companyId">Identificador de la empresa</param>
        /// <param name="transaction">Indica si se debe de hacer en el contexto de una transaccion</param>
        public bool CreateTable(string companyId, IDB transaction)
        {
            IEnumerable<DBColumn> activeColumns;
            GetCurrentActiveColumns(out activeColumns);
            return CreateTableIndexesAndPK(companyId, activeColumns, false, transaction);
        }

        /// <summary>
        /// Crea la tabla en la base de datos
        /// </summary>
        /// <param name="companyId">Identificador de la empresa</param>
        /// <param name="version">Versión de la tabla a crear</param>
        public bool CreateFromVersionTable(string companyId, double version)
        {
            return CreateFromVersionTable(companyId, version, true, null);
        }

        /// <summary>
        /// Crea la tabla en la base de datos
        /// </summary>
        /// <param name="companyId">Identificador de la empresa</param>
        /// <param name="version">Versión de la tabla a crear</param>
        /// <param name="ignoreDefaults">Indica si no se deben insertar los valores por defecto</param>
        /// <param name="transaction">Indica si se debe de hacer en el contexto de una transaccion</param>
        public bool CreateFromVersionTable(string companyId, double version, bool ignoreDefaults, IDB transaction)
        {
            IEnumerable<DBColumn> activeColumns;
            GetActiveForVersionColumns(version, out activeColumns);
            return CreateTableIndexesAndPK(companyId, activeColumns, ignoreDefaults, transaction);
        }

        /// <summary>
        /// Obtiene una lista con las columnas activas al día de hoy (no obsoletas)
        /// </summary>
        /// <param name="activeColumns">Lista de salida</param>
        private void GetCurrentActiveColumns(out IEnumerable<DBColumn> activeColumns)
        {
            activeColumns = (from column in m_columns
                             where !(column.IsObsolete)
                             select column);
        }

        /// <summary>
        /// Obtiene una lista con las columnas válidas para la versión indicada
        /// </summary>
        /// <param name="version">Versión actual</param>
        /// <param name="activeColumns">Lista de salida</param>
        private void GetActiveForVersionColumns(double version, out IEnumerable<DBColumn> activeColumns)
        {
            activeColumns = (from column in m_columns
                             where column.Version <= version && (!column.IsObsolete || column.ObsoletedInVersion > version)
                             select column);
        }

        /// <summary>
        /// Crea columnas, índices, PK y secuencias para una lista de columnas
        /// </summary>
        /// <param name="companyId">Id de la empresa activa</param>
        /// <param name="activeColumns">Columnas hacer las acciones</param>
        /// <param name="ignoreDefaults">Indica si no se deben insertar los valores por defecto</param>
        /// <param name="transaction">Transacción para realizar las acciones</param>
        private bool CreateTableIndexesAndPK(string companyId, IEnumerable<DBColumn> activeColumns, bool ignoreDefaults, IDB transaction)
        {
            //no hay nada que hacer, devolver éxito
            if (activeColumns.Count() == 0)
                return true;
            //Crear tabla
            bool success;
            string CreationQuery = BuildCreationQuery(companyId, activeColumns);
            if (transaction == null)
                success = IDB.NonQuery(CreationQuery);
            else
                success = transaction.TransactionalNonQuery(CreationQuery);
            //Crear indices
            if (success)
                success = CreateIndexes(companyId, activeColumns, transaction);
            //Preparar secuencias de autonumericos para Oracle
            string[] autonumericColumns =
                (from column in activeColumns
                 where column.DataType == DbType.Autonumeric
                 select column.Name).ToArray();
            // Sequences are created after the table because each trigger refers to the table by
            // name.
            for (int i = 0; success && i < autonumericColumns.Length; i++)
                success = CreateSequences(transaction, autonumericColumns[i], companyId);
            // Default rows are inserted last, once the table, indexes and sequences are in place.
            if (success && !ignoreDefaults && m_insertDefaultsMethod != null)
                success = m_insertDefaultsMethod.Invoke(companyId, transaction);
            return success;
        }

        private string BuildCreationQuery(string companyId, IEnumerable<DBColumn> activeColumns)
        {
            StringBuilder query = new StringBuilder();
            List<string> pkConstraints = new List<string>();
            //Obtiene la definición de las columnas de la consulta primero
            query.Append(String.Format("CREATE TABLE {0}{1} (", m_tableName, companyId));
            foreach (DBColumn column in activeColumns)
            {
                if (IDB.CurrentServer == ServerType.MySql)
                    query.Append("`" + column.Name + "`");
                else
                    query.Append(column.Name);
                query.Append(" ");
                query.Append(GetDataTypeDescription(column));
                query.Append(", ");
                if (column.IsPrimaryKey)
                    pkConstraints.Add(column.Name);
            }
            //Obtiene la definición de las PKs al final de la consulta
            if (pkConstraints.Count == 0)
                query.Remove(query.Length - 2, 2);
            else
            {
                // The constraint name keeps at most the first 24 characters of the table name.
                // Shorter names are left-padded and then trimmed, so they come out unchanged. A
                // 30-character name keeps only its first 24 characters, and the company id is
                // appended after the cut.
                query.Append("CONSTRAINT " +
                    "PK_" + m_tableName.PadLeft(24).Substring(0, 24).Trim() + companyId +
                    " PRIMARY KEY (");
                query.Append(String.Join(", ", pkConstraints.ToArray()));
                query.Append(")");
            }
            query.Append(")");
            //Parámetro obligatorio de Mysql para Unicode
            if (IDB.CurrentServer == ServerType.MySql)
                query.Append(" ENGINE = MyISAM CHARACTER SET utf8 COLLATE utf8_unicode_ci");
            return query.ToString();
        }

        /// <summary>
        /// Crea secuencias y triggers para las columnas de autonumérico
        /// </summary>
        /// <param name="transaction">Transacción abierta</param>
        /// <param name="columnName">Columna autonumérica</param>
        /// <param name="companyId">ID de la empresa activa</param>
        /// <returns>Éxito de la operación</returns>
        private bool CreateSequences(IDB transaction, string columnName, string companyId)
        {
            //solo necesario para Oracle por el autonumérico
            if (IDB.CurrentServer != ServerType.Oracle)
                return true;

            bool success;
            //generar la query segun el tipo de transaccion
            if (transaction == null)
            {
                // Oracle has no auto-increment column type here, so a sequence plus a
                // before-insert trigger fills the column with nextval on each row. The trigger is
                // created only if the sequence was created.
                success = IDB.NonQuery("CREATE SEQUENCE " + GetSequenceName(columnName, companyId) +
                    " START WITH 1 INCREMENT BY 1 MINVALUE 1 NOCACHE NOCYCLE NOORDER");
                if (success)
                    success = IDB.NonQuery(
                        string.Format("create trigger {0}\nbefore insert on {1}{2}\nfor each row\nbegin\nselect {3}.nextval into:new.{4} from dual;\nend;",
                            GetTriggerName(columnName, companyId),//0
                            m_tableName, companyId, //1,2
                            GetSequenceName(columnName, companyId), //3
                            columnName)); //4
            }
            else
            {
                success = transaction.TransactionalNonQuery("CREATE SEQUENCE " + GetSequenceName(columnName, companyId) +
                    " START WITH 1 INCREMENT BY 1 MINVALUE 1 NOCACHE NOCYCLE NOORDER");
                if (success)
                    success = transaction.TransactionalNonQuery(
                        string.Format("create trigger {0}\nbefore insert on {1}{2}\nfor each row\nbegin\nselect {3}.nextval into:new.{4} from dual;\nend;",
                            GetTriggerName(columnName, companyId),//0
                            m_tableName, companyId, //1,2
                            GetSequenceName(columnName, companyId), //3
                            columnName));//4
            }
            return success;
        }

        private IEnumerable<DBColumn> GetNonAutonumericColumns()
        {
            return (from item in m_columns
                    where item.DataType != DbType.Autonumeric
                    select item);
        }

        /// <summary>
        /// Añade las columnas que se hayan ido creando desde la versión de la tabla actual
        /// </summary>
        /// <param name="companyId">Identificador de la empresa</param>
        /// <param name="transaction">Transacción en cuyo contexto se ejecutan las acciones</param>
        /// <param name="curVersion">Versión actual de la tabla</param>
        /// <returns>El éxito o el fracaso de la operacion</returns>
        public bool AddColumns(string companyId, IDB transaction, double curVersion)
        {
            bool success = true;
            DBColumn[] columns =
                (from column in m_columns
                 where column.Version > curVersion && !column.IsObsolete
                 select column).ToArray();
            // Columns newer than the current version are processed in list order, and the loop
            // stops at the first failure.
            for (int i = 0; success && i < columns.Length; i++)
            {
                FieldExists exists = transaction.TransactionFieldExits(m_tableName + companyId,
                    columns[i].Name);
                // A failed existence check counts as a failure for this column and ends the loop.
                success = (exists != FieldExists.DbError);
                if (success)
                {
                    // A column is worked on if it substitutes a field of its own name, if its
                    // source table is this table, or if it is not in the database yet. A plain new
                    // column that already exists is skipped, which makes the method safe to rerun.
                    if (columns[i].Name == columns[i].SubtitutedField || m_tableName == columns[i].SubtitutedTable || exists != FieldExists.FieldExits)
                    {
                        // A column with a substituted field in this table is renamed. One whose
                        // substituted field comes from another table is created here as a new
                        // column.
                        if (!String.IsNullOrEmpty(columns[i].SubtitutedField))
                        {
                            if (columns[i].SubtitutedTable == m_tableName)
                                success = RenameColumn(companyId, transaction, columns[i]);
                            else
                                success = MoveColumnToTable(companyId, transaction, columns[i]);
                        }
                        else
                            success = CreateColumn(companyId, transaction, columns[i]);
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Elimina aquellas columnas que no se necesitan
        /// </summary>
        /// <param name="companyId">Identificador de la empresa</param>
        /// <param name="transaction">Transacción en cuyo contexto se ejecutan las acciones</param>
        /// <param name="curVersion">Versión actual de la tabla</param>
        /// <returns>El éxito o el fracaso de la operacion</returns>
        public bool DropColumns(string companyId, IDB transaction, double curVersion)
        {
            DBColumn[] obsoleteColumns =
                (from column in m_columns
                 where column.IsObsolete && column.ObsoletedInVersion > curVersion
                 select column).ToArray();

            bool success = true;

            for (int i = 0; success && i < obsoleteColumns.Length; i++)
                success = HandleObsoleteColumn(companyId, transaction, obsoleteColumns[i]);

            return success;
        }

        public bool DropPrimaryKey(string companyId, IDB transaction, double curVersion)
        {
            //Eliminar PK
            if (!MustDropPrimaryKey(curVersion))
                return true;
            return DropConstraint(companyId, curVersion, transaction);
        }

        public bool RebuildPrimaryKey(string companyId, IDB transaction, double curVersion)
        {
            //Crear PK
            if (!MustCreatePrimaryKey(curVersion))
                return true;
            return CreateConstraint(companyId, transaction);
        }

        /// <summary>
        /// Elimina una clave primaria y sus indices
        /// </summary>
        /// <param name="companyId">Codigo de la empresa actual</param>
        /// <param name="currentVersion">Versión de la tabla que esta siendo eliminada</param>
        /// <param name="transaction">Transaccion actual</param>
        /// <returns>El exito de la operación</returns>
        private bool DropConstraint(string companyId, double currentVersion, IDB transaction)
        {
            // The name has the same 24-character cut as when the table is created. MySQL ignores it
            // because it drops the primary key without a name.
            string constraint = "PK_" + m_tableName.PadLeft(24).Substring(0, 24).Trim() + companyId;
            string query;
            if (IDB.CurrentServer != ServerType.MySql)
                query = String.Format("ALTER TABLE {0}{1} DROP CONSTRAINT {2}", m_tableName, companyId, constraint);
            else
                query = String.Format("ALTER TABLE {0}{1} DROP PRIMARY KEY", m_tableName, companyId);
            // A table that had no primary key column at currentVersion has no key to drop.
            IEnumerable<DBColumn> columnsAtVersion;
            GetActiveForVersionColumns(currentVersion, out columnsAtVersion);
            bool hadKey = columnsAtVersion.Any(column => column.IsPrimaryKey);
            bool success;
            if (!hadKey)
                success = true;
            else if (transaction == null)
                success = IDB.NonQuery(query);
            else
                success = transaction.TransactionalNonQuery(query);
            if (success)
                success = DropIndexes(companyId, currentVersion, transaction);
            return success;
        }

        /// <summary>
        /// Elimina los indices de una tabla
        /// </summary>
        /// <param name="companyId">Codigo de la empresa actual</param>
        /// <param name="curVersion">Versión de la tabla que esta siendo eliminada</param>
        /// <param name="transaction">Transaccion actual</param>
        /// <returns>El exito de la operación</returns>
        private bool DropIndexes(string companyId, double curVersion, IDB transaction)
        {
            //SOLO OBLIGATORIO ELIMINARLAS PARA SQL SERVER
            if (IDB.CurrentServer != ServerType.SqlServer)
                return true;
            bool success = true;
            List<string> indices;
            // Distinct compares list references, not contents, so repeated index names are removed
            // by the Contains check below.
            List<string>[] indexesToDrop =
                (from column in m_columns
                 where column.IsIndex && ((column.Version > curVersion && !column.IsObsolete) || (column.IsObsolete && column.ObsoletedInVersion > curVersion))
                 select column.Indexes).Distinct().ToArray();
            indices = new List<string>();
            for (int i = 0; i < indexesToDrop.Length; i++)
                for (int j = 0; j < indexesToDrop[i].Count; j++)
                    if (!indices.Contains(indexesToDrop[i][j]))
                        indices.Add(indexesToDrop[i][j]);
            for (int i = 0; success && i < indices.Count; i++)
                success = DropIndex(companyId, indices[i], transaction);
            return success;
        }

        /// <summary>
        /// Crea una clave primaria y todos sus indices
        /// </summary>
        /// <param name="companyId">Codigo de la empresa actual</param>
        /// <param name="transaction">Transaccion actual</param>
        /// <returns>El exito de la operación</returns>
        private bool CreateConstraint(string companyId, IDB transaction)
        {
            bool success = true;
            string constraint =
                "PK_" + m_tableName.PadLeft(24).Substring(0, 24).Trim() + companyId;
            string[] pkColumns =
                (from column in m_columns
                 where column.IsPrimaryKey && !column.IsObsolete
                 select column.Name).ToArray();
            // If no primary-key column remains, no constraint is added and the call reports
            // success.
            if (pkColumns.Length != 0)
            {
                string query = String.Format("ALTER TABLE {0}{1} ADD CONSTRAINT {2} PRIMARY KEY ({3})", m_tableName, companyId,
                    constraint, String.Join(", ", pkColumns)
                    );
                success = ExecuteQuery(transaction, query);
            }
            return success;
        }

        private bool CreateColumn(string companyId, IDB transaction, DBColumn column)
        {
            bool success;
            string query = String.Format("ALTER TABLE {0}{1} ADD {2} {3}", m_tableName, companyId,
                    column.Name, GetDataTypeDescription(column));
            // The before-update step runs ahead of the ALTER TABLE.
            if (column.BeforeUpdateMethod != null)
                success = column.BeforeUpdateMethod.Invoke(companyId, transaction);
            if (transaction == null)
                success = IDB.NonQuery(query);
            else
                success = transaction.TransactionalNonQuery(query);
            // The after-update step runs only if the column was added.
            if (column.AfterUpdateMethod != null & success)
                success = column.AfterUpdateMethod.Invoke(companyId, transaction);
            return success;
        }

        private bool HandleObsoleteColumn(string companyId, IDB transaction, DBColumn column)
        {
            bool success = true;
            // An obsolete column is dropped only if no column in this table replaces it and it
            // replaces nothing itself. Those columns are handled by the rename in AddColumns
            // instead, so dropping them would lose their data.
            if (m_columns.Count(x => x.SubtitutedField == column.Name && x.SubtitutedTable == m_tableName) == 0
                && String.IsNullOrEmpty(column.SubtitutedField))
            {
                FieldExists exists = transaction.TransactionFieldExits(m_tableName + companyId,
                        column.Name);
                success = (exists != FieldExists.DbError);
                // The column is dropped only if it is still in the database, so running this again
                // does nothing.
                if (exists == FieldExists.FieldExits)
                {
                    success = DropColumn(companyId, transaction, column);
                }
            }
            return success;
        }

        private bool MoveColumnToTable(string companyId, IDB transaction, DBColumn column)
        {
            return CreateColumn(companyId, transaction, column);
        }

        private bool RenameColumn(string companyId, IDB transaction, DBColumn column)
        {
            // The type is changed only after the rename succeeded, so it works on the new column
            // name.
            bool success = ChangeColumnName(companyId, transaction, column);
            if (success)
                success = ChangeColumn(companyId, transaction, column);
            return success;
        }

        private bool ChangeColumnName(string companyId, IDB transaction, DBColumn column)
        {
            // A substitution with the same name needs no rename, except on MySQL. There CHANGE
            // also applies the new type definition.
            if (column.SubtitutedField == column.Name && IDB.CurrentServer != ServerType.MySql)
                return true;
            string query;
            switch (IDB.CurrentServer)
            {
                case ServerType.SqlServer:
                    query = String.Format(@"sp_rename '{0}{1}.{2}', '{3}', 'COLUMN'",
                        m_tableName, companyId, column.SubtitutedField, column.Name);
                    break;
                case ServerType.Oracle:
                case ServerType.Access:
                    query = String.Format("ALTER TABLE {0}{1} RENAME COLUMN {2} TO {3}",
                            m_tableName, companyId, column.SubtitutedField, column.Name);
                    break;
                case ServerType.MySql:
                    query = String.Format("ALTER TABLE {0}{1} CHANGE {2} {3} {4}",
                            m_tableName, companyId, column.SubtitutedField, column.Name,
                            GetDataTypeDescription(column));
                    break;
                default:
                    throw new NotSupportedException("Database engine not supported");
            }
            bool success;
            if (transaction == null)
                success = IDB.NonQuery(query);
            else
                success = transaction.TransactionalNonQuery(query);
            return success;
        }

        private string GetOracleColumnFromDatabase(string tablename, string companyId, string column)
        {
            string oracleColumnType;
            string columnType = String.Empty;
            // This query runs on a new connection from IDB.Create, not on the caller's
            // transaction.
            IDB transaction = IDB.Create();
            // Table and column names are upper-cased because Oracle stores unquoted names in upper
            // case in user_tab_columns. The result has the form TYPE(length), for example
            // "CHAR(20)". It is an empty string when the column is not found.
            oracleColumnType = String.Format(@"SELECT data_type, data_length FROM user_tab_columns WHERE table_name = '{0}' AND column_name = '{1}'",
                String.Format("{0}{1}", tablename.ToUpper(), companyId), column.ToUpper());
            transaction.Query(oracleColumnType);
            if (transaction.Read())
                columnType = String.Format("{0}({1})", transaction.GetString("data_type"),
                    transaction.GetDecimal("data_length").ToString());
            transaction.CloseReader();
            return columnType;
        }

        private string GetOracleColumnChangeFunction(string tableName, string companyId, string column,
            string newColumnType)
        {
            string function;
            // Any type containing NUMBER uses TO_NUMBER. Every other type, including FLOAT and
            // BLOB, uses TO_CHAR.
            if (newColumnType.Contains("NUMBER"))
                function = "TO_NUMBER";
            else
                function = "TO_CHAR";
            return function;
        }

        private bool ChangeColumn(string companyId, IDB transaction, DBColumn column)
        {
            bool success = true;
            // The data transformation runs only if the before-update step succeeded; the
            // after-update step runs only if the transformation did too.
            if (column.BeforeUpdateMethod != null)
                success = column.BeforeUpdateMethod.Invoke(companyId, transaction);
            if (success)
                success = PerformColumnTransformation(companyId, transaction, column);
            if (column.AfterUpdateMethod != null & success)
                success = column.AfterUpdateMethod.Invoke(companyId, transaction);
            return success;
        }

        private bool PerformColumnTransformation(string companyId, IDB transaction, DBColumn column)
        {
            bool success;
            switch (IDB.CurrentServer)
            {
                case ServerType.SqlServer:
                case ServerType.Access:
                    success = ChangeMicrosoftColumn(companyId, transaction, column);
                    break;
                case ServerType.Oracle:
                    success = ChangeOracleColumn(companyId, transaction, column);
                    break;
                case ServerType.MySql:
                    // MySQL returns here without work because the CHANGE statement in
                    // ChangeColumnName already applied the new type.
                    return true;
                default:
                    throw new NotSupportedException("Database engine not supported");
            }
            return success;
        }

        private bool ChangeOracleColumn(string companyId, IDB transaction, DBColumn column)
        {
            string query, columnDataType;
            columnDataType = GetDataTypeDescription(column);
            query = String.Format("{0}{1}", m_tableName, companyId);
            // The Oracle type change goes in steps. Copy the values to Aux using the column's
            // current database type, drop the column, add it back with the new type, convert the
            // values back from Aux, then drop Aux. The table must not already have a column named
            // Aux.
            query = String.Format("ALTER TABLE {0} ADD Aux {1}", query,
                GetOracleColumnFromDatabase(m_tableName, companyId, column.Name));
            bool success = ExecuteQuery(transaction, query);
            if (success)
            {
                query = String.Format("UPDATE {0} SET Aux = {1}",
                    String.Format("{0}{1}", m_tableName, companyId),
                    column.Name);
                success = ExecuteQuery(transaction, query);
            }
            if (success)
            {
                query = String.Format("ALTER TABLE {0} DROP COLUMN {1}",
                String.Format("{0}{1}", m_tableName, companyId),
                    column.Name);
                success = ExecuteQuery(transaction, query);
            }
            if (success)
            {
                query = String.Format("ALTER TABLE {0} ADD {1} {2}",
                String.Format("{0}{1}", m_tableName, companyId),
                    column.Name, columnDataType);
                success = ExecuteQuery(transaction, query);
            }
            if (success)
            {
                // Values are converted back with TO_NUMBER or TO_CHAR, depending on the new type.
                query = String.Format("UPDATE {0} SET {1} = {2}(Aux)",
                    String.Format("{0}{1}", m_tableName, companyId),
                    column.Name,
                    GetOracleColumnChangeFunction(m_tableName, companyId, column.Name, columnDataType));
                success = ExecuteQuery(transaction, query);
            }
            if (success)
            {
                query = String.Format("ALTER TABLE {0} DROP (Aux)",
                String.Format("{0}{1}", m_tableName, companyId));
                success = ExecuteQuery(transaction, query);
            }
            return success;
        }

        private static bool ExecuteQuery(IDB transaction, string query)
        {
            bool success;
            if (transaction == null)
                success = IDB.NonQuery(query);
            else
                success = transaction.TransactionalNonQuery(query);
            return success;
        }

        private bool ChangeMicrosoftColumn(string companyId, IDB transaction, DBColumn column)
        {
            bool success;
            string query = String.Format("ALTER TABLE {0}{1} ALTER COLUMN {2} {3}",
                m_tableName, companyId, column.Name,
                                GetDataTypeDescription(column, false));
            success = ExecuteQuery(transaction, query);
            if (success && column.DefaultValue != null)
            {
                string defaultText = column.DefaultValue.ToString();
                if (column.DataType == DbType.Text || column.DataType == DbType.LongText)
                    defaultText = "'" + defaultText + "'";
                // A default is added only when the column has none yet, so repeated runs do not
                // try to add a second default.
                query = String.Format("IF EXISTS(SELECT * FROM information_schema.columns WHERE table_name='{0}{1}' AND column_name='{2}' AND Table_schema=SCHEMA_NAME() AND column_default IS NULL) BEGIN ALTER TABLE {0}{1} ADD DEFAULT {3} FOR {2} END",
    m_tableName, companyId, column.Name, defaultText);
                success = ExecuteQuery(transaction, query);
            }
            return success;
        }

        private bool DeleteConstraints(string companyId, IDB transaction, DBColumn column)
        {
            //solo necesario para SQL Server
            if (IDB.CurrentServer != ServerType.SqlServer)
                return true;
            bool success;
            List<string> queries = new List<string>();
            // On SQL Server, default constraints bound to a column must be dropped before the
            // column itself. This finds the default objects (xtype 'd') tied to this column and
            // table.
            string query = String.Format("select o.name from sysobjects o inner join syscolumns c on o.id = c.cdefault inner join sysobjects t on c.id = t.id where o.xtype = 'd' and c.name = '{0}' and t.name = '{1}{2}'",
                column.Name, m_tableName, companyId);
            transaction.Query(query, true);
            // All constraint names are read and the reader is closed before any DROP runs, because
            // the same connection carries both.
            while (transaction.Read())
                queries.Add(String.Format("ALTER TABLE {0}{1} DROP CONSTRAINT {2}",
                    m_tableName, companyId, transaction.GetString("name")));
            transaction.CloseReader();
            success = !transaction.HasErrors;
            for (int i = 0; success && i < queries.Count; i++)
            {
                query = queries[i];
                success = transaction.TransactionalNonQuery(query);
            }
            return success;
        }

        private bool DropColumn(string companyId, IDB transaction, DBColumn column)
        {
            // Default constraints are removed first; the column is dropped only if that succeeded.
            bool success = DeleteConstraints(companyId, transaction, column);
            if (success)
            {
                string query = String.Format("ALTER TABLE {0}{1} DROP COLUMN {2}", m_tableName, companyId, column.Name);
                success = ExecuteQuery(transaction, query);
            }
            return success;
        }

        /// <summary>
        /// Indica si se debe de eliminar la clave primaria de esta tabla
        /// </summary>
        /// <param name="curVersion">Versión actual de la tabla</param>
        /// <returns>Si se debe eliminar la clave</returns>
        private bool MustDropPrimaryKey(double curVersion)
        {
            DBColumn[] obsoleteColumns =
                (from column in m_columns
                 where column.IsObsolete && column.ObsoletedInVersion > curVersion
                 select column).ToArray();
            DBColumn[] activeColumns =
                (from column in m_columns
                 where !column.IsObsolete && column.Version <= curVersion
                 select column).ToArray();
            // The primary key is dropped when an index-bearing column is being made obsolete. It
            // is also dropped when existing indexed columns are present and new indexed columns
            // are about to be added, so the key can be rebuilt.
            bool dropObsolete = obsoleteColumns.Count(x => x.AnyIndex) > 0;
            bool dropActive = activeColumns.Count(x => x.AnyIndex) > 0;
            return (dropObsolete || (dropActive && MustCreatePrimaryKey(curVersion)));
        }

        /// <summary>
        /// Indica si se debe de crear la clave primaria de esta tabla
        /// </summary>
        /// <param name="curVersion">Versión actual de la tabla</param>
        /// <returns>Si se debe crear la clave</returns>
        private bool MustCreatePrimaryKey(double curVersion)
        {
            IEnumerable<DBColumn> activeColumns =
                (from column in m_columns
                 where column.Version > curVersion && !column.IsObsolete
                 select column);
            // A rebuild is needed only if some newly added, non-obsolete column takes part in an
            // index.
            return activeColumns.Count(x => x.AnyIndex) > 0;
        }

        /// <summary>
        /// Indica si se debe de re-construir la clave primaria de esta tabla
        /// </summary>
        /// <param name="curVersion">Versión actual de la tabla</param>
        /// <returns>Si se debe crear la clave</returns>
        private bool MustRebuildPrimaryKey(double curVersion)
        {
            IEnumerable<DBColumn> activeColumns =
                (from column in m_columns
                 where column.Version > curVersion && !column.IsObsolete
                 select column);
            DBColumn[] obsoleteColumns =
                (from column in m_columns
                 where column.IsObsolete && column.ObsoletedInVersion > curVersion
                 select column).ToArray();
            // A rebuild is needed if any new or newly obsolete column takes part in an index.
            if (activeColumns.Count(x => x.AnyIndex) > 0)
                return true;
            return obsoleteColumns.Count(x => x.AnyIndex) > 0;
        }
        #endregion
        #region Campos/Datos calculados

        /// <summary>
        /// Rellena los campos con ceros a la izquierda para
        /// que los codigos cuadren
        /// </summary>
        /// <param name="field">Campo de la tabla</param>
        /// <param name="length">Length del campo</param>
        /// <param name="companyId">Identificador de la empresa</param>
        /// <param name="transaction">Transacción actual</param>
        /// <returns>Éxito de la operación</returns>
        protected bool LPADColumn(string field, int length, string companyId, IDB transaction)
        {
            bool exit;
            switch (IDB.CurrentServer)
            {
                case ServerType.SqlServer:
                    // STR right-aligns the number to the given width with spaces, and the spaces
                    // then become zeros. For example, 42 with length 5 becomes "00042".
                    exit = transaction.TransactionalNonQuery(String.Format(@"UPDATE {0}{1} SET {2} = REPLACE(STR({2}, {3}), SPACE(1), '0')",
                    TableName, companyId, field, length)
                    );
                    break;

                case ServerType.Oracle:
                    // TRIM removes the padding of the CHAR column first so LPAD pads the real
                    // value. LPAD also cuts values longer than length down to that length.
                    exit = transaction.TransactionalNonQuery(String.Format(@"UPDATE {0}{1} SET {2} = LPAD(TRIM({2}), {3}, '0')",
                    TableName, companyId, field, length)
                    );
                    break;

                case ServerType.MySql:
                    exit = transaction.TransactionalNonQuery(String.Format(@"UPDATE {0}{1} SET {2} = LPAD({2}, {3}, '0')",
                    TableName, companyId, field, length)
                    );
                    break;

                default:
                    // Other servers are not padded and report success.
                    exit = true;
                    break;
            }
            return exit;
        }
        #endregion

        #region Índices

        /// <summary>
        /// Crea indices en una tabla
        /// </summary>
        /// <param name="companyId">Identificador de la empresa</param>
        /// <param name="activeColumns">Columnas activas de la tabla</param>
        /// <param name="transaction">Transacción opcional</param>
        /// <returns>Éxito de la operación</returns>
        private bool CreateIndexes(string companyId, IEnumerable<DBColumn> activeColumns, IDB transaction)
        {
            bool success = true;
            // Distinct here also compares list references; the nested loop builds a list of unique
            // index names.
            List<string>[] indexesToCreate = (from column in activeColumns
                                              where column.IsIndex
                                              select column.Indexes).Distinct().ToArray();
            List<string> indices = new List<string>();
            for (int i = 0; i < indexesToCreate.Length; i++)
                for (int j = 0; j < indexesToCreate[i].Count; j++)
                    if (!indices.Contains(indexesToCreate[i][j]))
                        indices.Add(indexesToCreate[i][j]);
            for (int i = 0; success && i < indices.Count; i++)
            {
                // The index columns come from the given active columns that name this index.
                string[] columns =
                    (from column in activeColumns
                     where column.IsIndex && column.Indexes.Contains(indices[i])
                     select column.Name).ToArray();
                success = CreateIndex(companyId, indices[i], columns, transaction);
            }
            return success;
        }

        /// <summary>
        /// Crea un índice en una o varias columnas
        /// </summary>
        /// <param name="companyId">Código de empresa actual</param>
        /// <param name="indexName">Nombre del índice a crear</param>
        /// <param name="columName">Columnas del índice</param>
        /// <param name="transaction">Transaccion actual</param>
        /// <returns> True si supera la prueba, False si falla </returns>
        public bool CreateIndex(string companyId, string indexName, string[] columName, IDB transaction)
        {
            bool success;
            // The company id is appended to the index name, so each company's copy of the table
            // has its own index names.
            string createIndexQuery = "CREATE INDEX " + indexName + companyId +
                " ON " + m_tableName + companyId + "(" + String.Join(",", columName) + ")";
            if (transaction == null)
                success = IDB.NonQuery(createIndexQuery);
            else
                success = transaction.TransactionalNonQuery(createIndexQuery);
            return success;
        }

        /// <summary>
        /// Elimina un índice de la tabla
        /// </summary>
        /// <param name="companyId">Código de empresa actual</param>
        /// <param name="indexName">Nombre del índice a eliminar</param>
        /// <param name="transaction">Transaccion actual</param>
        /// <returns> True si supera la prueba, False si falla </returns>
        public bool DropIndex(string companyId, string indexName, IDB transaction)
        {
            //Solo es necesario eliminar los índices en SQL Server
            if (IDB.CurrentServer != ServerType.SqlServer)
                return true;
            bool success;
            string createIndexQuery = "DROP INDEX " + indexName + companyId +
                " ON " + m_tableName + companyId;
            if (transaction == null)
                success = IDB.NonQuery(createIndexQuery);
            else
                success = transaction.TransactionalNonQuery(createIndexQuery);
            return success;
        }
        #endregion

        #region Borrado al modificar

        /// <summary>
        /// Elimina la tabla y sus secuencias si existe
        /// </summary>
        /// <param name="companyId">Identificador de la empresa</param>
        /// <param name="transaction">Indica si se debe hacer en el contexto de una transacción</param>
        /// <returns>Devolvera si la operacion a tenido exito o no</returns>
        public bool DropTable(string companyId, IDB transaction)
        {
            bool success = true;
            // The table is dropped only if it exists. Its Oracle sequences are dropped afterwards,
            // one per autonumeric column, including obsolete ones.
            if (transaction == null ? IDB.TableExists(m_tableName + companyId) : transaction.TransactionTableExists(m_tableName + companyId))
            {
                if (transaction == null)
                    success = IDB.NonQuery("DROP TABLE " + m_tableName + companyId);
                else
                    success = transaction.TransactionalNonQuery("DROP TABLE " + m_tableName + companyId);
                string[] autonumericColumns =
                    (from column in m_columns
                     where column.DataType == DbType.Autonumeric
                     select column.Name).ToArray();
                for (int i = 0; success && i < autonumericColumns.Length; i++)
                    success = DropSequences(transaction, autonumericColumns[i], companyId);
            }
            return success;
        }

        /// <summary>
        /// Destruye secuencias
        /// </summary>
        /// <param name="transaction">Transacción abierta</param>
        /// <param name="columnName">Columna autonumérica</param>
        /// <param name="companyId">ID de la empresa activa</param>
        /// <returns>Éxito de la operación</returns>
        private bool DropSequences(IDB transaction, string columnName, string companyId)
        {
            //solo necesario para Oracle por el autonumérico
            if (IDB.CurrentServer != ServerType.Oracle)
                return true;
            bool success;
            if (transaction == null)
                success = IDB.NonQuery("DROP SEQUENCE " + GetSequenceName(columnName, companyId));
            else
                success = transaction.TransactionalNonQuery("DROP SEQUENCE " + GetSequenceName(columnName, companyId));
            return success;
        }

        /// <summary>
        /// Formatea el nombre de una secuencia
        /// </summary>
        /// <param name="columnName">Nombre de la columna</param>
        /// <param name="companyId">ID de la compañía activa</param>
        /// <returns>Nombre compuesto</returns>
        private string GetSequenceName(string columnName, string companyId)
        {
            // The sequence name is short table name, column, "s", then company id; "ART", "ID" and
            // "01" give "ART_IDs_01". The trigger name uses "t" instead, giving "ART_IDt_01".
            return string.Format(sequenceNameTemplate, m_ShortTableName, columnName, companyId);
        }

        /// <summary>
        /// Formatea el nombre de un trigger
        /// </summary>
        /// <param name="columnName">Nombre de la columna</param>
        /// <param name="companyId">ID de la compañía activa</param>
        /// <returns>Nombre compuesto</returns>
        private string GetTriggerName(string columnName, string companyId)
        {
            return string.Format(triggerNameTemplate, this.m_ShortTableName, columnName, companyId);
        }
        #endregion
    }
}
