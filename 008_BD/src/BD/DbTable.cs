using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Linq;
using System.Data.Common;
using ExtensionMethods;

namespace BD
{
    public abstract class DbTable
    {
        #region Objetos
        /// <summary>
        /// Database table obsoleted status
        /// </summary>
        protected bool m_IsObsolete;

        /// <summary>
        /// Database obsoleletion version
        /// </summary>
        protected double m_ObsoletedInVersion;

        /// <summary>
        /// Columns that contain database table.
        /// </summary>
        protected List<DBColumn> m_columns;

        /// <summary>
        /// Nombre de la tabla en la base de datos
        /// </summary>
        protected string m_tableName;

        /// <summary>
        /// Shor name used if the database does not support long table/column names
        /// </summary>
        protected string m_ShortTableName;

        /// <summary>
        /// Version that each name of the table
        /// </summary>
        protected IList<DBTableName> m_tableNames;

        /// <summary>
        /// Filtro de la tabla
        /// </summary>
        protected object m_filter;

        /// <summary>
        /// Method that will be used for setting the defaults of each column
        /// as well as the items that accompany them
        /// </summary>
        protected InsertDefaults m_insertDefaultsMethod;

        /// <summary>
        /// Método que se utiliza para insertar/actualizar en la tabla cuando vienen de una sincronización
        /// </summary>
        protected InsertDefaults m_insertUpdateMethod;

        /// <summary>
        /// Method used to update the tables depending on the version.
        /// </summary>
        private UpdateMethod m_creationMethod;

        /// <summary>
        /// Method used to update the tables depending on the version.
        /// </summary>
        protected UpdateMethod m_updateMethod;

        private const string triggerNameTemplate = "{0}_{1}t_{2}";
        private const string sequenceNameTemplate = "{0}_{1}s_{2}";

        #endregion Objetos

        /// <summary>
        /// Gets the database group that corresponds 
        /// to this table
        /// </summary>
        public abstract DbGroup DatabaseGroup { get; }

        /// <summary>
        /// Gets or sets the method that is used to
        /// update the databases before and after a change
        /// is made to the target table, so it stays
        /// consistent
        /// </summary>
        public UpdateMethod UpdateMethod
        {
            get { return m_updateMethod; }
            set { m_updateMethod = value; }
        }

        /// <summary>
        /// Agrega una columna a la tabla
        /// </summary>
        /// <param name="item"></param>
        protected void AddColumn(DBColumn item)
        {
            m_columns.Add(item);
        }

        /// <summary>
        /// Gets the old table name for a given database version
        /// </summary>
        /// <param name="version">Database version for 
        /// which to get the table name</param>
        /// <returns>Returns the old table name with no 
        /// company id appended</returns>
        public string GetOldTableName(double version)
        {
            double bestVersion = 1;
            string tmpName = string.Empty;

            // When no name history exists, the current name is used; otherwise the name with the
            // highest version not above the requested one is picked. With names at 1.0 "A" and 2.0
            // "B", version 1.5 gives "A". If every version is above the request, the result is
            // empty.
            if (m_tableNames != null)
            {
                //Recorrer los nombres de la tabla
                foreach (DBTableName name in m_tableNames)
                {
                    //Si la versión del nombre es menor o igual a la solicitada y mayor o igual a la mejor encontrada se guarda como un nombre candidato
                    if (name.Version <= version && name.Version >= bestVersion)
                    {
                        bestVersion = name.Version;
                        tmpName = name.Name;
                    }
                }
            }
            else
            {
                tmpName = m_tableName;
            }

            return tmpName;
        }

        /// <summary>
        /// Verifica si el nombre de la tabla va a ser cambiado
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="companyId"></param>
        public void ChangeTableName(IDB transaction, string companyId, double currentVersion)
        {
            bool result = false;
            string query = string.Empty;
            string tmpName = string.Empty;

            //Obtener el nombre de la tabla para la versión actual
            tmpName = GetOldTableName(currentVersion);

            // The table is renamed only when its name for the installed version differs from the
            // current one and that old table still exists for this company.
            if (tmpName != m_tableName)
            {
                //Verificar que el nombre anterior existe en la base de datos
                result = transaction.TransactionTableExists(tmpName + companyId);

                //Si existe cambiar el nombre la tabla 
                if (result) 
                {
                    query = GetChangeTableNameQuery(tmpName + companyId, m_tableName + companyId);
                    transaction.TransactionalNonQuery(query);
                }
            }
        }

        /// <summary>
        /// Obtiene la consulta para cambiar el nombre de una tabla
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        private string GetChangeTableNameQuery(string oldName, string newName)
        {
            string query = string.Empty;
            // For any other server the query stays empty.
            switch (IDB.CurrentServer)
            {
                case ServerType.MySql:
                    query = string.Format("RENAME TABLE {0} TO {1}", oldName, newName);
                    break;

                case ServerType.Oracle:
                    query = string.Format("RENAME {0} TO {1}", oldName, newName);
                    break;

                case ServerType.SqlServer:
                    query = string.Format("EXEC sp_rename '{0}', '{1}'", oldName, newName);
                    break;
            }
            return query;
        }

