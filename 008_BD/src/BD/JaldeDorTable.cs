/*
 * Describes a versioned database table as a list of columns and a history of table names, each
 * tagged with the version in which it appears or becomes obsolete. It turns that description into
 * server-specific SQL and runs it through a TELVORIA transaction. Physical tables are named by
 * appending a company id to the base name. Creation sends CREATE TABLE, then the indexes, then
 * Oracle sequences and triggers for autonumeric columns, then an optional defaults callback.
 * Upgrades from a stored version go through ChangeTableName, AddColumns, DropColumns and the
 * paired DropPrimaryKey/RebuildPrimaryKey, which compare each column's Version and
 * ObsoletedInVersion with that version. Loops over columns, indexes, sequences and constraints
 * stop at the first false result and return it.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace BD
{
    /// <summary>
    /// Clase base de las tablas de base de datos.
    /// </summary>
    public abstract class JaldeDorTable
    {
        #region constantes

        /// <summary>
        /// Trigger and sequence names put m_ShortTableName in {0}, the column name in {1} and the
        /// company id in {2}. For example, short name "CLI", column "ID" and company "01" give
        /// trigger "CLI_IDt_01" and sequence "CLI_IDs_01".
        /// </summary>
        private const string triggerNameTemplate = "{0}_{1}t_{2}";
        private const string sequenceNameTemplate = "{0}_{1}s_{2}";

        #endregion constantes

        #region atributos

        /// <summary>
        /// Indica si la tabla esta obsoleta
        /// </summary>
        protected Boolean m_IsObsolete;

        /// <summary>
        /// Version a partir de la que la tabla se considera obsoleta
        /// </summary>
        protected double m_ObsoletedInVersion;

        /// <summary>
        /// Lista de columnas que tiene la tabla
        /// </summary>
        protected List<JALDEDORColumn> m_columns;

        /// <summary>
        /// Nombre de la tabla
        /// </summary>
        protected string m_tableName;

        /// <summary>
        /// Nombre corto de la tabla
        /// </summary>
        protected string m_ShortTableName;

        /// <summary>
        /// Nombres de la tabla
        /// </summary>
        protected IList<DBTableName> m_tableNames;

        protected object m_filter;

        /// <summary>
        /// Called with the company id and the transaction as the last step of table creation,
        /// unless ignoreDefaults is set. A null value skips that step without changing the result.
        /// </summary>
        protected NSInsertDefaults m_insertDefaultsMethod;

        protected NSInsertDefaults m_insertUpdateMethod;

        NSUpdateMethod m_creationMethod;
        protected NSUpdateMethod m_updateMethod;

        #endregion atributos

        #region propiedades

        public abstract DbGroup DatabaseGroup { get; }

        public NSUpdateMethod UpdateMethod
        {
            get
            {
                return m_updateMethod;
            }
            set
            {
                m_updateMethod = value;
            }
        }
        #endregion

        #region metodos

        /// <summary>
        /// Añade una nueva columna a la lista de columnas.
        /// </summary>
        /// <param name="item"></param>
        protected void AddColumn(JALDEDORColumn item)
        {
            // m_columns must already hold a list, because Add is called on it directly. In this
            // class only the Columns setter assigns it.
            this.m_columns.Add(item);
        }

        /// <summary>
        /// Obtiene el nombre de la tabla que correspondia con una determinada version.
        /// </summary>
        /// <returns></returns>
        public string GetOldTableName(double version)
        {
            // Keeps the entry with the highest Version that is not above the requested version.
            // The floor starts at 1, so an entry below version 1 is never picked, and on equal
            // versions the later entry wins because of >=. For names at 1 "A", 3 "B" and 5 "C"
            // with version 4, first "A" and then "B" match and "B" is returned; "C" is skipped
            // because 5 > 4.
            double oldVersion = 1;
            string oldTableName = string.Empty;

            if (m_tableNames != null)
            {
                foreach (DBTableName tableName in m_tableNames)
                {
                    if (tableName.Version <= version && tableName.Version >= oldVersion)
                    {
                        oldVersion = tableName.Version;
                        oldTableName = tableName.Name;
                    }
                }
            }
            else
            {
                // Without a name history the current name is the only name, whatever version is
                // asked for.
                oldTableName = m_tableName;
            }

            return oldTableName;
        }

        public void ChangeTableName(TELVORIA transaction, string companyId, double currentVersion)
        {
            bool tableExists = false;
            string changeNameQuery = string.Empty;
            string oldTableName = string.Empty;

            oldTableName = GetOldTableName(currentVersion);

            // When the name for currentVersion equals the current name nothing runs. Otherwise the
            // rename is sent only if the old physical table exists, so a table already created
            // under the current name is left alone.
            if (oldTableName != m_tableName)
            {
                tableExists = transaction.TransactionTableExists(oldTableName + companyId);
                if (tableExists)
                {
                    changeNameQuery = GetChangeTableNameQuery(transaction, oldTableName + companyId, m_tableName + companyId);
                    transaction.TransactionalNonQuery(changeNameQuery);
                }
            }
        }

        private string GetChangeTableNameQuery(TELVORIA transaction, string oldName, string newName)
        {
            string changeTableNameQuery = string.Empty;

            // Each server has its own rename syntax; SQL Server calls sp_rename with quoted names.
            // A server type not listed here leaves the query as string.Empty.
            switch (transaction.CurrentServer)
            {
                case ServerType.MySql:
                    changeTableNameQuery = string.Format("RENAME TABLE {0} TO {1}", oldName, newName);
                    break;
                case ServerType.Oracle:
                    changeTableNameQuery = string.Format("RENAME {0} TO {1}", oldName, newName);
                    break;
                case ServerType.SqlServer:
                    changeTableNameQuery = string.Format("EXEC sp_rename '{0}', '{1}'", oldName, newName);
                    break;
                case ServerType.SQLite:
                    changeTableNameQuery = string.Format("ALTER TABLE {0} RENAME TO {1}", oldName, newName);
                    break;
            }

            return changeTableNameQuery;
        }

        /// <summary>
        /// Guarda un valor en la tabla
        /// </summary>
        /// <param name="fields">Campos de la sentencia</param>
        /// <param name="values">Valores de la sentencia</param>
        /// <returns></returns>
        protected bool SaveValue(TELVORIA transaction, string companyId, string[] fields, string[] values)
        {
            // The target is the company's physical table: base name "CLI" with companyId "01"
            // writes to "CLI01".
            bool bRes = transaction.TransactionSave(m_tableName + companyId, fields, values);
            return bRes;
        }

        private string GetMySQLDataTypeDescription(DbType type, int length)
        {
            string res = string.Empty;

            // Text becomes a fixed-width CHAR of the column length, and Autonumeric gets
            // AUTO_INCREMENT so that MySQL numbers it itself. A DbType not listed returns
            // string.Empty.
            switch (type)
            {
                case DbType.Text:
                    res = "CHAR(" + length.ToString() + ")";
                    break;
                case DbType.LongText:
                    res = "TEXT";
                    break;
                case DbType.SmallInt:
                    res = "SMALLINT";
                    break;
                case DbType.Int:
                    res = "INT";
                    break;
                case DbType.TinyInt:
                    res = "TINYINT";
                    break;
                case DbType.BigInt:
                    res = "BIGINT";
                    break;
                case DbType.Float:
                    res = "FLOAT";
                    break;
                case DbType.Binary:
                    res = "BLOB";
                    break;
                case DbType.Autonumeric:
                    res = "BIGINT AUTO_INCREMENT";
                    break;
            }

            return res;
        }

        private string GetSqlServerDataTypeDescription(DbType type, int length)
        {
            string res = string.Empty;

            // SQL Server maps Binary to IMAGE and Autonumeric to an IDENTITY column, so the server
            // numbers rows and no sequence is created for it.
            switch (type)
            {
                case DbType.Text:
                    res = "CHAR(" + length.ToString() + ")";
                    break;
                case DbType.LongText:
                    res = "TEXT";
                    break;
                case DbType.SmallInt:
                    res = "SMALLINT";
                    break;
                case DbType.TinyInt:
                    res = "TINYINT";
                    break;
                case DbType.Int:
                    res = "INT";
                    break;
                case DbType.Float:
                    res = "FLOAT";
                    break;
                case DbType.BigInt:
                    res = "BIGINT";
                    break;
                case DbType.Binary:
                    res = "IMAGE";
                    break;
                case DbType.Autonumeric:
                    res = "BIGINT IDENTITY";
                    break;
            }

            return res;
        }

        private string GetOracleDataTypeDescription(DbType type, int length)
        {
            string res = string.Empty;

            switch (type)
            {
                case DbType.Text:
                    // Oracle Text columns get twice the declared length: a column of length 10
                    // becomes CHAR(20).
                    res = "CHAR(" + (length * 2).ToString() + ")";
                    break;
                case DbType.LongText:
                    // LongText becomes a VARCHAR2 capped at 4000 rather than a LOB type.
                    res = "VARCHAR2(4000)";
                    break;
                case DbType.SmallInt:
                    res = "NUMBER(3)";
                    break;
                case DbType.TinyInt:
                    res = "NUMBER(2)";
                    break;
                case DbType.Int:
                    res = "NUMBER(5)";
                    break;
                case DbType.BigInt:
                    res = "NUMBER(20)";
                    break;
                case DbType.Float:
                    res = "FLOAT";
                    break;
                case DbType.Binary:
                    res = "BLOB";
                    break;
                case DbType.Autonumeric:
                    // NUMBER(20) numbers nothing by itself; on Oracle, CreateSequences adds the
                    // sequence and the insert trigger that fill this column.
                    res = "NUMBER(20)";
                    break;
            }

            return res;
        }

        private string GetDataTypeDescription(TELVORIA transaction, JALDEDORColumn column)
        {
            StringBuilder res = new StringBuilder();

            // The type part comes from the server-specific mapping, and the constraint clauses are
            // appended after it.
            switch (transaction.CurrentServer)
            {
                case ServerType.MySql:
                    res.Append(GetMySQLDataTypeDescription(column.DataType, column.Length));
                    break;
                case ServerType.Oracle:
                    res.Append(GetOracleDataTypeDescription(column.DataType, column.Length));
                    break;
                case ServerType.SqlServer:
                    res.Append(GetSqlServerDataTypeDescription(column.DataType, column.Length));
                    break;
                case ServerType.SQLite:
                    res.Append(GetSQLiteDataTypeDescription(column.DataType, column.Length));
                    break;
            }

            // Oracle places DEFAULT before NOT NULL, as its column syntax expects, while the other
            // servers get NOT NULL first. Text and LongText defaults are wrapped in single quotes
            // and other defaults are written as they are. A Text column of length 10 with default
            // X and NOT NULL gives "CHAR(20) DEFAULT 'X' NOT NULL" on Oracle and "CHAR(10) NOT
            // NULL DEFAULT 'X'" on MySQL.
            switch (transaction.CurrentServer)
            {
                case ServerType.Oracle:
                    if (column.DefaultValue != null)
                    {
                        if ((column.DataType == DbType.Text) || (column.DataType == DbType.LongText))
                        {
                            res.Append(" DEFAULT '" + column.DefaultValue.ToString() + "'");
                        }
                        else
                        {
                            res.Append(" DEFAULT " + column.DefaultValue.ToString());
                        }
                    }

                    if (column.IsNotNull)
                    {
                        res.Append(" NOT NULL");
                    }
                    break;

                default:
                    if (column.IsNotNull)
                    {
                        res.Append(" NOT NULL");
                    }

                    if (column.DefaultValue != null)
                    {
                        if ((column.DataType == DbType.Text) || (column.DataType == DbType.LongText))
                        {
                            res.Append(" DEFAULT '" + column.DefaultValue.ToString() + "'");
                        }
                        else
                        {
                            res.Append(" DEFAULT " + column.DefaultValue.ToString());
                        }
                    }
                    break;
            }

            return res.ToString();
        }

        private string GetSQLiteDataTypeDescription(DbType dbType, int length)
        {
            string res = string.Empty;

            // SQLite maps Binary to IMAGE and Autonumeric to a plain INTEGER with no
            // auto-increment keyword. Unlisted types return string.Empty.
            switch (dbType)
            {
                case DbType.Text:
                    res = "CHAR(" + length.ToString() + ")";
                    break;
                case DbType.LongText:
                    res = "TEXT";
                    break;
                case DbType.SmallInt:
                    res = "SMALLINT";
                    break;
                case DbType.TinyInt:
                    res = "TINYINT";
                    break;
                case DbType.Int:
                    res = "INT";
                    break;
                case DbType.Float:
                    res = "FLOAT";
                    break;
                case DbType.BigInt:
                    res = "BIGINT";
                    break;
                case DbType.Binary:
                    res = "IMAGE";
                    break;
                case DbType.Autonumeric:
                    res = "INTEGER";
                    break;
            }

            return res;
        }

        public bool CreateTable(string companyId)
        {
            // Passes a null transaction to the full overload.
            return CreateTable(companyId, null);
        }

        public bool CreateTable(string companyId, TELVORIA transaction)
        {
            // Builds the table from every column not marked obsolete, whatever its version, and
            // runs the defaults callback.
            IEnumerable<JALDEDORColumn> activeColumns;

            GetCurrentActiveColumns(out activeColumns);

            bool ok = CreateTableIndexesAndPK(companyId, activeColumns, false, transaction);
            return ok;
        }

        public bool CreateFromVersionTable(string companyId, double version)
        {
            // This overload sets ignoreDefaults to true, so the defaults callback is skipped, and
            // passes a null transaction.
            return CreateFromVersionTable(companyId, version, true, null);
        }

        public bool CreateFromVersionTable(string companyId, double version, bool ignoreDefaults, TELVORIA transaction)
        {
            IEnumerable<JALDEDORColumn> activeColumns;
            // Builds the table as it stood at the given version, so a database can be created at
            // an older layout and then upgraded column by column.
            GetActiveForVersionColumns(version, out activeColumns);

            bool ok = CreateTableIndexesAndPK(companyId, activeColumns, ignoreDefaults, transaction);
            return ok;
        }

        private void GetCurrentActiveColumns(out IEnumerable<JALDEDORColumn> activeColumns)
        {
            // The result is a deferred LINQ query over m_columns, so each enumeration reads the
            // list again.
            activeColumns = m_columns.Where(column => column.IsObsolete == false);
        }

        private void GetActiveForVersionColumns(double version, out IEnumerable<JALDEDORColumn> activeColumns)
        {
            // A column counts if it existed by this version and was not yet obsolete. A column
            // with Version 2 obsoleted in 4 is included for versions 2 and 3, but not for 1 or 4.
            activeColumns = m_columns.Where(column => column.Version <= version && (!column.IsObsolete || column.ObsoletedInVersion > version));
        }

        private bool CreateTableIndexesAndPK(string companyId, IEnumerable<JALDEDORColumn> activeColumns, bool ignoreDefaults, TELVORIA transaction)
        {
            // With no columns no CREATE TABLE is sent and the result is true, so indexes,
            // sequences and the defaults callback are skipped as well.
            if (activeColumns.Count() == 0)
            {
                return true;
            }

            bool bRes;

            // The order is table, indexes, Oracle sequences and triggers, then defaults. Each step
            // runs only if every earlier step returned true, because indexes and triggers refer to
            // the table.
            string creationQuery = BuildCreationQuery(transaction, companyId, activeColumns);
            bRes = transaction.TransactionalNonQuery(creationQuery);

            if (bRes)
            {
                bRes = CreateIndexes(companyId, activeColumns, transaction);
            }

            // Autonumeric names come from the same column set, so a version build creates
            // sequences only for autonumeric columns present at that version.
            string[] AutonumericColumns = activeColumns.Where(column => column.DataType == DbType.Autonumeric).Select(column => column.Name).ToArray();

            for (int i = 0; (bRes) && (i < AutonumericColumns.Length); i++)
            {
                bRes = CreateSequences(transaction, AutonumericColumns[i], companyId);
            }

            // Defaults are inserted only once the whole structure exists. ignoreDefaults or a null
            // delegate leaves bRes as it was.
            if ((bRes) && (!ignoreDefaults) && (m_insertDefaultsMethod != null))
            {
                bRes = m_insertDefaultsMethod(companyId, transaction);
            }

            return bRes;
        }

        private string BuildCreationQuery(TELVORIA transaction, string companyId, IEnumerable<JALDEDORColumn> activeColumns)
        {
            string creationQuery;

            StringBuilder sb = new StringBuilder();

            List<string> primaryKeys = new List<string>();

            // The physical name is the base name plus companyId. For example, table "T", company
            // "01", an INT primary key column ID and a Text column NAME of length 10, with no
            // defaults or NOT NULL, give on SQL Server "CREATE TABLE T01 (ID INT, NAME CHAR(10),
            // CONSTRAINT PK_T01 PRIMARY KEY (ID))".
            sb.Append("CREATE TABLE " + m_tableName + companyId + " (");

            foreach (JALDEDORColumn column in activeColumns)
            {
                // MySQL column names are wrapped in backticks; other servers get the bare name.
                if (transaction.CurrentServer == ServerType.MySql)
                {
                    sb.Append("`" + column.Name + "`");
                }
                else
                {
                    sb.Append(column.Name);
                }
                sb.Append(" ");
                sb.Append(GetDataTypeDescription(transaction, column));
                // Every column is followed by ", " so that the primary key constraint can follow
                // directly after the last one.
                sb.Append(", ");
                if (column.IsPrimaryKey)
                {
                    primaryKeys.Add(column.Name);
                }
            }

            if (primaryKeys.Count == 0)
            {
                // With no primary key, the ", " after the last column is removed before the
                // closing parenthesis is added.
                sb.Remove(sb.Length - 2, 2);
            }
            else
            {
                // PadLeft(24) followed by Substring(0, 24) keeps the first 24 characters of a
                // longer name and leaves a shorter name unchanged after Trim. For example, a
                // 30-character name becomes its first 24 characters, then companyId is appended.
                sb.Append("CONSTRAINT " + "PK_" + m_tableName.PadLeft(24).Substring(0, 24).Trim() + companyId + " PRIMARY KEY (");
                // Key columns appear in the order of the column list, joined with ", ".
                sb.Append(String.Join(", ", primaryKeys.ToArray()));
                sb.Append(")");
            }

            sb.Append(")");

            if (transaction.CurrentServer == ServerType.MySql)
            {
                // MySQL tables are created with the MyISAM engine and utf8 with utf8_unicode_ci
                // collation.
                sb.Append(" ENGINE = MyISAM CHARACTER SET utf8 COLLATE utf8_unicode_ci");
            }

            creationQuery = sb.ToString();

            return creationQuery;
        }

        private bool CreateSequences(TELVORIA transaction, string columnName, string companyId)
        {
            // Other servers number autonumeric columns natively, so nothing is created here and
            // true is returned.
            if (transaction.CurrentServer != ServerType.Oracle)
            {
                return true;
            }

            // The sequence starts at 1, steps by 1, and is neither cached nor cycling.
            bool bRes = transaction.TransactionalNonQuery("CREATE SEQUENCE " + GetSequenceName(columnName, companyId) + " START WITH 1 INCREMENT BY 1 MINVALUE 1 NOCACHE NOCYCLE NOORDER");

            if (bRes)
            {
                // Sent only if the sequence was created. The trigger fires before each insert into
                // the company table and writes the sequence's next value into the column,
                // replacing any value the insert supplied.
                bRes = transaction.TransactionalNonQuery(String.Format(
                    "create trigger {0}\n" +
                    "before insert on {1}{2}\n" +
                    "for each row\n" +
                    "begin\n" +
                    "select {3}.nextval into:new.{4} from dual;\n" +
                    "end;",
                    GetTriggerName(columnName, companyId),
                    m_tableName,
                    companyId,
                    GetSequenceName(columnName, companyId),
                    columnName));
            }

            return bRes;
        }

        private IEnumerable<JALDEDORColumn> GetNonAutonumericColumns()
        {
            IEnumerable<JALDEDORColumn> NonAutonumericColumns = m_columns.Where(item => !(item.DataType == DbType.Autonumeric));

            return NonAutonumericColumns;
        }

        /// <summary>
        /// Añade las columnas e indices correspondientes a la tabla, para que aparezcan todas la columnas nuevas que ha habido de la version de uno.
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="curVersion"></param>
        /// <returns></returns>
        public bool AddColumns(string companyId, TELVORIA transaction, double curVersion)
        {
            bool bRes = true;
            // Only non-obsolete columns introduced after curVersion are considered; columns that
            // became obsolete are left to DropColumns.
            JALDEDORColumn[] newColumns = m_columns.Where(column => (column.Version > curVersion) && (!column.IsObsolete)).ToArray();

            for (int i = 0; bRes && i < newColumns.Length; i++)
            {
                // Checks whether the column already exists in the physical table before deciding
                // between rename, move and create.
                FieldExists fRes = transaction.TransactionFieldExits(m_tableName + companyId, newColumns[i].Name);

                // A database error ends the loop with false. A found or missing field lets
                // processing continue.
                bRes = (fRes != FieldExists.DbError);

                if (bRes)
                {
                    // A column is processed when it retypes a column of the same name, when its
                    // data comes from a column of this same table, or when it is absent from the
                    // database. A column that already exists and has no substitution in this table
                    // is left as it is.
                    if ((newColumns[i].Name == newColumns[i].SubtitutedField) || (m_tableName == newColumns[i].SubtitutedTable) || (fRes != FieldExists.FieldExits))
                    {
                        // A substituted field in this table leads to a rename and retype, one in
                        // another table leads to a new column here, and none leads to a plain
                        // added column. For example, NAME2 with SubtitutedField NAME and
                        // SubtitutedTable equal to this table makes RenameColumn turn NAME into
                        // NAME2.
                        if (!string.IsNullOrEmpty(newColumns[i].SubtitutedField))
                        {
                            if (newColumns[i].SubtitutedTable == m_tableName)
                            {
                                bRes = RenameColumn(companyId, transaction, newColumns[i]);
                            }
                            else
                            {
                                bRes = MoveColumnToTable(companyId, transaction, newColumns[i]);
                            }
                        }
                        else
                        {
                            bRes = CreateColumn(companyId, transaction, newColumns[i]);
                        }
                    }
                }
            }

            return bRes;
        }

        public bool DropColumns(string companyId, TELVORIA transaction, double curVersion)
        {
            // Selects columns obsoleted after curVersion, which still exist in a database at
            // curVersion. A column obsoleted in 5 is handled when curVersion is 4, but not when it
            // is 5.
            JALDEDORColumn[] obsoleteColumns = m_columns.Where(column => (column.IsObsolete) && (column.ObsoletedInVersion > curVersion)).ToArray();

            bool bRes = true;

            for (int i = 0; (bRes) && i < obsoleteColumns.Length; i++)
            {
                bRes = HandleObsoleteColumn(companyId, transaction, obsoleteColumns[i]);
            }

            return bRes;
        }

        public bool DropPrimaryKey(string companyId, TELVORIA transaction, double curVersion)
        {
            // Uses the same gate as RebuildPrimaryKey, so calls to both with the same curVersion
            // make the same decision. The key dropped here is then the one rebuilt there.
            bool mustRebuild = MustRebuildPrimaryKey(curVersion);

            if (!mustRebuild)
            {
                return true;
            }

            // Drops the primary key constraint and then, on SQL Server, the indexes touched by the
            // upgrade.
            bool bRes = DropConstraint(companyId, curVersion, transaction);

            return bRes;
        }

        public bool RebuildPrimaryKey(string companyId, TELVORIA transaction, double curVersion)
        {
            bool mustRebuild = MustRebuildPrimaryKey(curVersion);

            if (!mustRebuild)
            {
                return true;
            }

            // Rebuilds the key from the current non-obsolete key columns, not from the columns at
            // curVersion.
            bool bRes = CreateConstraint(companyId, transaction);

            return bRes;
        }

        private bool DropConstraint(string companyId, double currentVersion, TELVORIA transaction)
        {
            // Cut at 24 characters like the creation paths, so it matches the stored constraint.
            string constraintName = "PK_" + m_tableName.PadLeft(24).Substring(0, 24).Trim() + companyId;
            string dropQuery;

            // MySQL drops its key with DROP PRIMARY KEY and no name; other servers drop the
            // constraint by the PK_ name that creation gives it.
            if (transaction.CurrentServer != ServerType.MySql)
            {
                dropQuery = String.Format("ALTER TABLE {0}{1} DROP CONSTRAINT {2}", m_tableName, companyId, constraintName);
            }
            else
            {
                dropQuery = String.Format("ALTER TABLE {0}{1} DROP PRIMARY KEY", m_tableName, companyId);
            }

            // A table that had no primary key column at currentVersion has no key to drop.
            IEnumerable<JALDEDORColumn> columnsAtVersion;
            GetActiveForVersionColumns(currentVersion, out columnsAtVersion);
            bool hadKey = columnsAtVersion.Any(column => column.IsPrimaryKey);
            // When no key column existed at currentVersion, the || short-circuits: the query is
            // not sent and bRes is true.
            bool bRes = !hadKey || transaction.TransactionalNonQuery(dropQuery);

            if (bRes)
            {
                // Indexes are dropped only after the key step succeeded.
                bRes = DropIndexes(companyId, currentVersion, transaction);
            }

            return bRes;
        }

        private bool DropIndexes(string companyId, double curVersion, TELVORIA transaction)
        {
            // Only SQL Server drops indexes here; other servers return true with no statement
            // sent.
            if (transaction.CurrentServer != ServerType.SqlServer)
            {
                return true;
            }

            bool bRes = true;

            // Index names come from index columns added after curVersion or obsoleted after it,
            // which are the columns whose indexes change in this upgrade.
            List<string>[] indicesArray = m_columns.Where(column => column.IsIndex && ((column.Version > curVersion && !column.IsObsolete) || (column.IsObsolete && column.ObsoletedInVersion > curVersion))).Select(column => column.Indexes).Distinct().ToArray();
                       
            List<string> indices = new List<string>();

            // The nested loop merges the per-column name lists into one list without repeats, in
            // first-seen order. Lists ["IX1"] and ["IX1","IX2"] give IX1, IX2.
            for (int i = 0; i < indicesArray.Length; i++)
            {
                for (int j = 0; j < indicesArray[i].Count; j++)
                {
                    if (!indices.Contains(indicesArray[i][j]))
                    {
                        indices.Add(indicesArray[i][j]);
                    }
                }
            }

            for (int i = 0; (bRes) && (i < indices.Count); i++)
            {
                bRes = DropIndex(companyId, indices[i], transaction);
            }


            return bRes;
        }

        private bool CreateConstraint(string companyId, TELVORIA transaction)
        {
            bool bRes = true;
            // Keeps the first 24 characters of the table name before companyId is appended.
            string constraintName = "PK_" + m_tableName.PadLeft(24).Substring(0, 24).Trim() + companyId;
            // Key columns are the non-obsolete primary key columns in list order, for example
            // "ALTER TABLE T01 ADD CONSTRAINT PK_T01 PRIMARY KEY (ID, LINE)". With none, no
            // statement is sent and true is returned.
            string[] primaryKeys = m_columns.Where(column => column.IsPrimaryKey && (!column.IsObsolete)).Select(column => column.Name).ToArray();

            if (primaryKeys.Length > 0)
            {
                string query = String.Format("ALTER TABLE {0}{1} ADD CONSTRAINT {2} PRIMARY KEY ({3})",
                    m_tableName,
                    companyId,
                    constraintName,
                    String.Join(", ", primaryKeys));

                bRes = transaction.TransactionalNonQuery(query);
            }

            return bRes;
        }

        private bool CreateColumn(string companyId, TELVORIA transaction, JALDEDORColumn column)
        {
            bool bRes;

            // The type description includes NOT NULL and DEFAULT. A Text column NAME of length 10
            // on table T01 gives "ALTER TABLE T01 ADD NAME CHAR(10)" on SQL Server.
            string qCommand = String.Format(
                "ALTER TABLE {0}{1} ADD {2} {3}",
                m_tableName,
                companyId,
                column.Name,
                GetDataTypeDescription(transaction, column));

            // The column's before hook runs ahead of the ALTER statement.
            if (column.BeforeUpdateMethod != null)
            {
                bRes = column.BeforeUpdateMethod(companyId, transaction);
            }

            bRes = transaction.TransactionalNonQuery(qCommand);

            // The after hook runs only when the ALTER succeeded, so it can rely on the new column
            // being present.
            if (column.AfterUpdateMethod != null)
            {
                if (bRes)
                {
                    bRes = column.AfterUpdateMethod(companyId, transaction);
                }
            }

            return bRes;
        }

        private bool HandleObsoleteColumn(string companyId, TELVORIA transaction, JALDEDORColumn column)
        {
            bool bRes = true;

            // The column is not dropped when another column of this table names it as
            // SubtitutedField with this table as SubtitutedTable, or when it names a substituted
            // field itself; in those cases its data is carried by a rename or move.
            if (m_columns.Count(x => x.SubtitutedField == column.Name && x.SubtitutedTable == m_tableName) == 0 &&
                string.IsNullOrEmpty(column.SubtitutedField))
            {
                FieldExists fRes = transaction.TransactionFieldExits(m_tableName + companyId, column.Name);

                // A database error gives false. A column missing from the table gives true without
                // sending a drop.
                bRes = (fRes != FieldExists.DbError);

                if (fRes == FieldExists.FieldExits)
                {
                    bRes = DropColumn(companyId, transaction, column);
                }
            }

            return bRes;
        }

        private bool MoveColumnToTable(string companyId, TELVORIA transaction, JALDEDORColumn column)
        {
            // Only CreateColumn runs, with its before and after hooks; this method sends no other
            // statement.
            bool bRes = CreateColumn(companyId, transaction, column);
            return bRes;
        }

        private bool RenameColumn(string companyId, TELVORIA transaction, JALDEDORColumn column)
        {
            // The rename comes first and the type change follows only if the rename succeeded,
            // since the type change addresses the column by its new name.
            bool bRes = ChangeColumnName(companyId, transaction, column);
            if (bRes)
            {
                bRes = ChangeColumnType(companyId, transaction, column);
            }
            return bRes;
        }

        private bool ChangeColumnName(string companyId, TELVORIA transaction, JALDEDORColumn column)
        {
            // When the name does not change only the type does, so no rename is sent. On MySQL the
            // CHANGE statement is still sent because it also sets the type.
            if ((column.SubtitutedField == column.Name) && (transaction.CurrentServer != ServerType.MySql))
            {
                return true;
            }

            string changeCommand;
            bool bRes;

            switch (transaction.CurrentServer)
            {
                case ServerType.SqlServer:
                    // sp_rename takes the old column as 'table.column', the new bare column name,
                    // and 'COLUMN' as the object type.
                    changeCommand = String.Format("sp_rename '{0}{1}.{2}', '{3}', 'COLUMN'", m_tableName, companyId, column.SubtitutedField, column.Name);
                    break;
                case ServerType.Oracle:
                case ServerType.Access:
                    changeCommand = String.Format("ALTER TABLE {0}{1} RENAME COLUMN {2} TO {3}", m_tableName, companyId, column.SubtitutedField, column.Name);
                    break;
                case ServerType.MySql:
                    // MySQL's CHANGE needs the full new definition, so it renames and retypes the
                    // column in one statement.
                    changeCommand = String.Format("ALTER TABLE {0}{1} CHANGE {2} {3} {4}",
                        m_tableName, companyId, column.SubtitutedField, column.Name,
                        GetDataTypeDescription(transaction, column));
                    break;
                default:
                    // SQLite and any other server type throw NotSupportedException.
                    throw (new System.NotSupportedException("Database engine not supported"));
            }

            bRes = transaction.TransactionalNonQuery(changeCommand);

            return bRes;
        }

        private string GetOracleColumnTypeFromDatabase(TELVORIA transaction, string tablename, string companyId, string column)
        {
            string sQuery;
            TELVORIA reader;
            string columnType;
            // Reads through a separate TELVORIA built from the same database settings id, so the
            // caller's transaction reader is not used.
            reader = TELVORIAProvider.GetTELVORIA(transaction.DatabaseSettings.Id);
            columnType = String.Empty;
            // Oracle's dictionary stores unquoted names in upper case, which is why both names are
            // upper-cased.
            sQuery = String.Format("SELECT data_type, data_length FROM user_tab_columns WHERE table_name = '{0}' AND column_name = '{1}'", (tablename + companyId).ToUpper(), column.ToUpper());
            reader.Query(sQuery);
            if (reader.Read())
            {
                // Builds a type such as "CHAR(20)" from data_type and data_length. When no row
                // matches, the result is String.Empty.
                columnType = String.Format("{0}({1})", reader.GetString("data_type"), reader.GetDecimal("data_length").ToString());
            }
            reader.CloseReader();

            return columnType;
        }

        private string GetOracleColumnTypeChangeFunction(string tableName, string companyId, string column, string newColumnType)
        {
            string funcName;

            // Picks the conversion used to copy Aux back: "NUMBER(5) NOT NULL" gives TO_NUMBER,
            // and "CHAR(20)" gives TO_CHAR.
            if (newColumnType.Contains("NUMBER"))
            {
                funcName = "TO_NUMBER";
            }
            else
            {
                funcName = "TO_CHAR";
            }

            return funcName;
        }

        private bool ChangeColumnType(string companyId, TELVORIA transaction, JALDEDORColumn column)
        {
            string changeCommand;
            bool bRes = true;

            // The before hook runs ahead of any server-specific statement.
            if (column.BeforeUpdateMethod != null)
            {
                bRes = column.BeforeUpdateMethod(companyId, transaction);
            }

            switch (transaction.CurrentServer)
            {
                case ServerType.SqlServer:
                case ServerType.Access:
                    // SQL Server refuses ALTER COLUMN while a default constraint is bound to the
                    // column, so those constraints are dropped first. For Access,
                    // DeleteConstraints returns true without doing anything.
                    bRes = DeleteConstraints(companyId, transaction, column);
                    changeCommand = String.Format("ALTER TABLE {0}{1} ALTER COLUMN {2} {3}", m_tableName, companyId, column.Name, GetDataTypeDescription(transaction, column));
                    break;
                case ServerType.Oracle:
                    // Oracle allows a column's data type to change only when the column holds no
                    // values. The values are therefore parked in Aux, the column is emptied ('' is
                    // NULL in Oracle), retyped, and refilled through a conversion function.
                    string newTypeDesc = GetDataTypeDescription(transaction, column);
                    string tableName = m_tableName + companyId;
                    // Aux gets the type currently stored in the database, so the copy keeps the
                    // values unchanged.
                    changeCommand = String.Format("ALTER TABLE {0} ADD Aux {1}", tableName, GetOracleColumnTypeFromDatabase(transaction, m_tableName, companyId, column.Name));
                    bRes = transaction.TransactionalNonQuery(changeCommand);
                    if (bRes)
                    {
                        changeCommand = String.Format("UPDATE {0} SET Aux = {1}", tableName, column.Name);
                        bRes = transaction.TransactionalNonQuery(changeCommand);
                    }
                    if (bRes)
                    {
                        changeCommand = String.Format("UPDATE {0} SET {1} = ''", tableName, column.Name);
                        bRes = transaction.TransactionalNonQuery(changeCommand);
                    }
                    if (bRes)
                    {
                        changeCommand = String.Format("ALTER TABLE {0} MODIFY {1} {2}", tableName, column.Name, newTypeDesc);
                        bRes = transaction.TransactionalNonQuery(changeCommand);
                    }
                    if (bRes)
                    {
                        // Copies the parked values back, converted to the new type with TO_NUMBER
                        // or TO_CHAR.
                        changeCommand = String.Format("UPDATE {0} SET {1} = {2}(Aux)", tableName, column.Name, GetOracleColumnTypeChangeFunction(m_tableName, companyId, column.Name, newTypeDesc));
                        bRes = transaction.TransactionalNonQuery(changeCommand);
                    }
                    if (bRes)
                    {
                        // The drop of Aux is not run here. It becomes the command executed below,
                        // before the after-hook.
                        changeCommand = String.Format("ALTER TABLE {0} DROP (Aux)", tableName);
                    }
                    break;
                case ServerType.MySql:
                    // MySQL's type was already changed by the CHANGE statement in
                    // ChangeColumnName, so only the after hook runs here.
                    if (column.AfterUpdateMethod != null)
                    {
                        return column.AfterUpdateMethod(companyId, transaction);
                    }
                    else
                    {
                        return true;
                    }
                default:
                    // SQLite and any other server type throw NotSupportedException.
                    throw (new System.NotSupportedException("Database engine not supported"));
            }

            if (bRes)
            {
                // Sends the final statement, which is ALTER COLUMN on SQL Server and Access or the
                // drop of Aux on Oracle, and then runs the after hook if that succeeded.
                bRes = transaction.TransactionalNonQuery(changeCommand);

                if (bRes && column.AfterUpdateMethod != null)
                {
                    bRes = column.AfterUpdateMethod(companyId, transaction);
                }
            }

            return bRes;
        }

        private bool DeleteConstraints(string companyId, TELVORIA transaction, JALDEDORColumn column)
        {
            // Only SQL Server binds default constraints this way; other servers return true with
            // nothing sent.
            if (transaction.CurrentServer != ServerType.SqlServer)
            {
                return true;
            }

            bool bRes;
            List<string> constraints = new List<string>();

            // Finds default constraints (xtype 'd') whose object id is the column's cdefault, in
            // the table named by the base name plus companyId.
            string query = String.Format(
                "select o.name from sysobjects o inner join syscolumns c on o.id = c.cdefault " +
                "inner join sysobjects t on c.id = t.id where o.xtype = 'd' and c.name = '{0}' and t.name = '{1}{2}'",
                column.Name,
                m_tableName,
                companyId);

            transaction.Query(query, true);

            // The drop statements are collected while reading and sent only after CloseReader,
            // because the same transaction object carries both the reader and the non-queries.
            while (transaction.Read())
            {
                constraints.Add(String.Format("ALTER TABLE {0}{1} DROP CONSTRAINT {2}", m_tableName, companyId, transaction.GetString("name")));
            }

            transaction.CloseReader();

            // An error during the lookup stops the method before any constraint is dropped.
            bRes = !transaction.HasErrors;

            for (int i = 0; (bRes) && (i < constraints.Count); i++)
            {
                query = constraints[i];
                bRes = transaction.TransactionalNonQuery(query);
            }

            return bRes;
        }

        private bool DropColumn(string companyId, TELVORIA transaction, JALDEDORColumn column)
        {
            // Default constraints are removed first, then DROP COLUMN is sent only if that
            // succeeded.
            bool bRes = DeleteConstraints(companyId, transaction, column);

            if (bRes)
            {
                string dropCommand = String.Format("ALTER TABLE {0}{1} DROP COLUMN {2}", m_tableName, companyId, column.Name);
                bRes = transaction.TransactionalNonQuery(dropCommand);
            }

            return bRes;
        }

        private bool MustRebuildPrimaryKey(double curVersion)
        {
            // Compares columns added after curVersion with columns obsoleted after curVersion,
            // counting those that have any index.
            IEnumerable<JALDEDORColumn> activeColumns = m_columns.Where(column => (column.Version > curVersion && !column.IsObsolete));
            JALDEDORColumn[] obsoleteColumns = m_columns.Where(column => column.IsObsolete && column.ObsoletedInVersion > curVersion).ToArray();

            int activeIndexesNumber = activeColumns.Count(x => x.AnyIndex);
            int obsoleteIndexesNumber = obsoleteColumns.Count(x => x.AnyIndex);

            // Because && binds tighter than ||, the condition is true whenever either count is
            // above zero. One obsoleted indexed column and no new index columns gives true; no
            // indexed column on either side gives false, and both the drop and the rebuild are
            // skipped.
            if (activeIndexesNumber <= 0 && 
                obsoleteIndexesNumber > 0 || 
                activeIndexesNumber > 0)
            {
                return true;
            }

            return false;
        }

        private bool CreateIndexes(string companyId, IEnumerable<JALDEDORColumn> activeColumns, TELVORIA transaction)
        {
            bool bRes = true;

            // Collects every index name used by the given columns, merging the per-column lists
            // without repeats in first-seen order.
            List<string>[] indexesArray = activeColumns.Where(column => column.IsIndex).Select(column => column.Indexes).Distinct().ToArray();

            List<string> indices = new List<string>();

            for (int i = 0; i < indexesArray.Length; i++)
            {
                for (int j = 0; j < indexesArray[i].Count; j++)
                {
                    if (!indices.Contains(indexesArray[i][j]))
                    {
                        indices.Add(indexesArray[i][j]);
                    }
                }
            }

            for (int i = 0; (bRes) && (i < indices.Count); i++)
            {
                // Column membership is taken from activeColumns, so a version build leaves out a
                // later column that shares an index name.
                string[] columnsNames = activeColumns.Where(column => column.IsIndex && (column.Indexes.Contains(indices[i]))).Select(column => column.Name).ToArray();
                // Each index takes its columns in activeColumns order. If A is in IX1 and B is in
                // IX1 and IX2, IX1 is built on (A,B) and IX2 on (B).
                bRes = CreateIndex(companyId, indices[i], columnsNames, transaction);
            }

            return bRes;
        }

        /// <summary>
        /// Crea un indice para la tabla
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="indexName"></param>
        /// <param name="columName"></param>
        /// <returns></returns>
        public bool CreateIndex(string companyId, string indexName, string[] columName, TELVORIA transaction)
        {
            bool bRes;

            // The index name also gets the company id: index "IX1", company "01" and table "T"
            // give "CREATE INDEX IX101 ON T01(A,B)".
            string qCommand = "CREATE INDEX " + indexName + companyId + " ON " + m_tableName + companyId + "(" + String.Join(",", columName) + ")";

            bRes = transaction.TransactionalNonQuery(qCommand);

            return bRes;
        }

        /// <summary>
        /// Borra un indice.
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public bool DropIndex(string companyId, string indexName, TELVORIA transaction)
        {
            // Only SQL Server drops indexes here; other servers return true with no statement
            // sent.
            if (transaction.CurrentServer != ServerType.SqlServer)
            {
                return true;
            }

            bool bRes;

            // Uses SQL Server's form DROP INDEX name ON table, with the company id appended to
            // both names.
            string qCommand = "DROP INDEX " + indexName + companyId + " ON " + m_tableName + companyId;

            bRes = transaction.TransactionalNonQuery(qCommand);

            return bRes;
        }

        /// <summary>
        /// Borra una tabla entera.
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public bool DropTable(string companyId, TELVORIA transaction)
        {
            bool bRes = true;

            // A missing table gives true with nothing sent.
            if (transaction.TransactionTableExists(m_tableName + companyId))
            {
                bRes = transaction.TransactionalNonQuery("DROP TABLE " + m_tableName + companyId);

                // Takes every autonumeric column, obsolete ones included, so that each Oracle
                // sequence created for this table is dropped. This runs only if the DROP TABLE
                // succeeded and stops at the first failure.
                string[] AutonumericColumns = m_columns.Where(column => column.DataType == DbType.Autonumeric).Select(column => column.Name).ToArray();

                for (int i = 0; (bRes) && (i < AutonumericColumns.Length); i++)
                {
                    bRes = DropSequences(transaction, AutonumericColumns[i], companyId);
                }
            }

            return bRes;
        }

        private bool DropSequences(TELVORIA transaction, string columnName, string companyId)
        {
            if (transaction.CurrentServer != ServerType.Oracle)
            {
                return true;
            }

            // The sequence name is built the same way as in CreateSequences, so it matches the
            // sequence created there.
            bool bRes = transaction.TransactionalNonQuery("DROP SEQUENCE " + GetSequenceName(columnName, companyId));

            return bRes;
        }

        private string GetSequenceName(string columnName, string companyId)
        {
            return String.Format(sequenceNameTemplate, m_ShortTableName, columnName, companyId);
        }

        private string GetTriggerName(string columnName, string companyId)
        {
            return String.Format(triggerNameTemplate, m_ShortTableName, columnName, companyId);
        }

        #endregion metodos

        #region propiedades

        /// <summary>
        /// Columnas de la tabla. Cada columna indica su version de inicio y su version de final
        /// </summary>
        public List<JALDEDORColumn> Columns
        {
            get { return m_columns; }
            set { m_columns = value; }
        }

        /// <summary>
        /// Columnas de la tabla para la primera version
        /// </summary>
        public List<JALDEDORColumn> DefaultColumns
        {
            // Only columns whose Version is exactly 1 are returned.
            get { return m_columns.FindAll(x => x.Version == 1); }
        }

        /// <summary>
        /// Devuelvo el metodo al que le voy a decir que inserte todos los datos necesarios.
        /// </summary>
        public NSInsertDefaults InsertDefaultsMethod
        {
            get { return m_insertDefaultsMethod; }
            set { m_insertDefaultsMethod = value; }
        }

        /// <summary>
        /// Devuelvo el metodo al que le voy a decir que inserte todos los datos necesarios.
        /// </summary>
        public NSInsertDefaults InsertUpdateMethod
        {
            get { return m_insertUpdateMethod; }
            set { m_insertUpdateMethod = value; }
        }

        /// <summary>
        /// Obtiene la ultima version en la que tiene columnas esta tabla.
        /// </summary>
        public double CurrentVersion
        {
            get
            {
                // Takes the later of Version and ObsoletedInVersion for each column, then the
                // highest of those, and compares it with the newest name version or
                // CreationVersion. Columns at 1 and 3, one of them obsoleted in 5, with names at 1
                // and 4, give 5. Enumerable.Max throws on an empty column list.
                double lastColumnVersion = m_columns.Max(item => (item.Version > item.ObsoletedInVersion)? item.Version : item.ObsoletedInVersion);
                double nameVersion;
                if (m_tableNames != null)
                {
                    nameVersion = m_tableNames.Max(item => item.Version);
                }
                else
                {
                    nameVersion = CreationVersion;
                }

                if (lastColumnVersion > nameVersion)
                {
                    return lastColumnVersion;
                }
                else
                {
                    return nameVersion;
                }
            }
        }

        public double NameVersion
        {
            get
            {
                // Gives the newest name entry's version, or the earliest column version when there
                // is no name history.
                double nameVersion = CreationVersion;
                if (m_tableNames != null)
                {
                    nameVersion = m_tableNames.Max(item => item.Version);
                }
                return nameVersion;
            }
        }

        public double CreationVersion
        {
            get
            {
                // Gives the lowest Version among the columns: columns at 1 and 3 give 1. An empty
                // list throws, as in CurrentVersion.
                double creationVersion = m_columns.Min(item => item.Version);
                return creationVersion;
            }
        }

        /// <summary>
        /// Devuelve el nombre de la tabla.
        /// </summary>
        public String TableName
        {
            // Every statement builds its physical name from this value plus the company id, so
            // changing it redirects all later SQL to another table.
            get { return m_tableName; }
            set { m_tableName = value; }
        }

        public Boolean IsObsolete
        {
            get { return m_IsObsolete; }
        }

        public double ObsoletedInVersion
        {
            get { return m_ObsoletedInVersion; }
        }

        #endregion propiedades
    }
}