        #region Save
        /// <summary>
        /// Método que guarda en la base de datos 
        /// </summary>
        /// <param name="transaction">Transacción donde se guardará</param>
        /// <param name="companyId">Empresa del usuario</param>
        /// <param name="fields">Nombre de Columnas</param>
        /// <param name="values">Valores de todas las columnas</param>
        /// <returns></returns>
        protected bool SaveValue(IDB transaction, string companyId, string[] fields, string[] values)
        {
            // Without a transaction the save runs through IDB directly.
            if (transaction == null)
                return IDB.Save(m_tableName + companyId, fields, values);
            else
                return transaction.TransactionSave(m_tableName + companyId, fields, values);
        }
        #endregion save

        private string GetMySQLDataTypeDescription(DbType type, int length)
        {
            string retVal = string.Empty;

            // Any type with no case returns an empty string, which leaves the column definition
            // without a type.
            switch (type)
            {
                case DbType.Text:
                    retVal = "CHAR(" + length.ToString() + ")";
                    break;

                case DbType.LongText:
                    retVal = "TEXT";
                    break;

                case DbType.SmallInt:
                    retVal = "SMALLINT";
                    break;

                case DbType.Int:
                    retVal = "INT";
                    break;

                case DbType.TinyInt:
                    retVal = "TINYINT";
                    break;

                case DbType.BigInt:
                    retVal = "BIGINT";
                    break;

                case DbType.Float:
                    retVal = "FLOAT";
                    break;

                case DbType.Binary:
                    retVal = "BLOB";
                    break;

                case DbType.Autonumeric:
                    retVal = "BIGINT AUTO_INCREMENT";
                    break;
            }

            return retVal;
        }

        private string GetSqlServerDataTypeDescription(DbType type, int length)
        {
            string retVal = string.Empty;

            switch (type)
            {
                case DbType.Text:
                    retVal = "CHAR(" + length.ToString() + ")";
                    break;

                case DbType.LongText:
                    retVal = "TEXT";
                    break;

                case DbType.SmallInt:
                    retVal = "SMALLINT";
                    break;

                case DbType.TinyInt:
                    retVal = "TINYINT";
                    break;

                case DbType.Int:
                    retVal = "INT";
                    break;

                case DbType.Float:
                    retVal = "FLOAT";
                    break;

                case DbType.BigInt:
                    retVal = "BIGINT";
                    break;

                case DbType.Binary:
                    retVal = "IMAGE";
                    break;

                case DbType.Autonumeric:
                    retVal = "BIGINT IDENTITY";
                    break;
            }

            return retVal;
        }

        private string GetOracleDataTypeDescription(DbType type, int length)
        {
            string retVal = string.Empty;

            switch (type)
            {
                case DbType.Text:
                    // For NLS_LANG=AMERICAN_AMERICA.UTF8
                    retVal = "CHAR(" + (length * 2).ToString() + ")";                    
                    break;

                case DbType.LongText:
                    retVal = "VARCHAR2(4000)";
                    break;

                case DbType.SmallInt:
                    retVal = "NUMBER(3)";
                    break;

                case DbType.TinyInt:
                    retVal = "NUMBER(2)";
                    break;

                case DbType.Int:
                    retVal = "NUMBER(5)";
                    break;

                case DbType.BigInt:
                    retVal = "NUMBER(20)";
                    break;

                case DbType.Float:
                    retVal = "FLOAT";
                    break;

                case DbType.Binary:
                    retVal = "BLOB";
                    break;

                case DbType.Autonumeric:
                    // Oracle autonumeric is a plain NUMBER(20); its values come from the sequence
                    // and trigger made in CreateSequences.
                    retVal = "NUMBER(20)";
                    break;
            }

            return retVal;
        }

        private string GetDataTypeDescription(DBColumn column)
        {
            StringBuilder sb = new StringBuilder();
            
            switch(IDB.CurrentServer)
            {
                case ServerType.MySql:
                    sb.Append(GetMySQLDataTypeDescription(column.DataType, column.Length));
                    break;

                case ServerType.Oracle:
                    sb.Append(GetOracleDataTypeDescription(column.DataType, column.Length));
                    break;

                case ServerType.SqlServer:
                    sb.Append(GetSqlServerDataTypeDescription(column.DataType, column.Length));
                    break;
            }

            // Oracle needs DEFAULT before NOT NULL, while the other servers take NOT NULL first.
            if (IDB.CurrentServer == ServerType.Oracle)
            {
                if (column.DefaultValue != null)
                {
                    //Sólo los textos llevan el valor por defecto entre comillas
                    if (column.DataType != DbType.Text && column.DataType != DbType.LongText)
                        sb.Append(" DEFAULT " + column.DefaultValue.ToString());
                    else
                        sb.Append(" DEFAULT '" + column.DefaultValue.ToString() + "'");
                }
                if (column.IsNotNull)
                {
                    sb.Append(" NOT NULL");
                }
            }
            else
            {
                if (column.IsNotNull)
                {
                    sb.Append(" NOT NULL");
                }

                if (column.DefaultValue != null)
                {
                    //Sólo los textos llevan el valor por defecto entre comillas
                    if (column.DataType != DbType.Text && column.DataType != DbType.LongText)
                        sb.Append(" DEFAULT " + column.DefaultValue.ToString());
                    else
                        sb.Append(" DEFAULT '" + column.DefaultValue.ToString() + "'");
                }
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// Metodo que crea este tabla en el cliente correspondiente
        /// </summary>
        /// <param name="companyId"></param>
        public bool CreateTable(string companyId)
        {
            return CreateTable(companyId, null);
        }

        /// <summary>
        /// Metodo que crea este tabla en el cliente correspondiente
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="transaction"></param>
        public bool CreateTable(string companyId, IDB transaction)
        {
            bool retVal;
            System.Collections.Generic.IEnumerable<DBColumn> activeColumns;

            // Get Current Active Columns
            GetCurrentActiveColumns(out activeColumns);

            retVal = CreateTableIndexesAndPK(companyId, activeColumns, false, transaction);
            return retVal;
        }

        /// <summary>
        /// Metodo que crea este tabla en el cliente correspondiente
        /// </summary>
        /// <param name="companyId"></param>
        public bool CreateFromVersionTable(string companyId, double version)
        {
            return CreateFromVersionTable(companyId, version, true, null);
        }

        /// <summary>
        /// Metodo que crea este tabla en el cliente correspondiente
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="transaction"></param>
        public bool CreateFromVersionTable(string companyId, double version, bool ignoreDefaults, IDB transaction)
        {
            bool retVal;
            System.Collections.Generic.IEnumerable<DBColumn> activeColumns;

            // Get Current Active Columns
            GetActiveForVersionColumns(version, out activeColumns);

            retVal = CreateTableIndexesAndPK(companyId, activeColumns, ignoreDefaults, transaction);
            return retVal;
        }

        private void GetCurrentActiveColumns(out System.Collections.Generic.IEnumerable<DBColumn> activeColumns)
        {
            activeColumns = m_columns.Where
                (
                    column => !column.IsObsolete
                );
        }

        private void GetActiveForVersionColumns(double version, out System.Collections.Generic.IEnumerable<DBColumn> activeColumns)
        {
            // A column belongs to a version when it was added at or before that version and was
            // not yet obsoleted by it; for version 2.0, a column added at 1.0 and obsoleted at 3.0
            // is included.
            activeColumns = m_columns.Where
                (
                    // Select all versions that are smaller or equal to the version
                    // Select versions that are not obsolete or that are obsolete but in a superior version
                    column => column.Version <= version && (!column.IsObsolete || column.ObsoletedInVersion > version)
                );
        }

        private bool CreateTableIndexesAndPK(string companyId, System.Collections.Generic.IEnumerable<DBColumn> activeColumns, bool ignoreDefaults, IDB transaction)
        {
            // Do not create empty tables
            if (activeColumns.Count() == 0)
                return true;

            bool retVal = false;

            string creationQuery = BuildCreationQuery(companyId, activeColumns);
            
            if (transaction == null)
                retVal = IDB.NonQuery(creationQuery);
            else
                retVal = transaction.TransactionalNonQuery(creationQuery);

            // Each step runs only if the earlier ones succeeded: the table, then the indexes, then
            // the sequences, then the defaults.
            if (retVal)
                retVal = CreateIndexes(companyId, activeColumns, transaction);

            // Only autonumeric columns get a sequence, and CreateSequences does nothing outside
            // Oracle.
            foreach (string columnName in (activeColumns.Where(column => column.DataType == DbType.Autonumeric).Select(column => column.Name).ToArray()))
            {
                if (retVal == false)
                    break;

                retVal = CreateSequences(transaction, columnName, companyId);
            }

            // Defaults are inserted only when the caller does not ask to skip them;
            // CreateFromVersionTable skips them by default, while CreateTable always inserts them.
            if (retVal && !ignoreDefaults)
            {
                if (m_insertDefaultsMethod != null)
                    retVal = m_insertDefaultsMethod(companyId, transaction);
            }

            return retVal;
        }

        /// <summary>
        /// Builds a query for the current active columns to be used to construct this DbTable
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="activeColumns"></param>
        /// <returns></returns>
        private string BuildCreationQuery(string companyId, System.Collections.Generic.IEnumerable<DBColumn> activeColumns)
        {
            string strTabla;

            StringBuilder sb = new StringBuilder();
            System.Collections.Generic.List<string> pk = new System.Collections.Generic.List<string>();

            sb.Append(string.Format("CREATE TABLE {0}{1} (", m_tableName, companyId));

            foreach (DBColumn column in activeColumns)
            {
                // MySql column names do not support punctuation marks such as "_",
                // so surround the name with accents
                if (IDB.CurrentServer == ServerType.MySql)
                    sb.Append("`" + column.Name + "`");
                else
                    sb.Append(column.Name);

                sb.Append(" ");
                sb.Append(GetDataTypeDescription(column));
                sb.Append(", ");

                if (column.IsPrimaryKey)
                {
                    pk.Add(column.Name);
                }
            }

            // there is no such thing as empty primary keys: if there would be no primary keys just let it be, issue will arise then
            if (pk.Count == 0)
                sb.Remove(sb.Length - 2, 2);
            else
            {
                // The same cut to 24 characters is used here, for example a 28-character name
                // keeps its first 24 characters, with companyId appended after it.
                sb.Append("CONSTRAINT PK_" + m_tableName.PadLeft(24).Substring(0, 24).Trim() + companyId + " PRIMARY KEY (");
                sb.Append(string.Join(", ", pk.ToArray()));
                sb.Append(")");
            }

            sb.Append(")");

            // Especificar el motor de la tabla
            if (IDB.CurrentServer == ServerType.MySql)
            {
                // Every MySql table is created with the MyISAM engine and utf8 unicode collation.
                sb.Append(" ENGINE = MyISAM CHARACTER SET utf8 COLLATE utf8_unicode_ci");
            }

            strTabla = sb.ToString();
            return strTabla;
        }

        /// <summary>
        /// Creates the database sequences needed for Oracle servers
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="columnName"></param>
        /// <param name="companyId"></param>
        /// <returns></returns>
        private bool CreateSequences(IDB transaction, string columnName, string companyId)
        {
            if (IDB.CurrentServer != ServerType.Oracle)
                return true;

            bool retVal = false;

            if (transaction == null)
            {
                // Oracle has no auto-increment here, so each autonumeric column gets a sequence
                // starting at 1 and a before-insert trigger that copies nextval into the column.
                retVal = IDB.NonQuery("CREATE SEQUENCE " + GetSequenceName(columnName, companyId) + " START WITH 1 INCREMENT BY 1 MINVALUE 1 NOCACHE NOCYCLE NOORDER");
                if (retVal)
                    retVal = IDB.NonQuery(string.Format("create trigger {0}\nbefore insert on {1}{2}\nfor each row\nbegin\nselect {3}.nextval into:new.{4} from dual;\nend;", GetTriggerName(columnName, companyId), m_tableName, companyId, GetSequenceName(columnName, companyId), columnName));
            }
            else
            {
                retVal = transaction.TransactionalNonQuery("CREATE SEQUENCE " + GetSequenceName(columnName, companyId) + " START WITH 1 INCREMENT BY 1 MINVALUE 1 NOCACHE NOCYCLE NOORDER");
                if (retVal)
                    retVal = transaction.TransactionalNonQuery(string.Format("create trigger {0}\nbefore insert on {1}{2}\nfor each row\nbegin\nselect {3}.nextval into:new.{4} from dual;\nend;", GetTriggerName(columnName, companyId), m_tableName, companyId, GetSequenceName(columnName, companyId), columnName));
            }
            return retVal;
        }

        private IEnumerable<DBColumn> GetNonAutonumericColumns()
        {
            IEnumerable<DBColumn> activeColumns = m_columns.Where(item => item.DataType != DbType.Autonumeric);
            return activeColumns;
        }


        public bool AddColumns(string companyId, IDB transaction, double curVersion)
        {
            bool result = true;

            // Only columns added after the installed version and still alive are handled; for
            // curVersion 2.0, columns of version 2.1 and 3.0 are processed and columns of version
            // 1.0 are left alone.
            DBColumn[] columns = m_columns.Where(column => column.Version > curVersion && !column.IsObsolete).ToArray();
            FieldExists exists;

            for (int i = 0; result && i < columns.Length; i++)
            {
                exists = transaction.TransactionFieldExits(m_tableName + companyId, columns[i].Name);

                // 1.1.a Check if the field exists or not
                result = (exists != FieldExists.DbError) ? true : false;

                //Check if the field is not substituted or already have the new name
                if (result && (columns[i].Name != columns[i].SubtitutedField || 
                               m_tableName != columns[i].SubtitutedTable || 
                               exists != FieldExists.Existing))
                {
                    if (!string.IsNullOrEmpty(columns[i].SubtitutedField))
                    {
                        if (columns[i].SubtitutedTable == m_tableName)
                        {
                            result = RenameColumn(companyId, transaction, columns[i]);
                        }
                        else
                        {
                            result = MoveColumnToTable(companyId, transaction, columns[i]);
                        }
                    }
                    else
                        result = CreateColumn(companyId, transaction, columns[i]);
                }
            }

            return result;
        }

        public bool DropColumns(string companyId, IDB transaction, double curVersion)
        {
            // The columns obsoleted after the installed version are exactly the ones the database
            // may still hold.
            DBColumn[] obsoleteColumns = m_columns.Where(column => column.IsObsolete && column.ObsoletedInVersion > curVersion).ToArray();

            bool result = true;

            for (int i = 0; result && i < obsoleteColumns.Length; i++)
            {
                // 2.4 Drop Obsolete columns
                result = HandleObsoleteColumn(companyId, transaction, obsoleteColumns[i]);
            }

            return result;
        }

        public bool DropPrimaryKey(string companyId, IDB transaction, double curVersion)
        {
            bool mustRebuild = MustRebuildPrimaryKey(curVersion);

            // There was no change no need to continue
            if (!mustRebuild)
                return true;

            return DropConstraint(companyId, curVersion, transaction);
        }

        public bool RebuildPrimaryKey(string companyId, IDB transaction, double curVersion)
        {
            bool mustRebuild = MustRebuildPrimaryKey(curVersion);

            // There was no change no need to continue
            if (!mustRebuild)
                return true;

            return CreateConstraint(companyId, transaction);
        }

        private bool DropConstraint(string companyId, double currentVersion, IDB transaction)
        {
            // The same 24-character cut as at creation, so the name matches the created one.
            string primaryKeyName = "PK_" + m_tableName.PadLeft(24).Substring(0, 24).Trim() + companyId;

            // MySql Hack
            string dropPKQuery;

            // MySql drops the key with DROP PRIMARY KEY, which needs no constraint name.
            if (IDB.CurrentServer != ServerType.MySql)
                dropPKQuery = string.Format("ALTER TABLE {0}{1} DROP CONSTRAINT {2}", m_tableName, companyId, primaryKeyName);
            else
                dropPKQuery = string.Format("ALTER TABLE {0}{1} DROP PRIMARY KEY", m_tableName, companyId);

            // A table that had no primary key column at currentVersion has no key to drop.
            IEnumerable<DBColumn> columnsAtVersion;
            GetActiveForVersionColumns(currentVersion, out columnsAtVersion);
            bool hadKey = columnsAtVersion.Any(column => column.IsPrimaryKey);
            bool result;

            if (!hadKey)
                result = true;
            else if (transaction == null)
                result = IDB.NonQuery(dropPKQuery);
            else
                result = transaction.TransactionalNonQuery(dropPKQuery);

            if (result)
                result = DropIndexes(companyId, currentVersion, transaction);

            return result;
        }

        private bool DropIndexes(string companyId, double curVersion, IDB transaction)
        {
            // Only drop Indexes for SqlServer
            if (IDB.CurrentServer != ServerType.SqlServer)
                return true;

            bool result = true;
            List<string>[] ix;

            //Hacer un Distinct para no meter dos veces el mismo index
            ix = (from column in m_columns
                  where column.IsIndex && ((column.Version > curVersion && !column.IsObsolete) || (column.IsObsolete && column.ObsoletedInVersion > curVersion))
                  select column.Indexes).Distinct().ToArray();

            List<string> indices = new List<string>();
            for (int i = 0; i < ix.Length; i++)
            {
                for (int j = 0; j < ix[i].Count; j++)
                {
                    if (!indices.Contains(ix[i][j]))
                        indices.Add(ix[i][j]);
                }
            }

            for (int i = 0; result && i < indices.Count; i++)
            {
                result = DropIndex(companyId, indices[i], transaction);
            }

            return result;
        }

        private bool CreateConstraint(string companyId, IDB transaction)
        {
            bool retVal = true;
            // Names are right-aligned to 24 characters and then cut, as when the table is created, so
            // a name longer than 24 keeps only its first 24 characters and a shorter one comes back
            // unchanged after the Trim.
            string primaryKeyName = "PK_" + m_tableName.PadLeft(24).Substring(0, 24).Trim() + companyId;
            string[] primaryKeyColumns = m_columns.Where(column => column.IsPrimaryKey && !column.IsObsolete).Select(column => column.Name).ToArray();

            if (primaryKeyColumns.Length > 0)
            {
                string sql = string.Format("ALTER TABLE {0}{1} ADD CONSTRAINT {2} PRIMARY KEY ({3})", m_tableName, companyId, primaryKeyName, string.Join(", ", primaryKeyColumns));
                if (transaction == null)
                    retVal = IDB.NonQuery(sql);
                else
                    retVal = transaction.TransactionalNonQuery(sql);
            }

            return retVal;
        }

        private bool CreateColumn(string companyId, IDB transaction, DBColumn column)
        {
            bool result;
            string sql = string.Format("ALTER TABLE {0}{1} ADD {2} {3}", this.m_tableName, companyId, column.Name, GetDataTypeDescription(column));

            // The result of the before method is overwritten by the ALTER result, so a failure in
            // it does not stop the column from being added.
            if (column.BeforeUpdateMethod != null)
                result = column.BeforeUpdateMethod(companyId, transaction);

            if (transaction == null)
                result = IDB.NonQuery(sql);
            else
                result = transaction.TransactionalNonQuery(sql);

            // 1.1.b.3 Execute the after method
            if (column.AfterUpdateMethod != null)
            {
                if (result)
                    result = column.AfterUpdateMethod(companyId, transaction);
            }

            return result;
        }

        private bool HandleObsoleteColumn(string companyId, IDB transaction, DBColumn column)
        {
            bool result = true;

            // Only drop columns that were not renamed into another one
            if (m_columns.Count(x => x.SubtitutedField == column.Name && x.SubtitutedTable == m_tableName) == 0 && string.IsNullOrEmpty(column.SubtitutedField))
            {
                FieldExists exists = transaction.TransactionFieldExits(m_tableName + companyId, column.Name);

                // 1.1.a Check if the field exists or not
                result = (exists != FieldExists.DbError) ? true : false;

                // Drop the column only if it still exists
                if (exists == FieldExists.Existing)
                {
                    result = DropColumn(companyId, transaction, column);
                }
            }

            return result;
        }

        private bool MoveColumnToTable(string companyId, IDB transaction, DBColumn column)
        {
            // Spetial case where the table has changed, do not map old column to a new one, just create
            // the column and give the user the burden to migrate the data

            bool result = CreateColumn(companyId, transaction, column);

            return result;
        }

        private bool RenameColumn(string companyId, IDB transaction, DBColumn column)
        {
            // 1.2 Verify that the column has been renamed if so then apply corresponding update method
            // 1.2.a Call to Change Column Name Method
            bool result = ChangeColumnName(companyId, transaction, column);

            // 1.2.b Call to Change Column Type Method
            if (result)
                result = ChangeColumnType(companyId, transaction, column);

            return result;
        }

        private bool ChangeColumnName(string companyId, IDB transaction, DBColumn column)
        {
            // MySql is never skipped here because its CHANGE statement also carries the new type,
            // which is how RenameColumn retypes the column on that server.
            if (column.SubtitutedField == column.Name && IDB.CurrentServer != ServerType.MySql)
            {
                // Do not rename columns that are already named correctly
                return true;
            }

            string sql;
            bool result;

            switch (IDB.CurrentServer)
            {
                case ServerType.SqlServer:
                    // sp_rename takes the qualified old name "table.column" and the new name on
                    // its own.
                    sql = string.Format("sp_rename '{0}{1}.{2}', '{3}', 'COLUMN'", m_tableName, companyId, column.SubtitutedField, column.Name);
                    break;

                case ServerType.Oracle:
                case ServerType.Access:
                    sql = string.Format("ALTER TABLE {0}{1} RENAME COLUMN {2} TO {3}", m_tableName, companyId, column.SubtitutedField, column.Name);
                    break;

                case ServerType.MySql:
                    // CHANGE needs the full column definition, so the type, NOT NULL and DEFAULT
                    // are all given again.
                    sql = string.Format("ALTER TABLE {0}{1} CHANGE {2} {3} {4}", m_tableName, companyId, column.SubtitutedField, column.Name, GetDataTypeDescription(column));
                    break;

                default:
                    throw new NotSupportedException("Database engine not supported");
            }

            if (transaction == null)
            {
                result = IDB.NonQuery(sql);
            }
            else
            {
                result = transaction.TransactionalNonQuery(sql);
            }

            return result;
        }

        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private string GetOracleColumnTypeFromDatabase(string tablename, string companyId, string column)
        {
            string sql;
            string columntype = string.Empty;

            IDB tmp = IDB.Create();
            sql = string.Format("SELECT data_type, data_length FROM user_tab_columns WHERE table_name = '{0}' AND column_name = '{1}'", EscapeLiteral((tablename + companyId).ToUpper()), EscapeLiteral(column.ToUpper()));
            tmp.Query(sql);
            if (tmp.Read())
            {
                columntype = string.Format("{0}({1})", tmp.GetString("data_type"), tmp.GetDecimal("data_length").ToString());
            }

            tmp.CloseReader();

            return columntype;
        }

        private string GetOracleColumnTypeChangeFunction(string tableName, string companyId, string column, string newColumnType)
        {
            string change;

            if (newColumnType.Contains("NUMBER"))
            {
                change = "TO_NUMBER";
            }
            else //case "VARCHAR2","DATE","CHAR"
            {
                change = "TO_CHAR";
            }

            return change;
        }

        private bool ChangeColumnType(string companyId, IDB transaction, DBColumn column)
        {
            string sql;
            bool result = true;

            // If the Column has a method that must be executed before the update execute it
            if (column.BeforeUpdateMethod != null)
                result = column.BeforeUpdateMethod(companyId, transaction);

            switch (IDB.CurrentServer)
            {
                case ServerType.SqlServer:
                case ServerType.Access:
                    // SqlServer will not alter a column that still has a default constraint, so
                    // those constraints are dropped first; the result is replaced by the ALTER
                    // COLUMN result later on.
                    result = DeleteConstraints(companyId, transaction, column);



                    sql = string.Format("ALTER TABLE {0}{1} ALTER COLUMN {2} {3}", m_tableName, companyId, column.Name, GetDataTypeDescription(column));
                    break;

                case ServerType.Oracle:
                    string dataType = GetDataTypeDescription(column);
                    string tableName = string.Format("{0}{1}", m_tableName, companyId);
                    //copy to new auxiliary column
                    sql = string.Format("ALTER TABLE {0} ADD Aux {1}", tableName, GetOracleColumnTypeFromDatabase(m_tableName, companyId, column.Name));
                    if (transaction == null)
                        result = IDB.NonQuery(sql);
                    else
                        result = transaction.TransactionalNonQuery(sql);

                    if (result)
                    {
                        // Values are copied into Aux before the column is blanked below, so the
                        // retype can run on a column that no longer holds data of the old type.
                        sql = string.Format("UPDATE {0} SET Aux = {1}", tableName, column.Name);
                        if (transaction == null)
                            result = IDB.NonQuery(sql);
                        else
                            result = transaction.TransactionalNonQuery(sql);
                    }

                    if (result)
                    {
                        sql = string.Format("UPDATE {0} SET {1} = ''", tableName, column.Name);
                        if (transaction == null)
                            result = IDB.NonQuery(sql);
                        else
                            result = transaction.TransactionalNonQuery(sql);
                    }

                    //change type of existing column
                    if (result)
                    {
                        sql = string.Format("ALTER TABLE {0} MODIFY {1} {2}", tableName, column.Name, dataType);
                        if (transaction == null)
                            result = IDB.NonQuery(sql);
                        else
                            result = transaction.TransactionalNonQuery(sql);
                    }

                    //copy back from auxiliary column
                    if (result)
                    {
                        // The values come back through TO_NUMBER when the new type contains NUMBER
                        // and through TO_CHAR otherwise.
                        sql = string.Format("UPDATE {0} SET {1} = {2}(Aux)", tableName, column.Name, GetOracleColumnTypeChangeFunction(m_tableName, companyId, column.Name, dataType));
                        if (transaction == null)
                            result = IDB.NonQuery(sql);
                        else
                            result = transaction.TransactionalNonQuery(sql);
                    }

                    //drop auxiliary column
                    if (result)
                    {
                        // The drop of Aux is only built here; it is executed by the shared step
                        // after the switch, together with the after method.
                        sql = string.Format("ALTER TABLE {0} DROP (Aux)", tableName);
                    }
                    break;

                // MySql already received the new type in the CHANGE statement built by
                // ChangeColumnName, so only the after method is left to run.
                case ServerType.MySql:
                    // MySql can have its column name changed with the type
                    if (column.AfterUpdateMethod != null)
                        return column.AfterUpdateMethod(companyId, transaction);
                    else
                        return true;

                default:
                    throw new NotSupportedException("Database engine not supported");
            } // End Switch

            // For SqlServer and Access, sql holds the ALTER COLUMN statement and for Oracle it
            // holds the drop of Aux; the statement runs whether or not the before method
            // succeeded, because its result is overwritten.
            if (result)
            {
                if (transaction == null)
                    result = IDB.NonQuery(sql);
                else
                    result = transaction.TransactionalNonQuery(sql);

                // 1.2.b.3 Execute the after method
                if (result && column.AfterUpdateMethod != null)
                    result = column.AfterUpdateMethod(companyId, transaction);
            }

            return result;
        }

        private bool DeleteConstraints(string companyId, IDB transaction, DBColumn column)
        {
            if(IDB.CurrentServer != ServerType.SqlServer)
                return true;

            List<string> constraints = new List<string>();

            // Default constraints are found by column and table name through sysobjects and
            // syscolumns, since their names cannot be known in advance.
            string sql = string.Format("select o.name from sysobjects o inner join syscolumns c on o.id = c.cdefault inner join sysobjects t on c.id = t.id where o.xtype = 'd' and c.name = '{0}' and t.name = '{1}{2}'", EscapeLiteral(column.Name), EscapeLiteral(m_tableName), EscapeLiteral(companyId));
            transaction.Query(sql, true);
            while(transaction.Read())
            {
                constraints.Add(string.Format("ALTER TABLE {0}{1} DROP CONSTRAINT {2}", m_tableName, companyId, transaction.GetString("name")));
            }
            transaction.CloseReader();

            // The drops run only if the lookup raised no error, and they stop at the first one
            // that fails.
            bool result = !transaction.HasErrors;
            for (int i = 0; result && i < constraints.Count; i++)
            {
                sql = constraints[i];
                result = transaction.TransactionalNonQuery(sql);
            }

            return result;
        }

        private bool DropColumn(string companyId, IDB transaction, DBColumn column)
        {
            // On SqlServer a column cannot be dropped while it still has a default constraint, so
            // those constraints are dropped first.
            bool result = DeleteConstraints(companyId, transaction, column);
            if (result)
            {
                string sql = string.Format("ALTER TABLE {0}{1} DROP COLUMN {2}", m_tableName, companyId, column.Name);
                if (transaction == null)
                    result = IDB.NonQuery(sql);
                else
                    result = transaction.TransactionalNonQuery(sql);
            }

            return result;
        }

        private bool MustRebuildPrimaryKey(double curVersion)
        {
            // A key rebuild is needed when any column added or obsoleted since curVersion takes
            // part in an index or key.
            var pksCreated = m_columns.
                Where(column => column.Version > curVersion && !column.IsObsolete);

            var pksDeleted = m_columns.
                Where(column => column.IsObsolete && column.ObsoletedInVersion > curVersion);

            // Step 2 if the pk has changed
            if (pksCreated.Count(x => x.AnyIndex) > 0 || pksDeleted.Count(x => x.AnyIndex) > 0)
                return true;

            return false;
        }

        private bool CreateIndexes(string companyId, IEnumerable<DBColumn> activeColumns, IDB transaction)
        {
            bool retVal = true;
            List<string>[] ix;
            // Distinct works on list references, so index names that appear in several columns are
            // merged by the loop below.
            ix = (from column in activeColumns
                  where column.IsIndex
                  select column.Indexes).Distinct().ToArray();

            List<string> indices = new List<string>();
            for (int i = 0; i < ix.Length; i++)
            {
                for (int j = 0; j < ix[i].Count; j++)
                {
                    if (!indices.Contains(ix[i][j]))
                        indices.Add(ix[i][j]);
                }
            }

            // Create the Indexes
            for (int i = 0; retVal && i < indices.Count; i++)
            {
                // The index columns are taken from the active set passed in.
                string[] columnNames = activeColumns.Where(column => column.IsIndex && column.Indexes.Contains(indices[i])).Select(column => column.Name).ToArray();

                retVal = CreateIndex(companyId, indices[i], columnNames, transaction);
            }

            return retVal;
        }

        /// <summary>
        /// Crea un indice
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="indexName"></param>
        /// <param name="columName"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public bool CreateIndex(string companyId, string indexName, string[] columName, IDB transaction)
        {
            bool retVal;
            string sqlIdx = "CREATE INDEX " + indexName + companyId + " ON " + m_tableName + companyId + "(" + string.Join(",", columName) + ")";

            if (transaction == null)
                retVal = IDB.NonQuery(sqlIdx);
            else
                retVal = transaction.TransactionalNonQuery(sqlIdx);

            return retVal;
        }

        /// <summary>
        /// Borra el indice
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="indexName"></param>
        /// <param name="transaction"></param>
        public bool DropIndex(string companyId, string indexName, IDB transaction)
        {
            // Indexes are dropped on SqlServer only; on every other server this does nothing and
            // returns true.
            if (IDB.CurrentServer != ServerType.SqlServer)
                return true;

            bool retVal;
            string sqlIdx = "DROP INDEX " + indexName + companyId + " ON " + m_tableName + companyId;

            if (transaction == null)
                retVal = IDB.NonQuery(sqlIdx);
            else
                retVal = transaction.TransactionalNonQuery(sqlIdx);

            return retVal;
        }

        /// <summary>
        /// Método que borra una tabla en la base de datos
        /// </summary>
        /// <param name="companyId">Empresa del usuario</param>
        /// <param name="transaction">Transacción con la que se hará el borrado</param>
        /// <returns></returns>
        public bool DropTable(string companyId, IDB transaction)
        {
            bool result = true;

            // TransactionTableExists is called on transaction before any null check, so this
            // method needs a transaction.
            if (transaction.TransactionTableExists(this.m_tableName + companyId))
            {
                if (transaction == null)
                    result = IDB.NonQuery("DROP TABLE " + this.m_tableName + companyId);
                else
                    result = transaction.TransactionalNonQuery("DROP TABLE " + this.m_tableName + companyId);

                //Drop Sequences if need to
                string[] columnNames = m_columns.Where(column => column.DataType == DbType.Autonumeric).Select(column => column.Name).ToArray();

                for (int i = 0; result && i < columnNames.Length; i++)
                {
                    result = DropSequences(transaction, columnNames[i], companyId);
                }
            }

            return result;
        }

        private bool DropSequences(IDB transaction, string columnName, string companyId)
        {
            if (IDB.CurrentServer != ServerType.Oracle)
                return true;

            bool result;

            if (transaction == null)
                result = IDB.NonQuery("DROP SEQUENCE " + GetSequenceName(columnName, companyId));
            else
                result = transaction.TransactionalNonQuery("DROP SEQUENCE " + GetSequenceName(columnName, companyId));

            return result;
        }

        private string GetSequenceName(string columnName, string companyId)
        {
            // The name is built from the short table name, for example short name "ab", column
            // "id" and company "7" give "ab_ids_7", and the trigger is "ab_idt_7".
            return string.Format(sequenceNameTemplate, this.m_ShortTableName, columnName, companyId);
        }

        private string GetTriggerName(string columnName, string companyId)
        {
            return string.Format(triggerNameTemplate, this.m_ShortTableName, columnName, companyId);
        }

        /// <summary>
        /// Columnas de la tabla.
        /// </summary>
        public List<DBColumn> Columns
        {
            get { return m_columns; }
            set { m_columns = value; }
        }

        /// <summary>
        /// Gets all columns that are defaults for this column, these are columns that will be
        /// present on any version that is updated
        /// </summary>
        public List<DBColumn> DefaultColumns
        {
            // Version 1 columns are the base set that exists from the very first version.
            get { return m_columns.FindAll(x => x.Version == 1); }
        }

        /// <summary>
        /// Gets or sets the Method that will be used to set up the
        /// defaults of this database table
        /// </summary>
        public InsertDefaults InsertDefaultsMethod
        {
            get { return m_insertDefaultsMethod; }
            set { m_insertDefaultsMethod = value; }
        }

        /// <summary>
        /// Get or set the Method that will be used to insert/update this table r
        /// </summary>
        public InsertDefaults InsertUpdateMethod
        {
            get { return m_insertUpdateMethod; }
            set { m_insertUpdateMethod = value; }
        }

        /// <summary>
        /// Gets the current database version as determined by the latest
        /// column version
        /// </summary>
        public double CurrentVersion
        {
            get
            {
                // Get latest column version
                double maxColumnVersion = m_columns.Max(item => item.Version > item.ObsoletedInVersion ? item.Version : item.ObsoletedInVersion);
                double maxNameVersion;

                if (m_tableNames != null)
                {
                    maxNameVersion = m_tableNames.Max(item => item.Version);
                }
                else
                {
                    maxNameVersion = CreationVersion;
                }

                // Return the maximum version
                if (maxColumnVersion > maxNameVersion)
                    return maxColumnVersion;

                return maxNameVersion;
            }
        }

        /// <summary>
        /// Gets the version where this table name was last changed
        /// </summary>
        public double NameVersion
        {
            get
            {
                double maxNameVersion = CreationVersion;

                if (m_tableNames != null)
                {
                    maxNameVersion = m_tableNames.Max(item => item.Version);
                }

                return maxNameVersion;
            }
        }

        /// <summary>
        /// Gets the Version where this table was created as determined by the minium column
        /// version
        /// </summary>
        public double CreationVersion
        {
            get
            {
                // Min throws if the table has no columns.
                double minVersion = m_columns.Min(item => item.Version);
                return minVersion;
            }
        }

        /// <summary>
        /// Nombre de la tabla en la base de datos.
        /// </summary>
        public string TableName
        {
            get { return m_tableName; }
            set { m_tableName = value; }
        }

        /// <summary>
        /// Gets whether this table is considered obsolete
        /// </summary>
        public bool IsObsolete
        {
            get { return m_IsObsolete; }
        }

        /// <summary>
        /// Gets at what version this table was obsoleted
        /// </summary>
        public double ObsoletedInVersion
        {
            get { return m_ObsoletedInVersion; }
        }
    }
}
