/*
 * Defines an abstract database access base whose query, save, delete, record navigation, image
 * storage and value reading members are supplied by subclasses. Callers run Query, either plain or
 * inside a transaction, advance rows with Read, pull column values through the Get methods, then
 * call CloseReader. Transactional variants end with CommitTransaction or RollbackTransaction. A
 * few helpers are written here on top of the abstract members: checking whether a column or table
 * exists, and reading Oracle numeric separators. Each helper picks its SQL by CurrentServer, and
 * some of them judge success from HasErrors after a call.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;

namespace BD
{
    public abstract class TELVORIA : IDisposable
    {
        #region Public Fields

        /// <summary>
        /// Chooses the SQL dialect in GetNumericSeparators and TransactionTableExists; only Oracle
        /// triggers a separator query.
        /// </summary>
        public ServerType CurrentServer;

        public string DefaultKey = "Codigo";

        public DbDataReader m_dr;

        #endregion Public Fields

        #region Protected Fields

        /// <summary>
        /// Starts at Snapshot and can be replaced through TransactionIsolationLevel.
        /// </summary>
        protected IsolationLevel m_transactionIsolationLevel = IsolationLevel.Snapshot;

        protected DbSettings m_dbSettings;

        #endregion Protected Fields

        #region Private Fields

        /// <summary>
        /// The helpers in this class only read this flag through HasErrors; nothing here sets or
        /// clears it.
        /// </summary>
        private bool m_hasErrors;

        #endregion Private Fields

        #region Public Properties

        public bool HasErrors
        {
            get => m_hasErrors;
            set => m_hasErrors = value;
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Reads straight from m_dbSettings, so it throws NullReferenceException while m_dbSettings
        /// is null.
        /// </summary>
        public string CompanyId
        {
            get { return m_dbSettings.CompanyId; }
        }

        public CommonData.ErrorCodes.ExtendedError Err;

        /// <summary>
        /// Kept apart from CompanyId; TransactionTableExists substitutes it for the "[c]"
        /// placeholder in table names.
        /// </summary>
        internal string m_companyId;

        public DbSettings DatabaseSettings
        {
            get { return m_dbSettings; }
        }

        public abstract bool NonQuery(string query);

        public abstract bool TestConnection();

        public abstract bool CreateDatabase(string databaseName);

        public abstract long Scalar(string query);

        public abstract bool Save(string table, string[] columns, string[] values);

        public abstract bool Save(string table, string[] columns, string[] values, string key);

        public abstract bool Delete(string table);

        public abstract bool Delete(string table, string condition);

        public abstract TELVORIA Previous(string table, string id);

        public abstract TELVORIA Previous(string table, string idField, string idValue);

        public abstract TELVORIA Previous(string table, string idField, string idValue, string constantKey,
        string constantValue);

        public abstract TELVORIA PreviousReport(string table, string idField, string idValue, string idType);

        public abstract TELVORIA Next(string table, string id);

        public abstract TELVORIA Next(string table, string idField, string idValue);

        public abstract TELVORIA Next(string table, string idField, string idValue, string constantKey, string constantValue);

        public abstract TELVORIA NextReport(string table, string idField, string idValue, string idType);

        public abstract bool DatabaseExists(string name);

        public abstract bool PictureBoxToBD(Image image, string table, string field, string condition);

        public abstract bool SaveNewFaceToBD(string table, string[] fields, string[] data, byte[] photo);

        public abstract bool ModifyFaceInDB(string table, string field, string condition, byte[] image);

        /// <summary>
        /// Plain shorthand that runs the query outside any transaction.
        /// </summary>
        public void Query(string query)
        {
            Query(query, false);
        }

        public abstract void Query(string query, bool useTransaction);

        public abstract object GetData(string Column);

        public abstract object GetData(string Column, object Default);

        public abstract string GetString(string Column);

        public abstract string GetString(string Column, string Default);

        public abstract int GetInt(string Column);

        public abstract int GetInt(string Column, int Default);

        public abstract decimal GetDecimal(string Column);

        public abstract decimal GetDecimal(string Column, decimal Default);

        public abstract bool GetBool(string Column);

        public abstract bool GetBool(string Column, bool Default);

        public abstract Image GetFoto(string column);

        public abstract bool Read();

        public abstract void CloseReader();

        public abstract bool TransactionSave(string table, string[] columns, string[] values);

        public abstract bool TransactionSave(string table, string[] columns, string[] values, string key);

        public abstract string GetFieldName(int i);

        public abstract void CloseTransaction();

        public abstract bool TransactionalNonQuery(string query);

        public abstract long TransactionScalar(string query);

        public abstract bool CommitTransaction();

        public abstract bool RollbackTransaction();

        public abstract bool TransactionDelete(string table);

        public abstract bool TransactionDelete(string table, string condition);

        public abstract bool TransactionalPictureBoxToBD(Image image, string table, string field, string condition);

        /// <summary>
        /// Runs SELECT * on the table inside the transaction and compares each column name with
        /// field after ToUpper on both, so matching ignores case. For example, with columns Id and
        /// Nombre, the field "nombre" matches at index 1. If the query leaves HasErrors set, the
        /// reader is closed and DbError is returned. Otherwise the reader is closed after the scan.
        /// </summary>
        public FieldExists TransactionFieldExits(string table, string field)
        {
            FieldExists toReturn = FieldExists.FieldNotExists;
            Query("SELECT * FROM " + table, true);
            if (HasErrors)
            {
                CloseReader();
                return FieldExists.DbError;
            }
            // The loop stops as soon as a match is found, so the remaining columns are not read.
            for (int iCol = 0; (toReturn != FieldExists.FieldExits) && (iCol < FieldCount); iCol++)
            {
                if (GetFieldName(iCol).ToUpper() == field.ToUpper())
                {
                    toReturn = FieldExists.FieldExits;
                }
            }
            CloseReader();
            return toReturn;
        }

        public abstract long GetLong(string column);

        public abstract long GetLong(string Column, int Default);

        /// <summary>
        /// Starts from "." and "," and only changes them for Oracle. There, the first character of
        /// NLS_NUMERIC_CHARACTERS is the decimal separator and the second is the thousands
        /// separator, so ",." gives decimal "," and thousands ".". The result is !HasErrors, so for
        /// other servers it reports whatever HasErrors already holds.
        /// </summary>
        public bool GetNumericSeparators(out string decimalSeparator, out string thousandSeparator)
        {
            string separators = string.Empty;
            decimalSeparator = ".";
            thousandSeparator = ",";
            if (CurrentServer == ServerType.Oracle)
            {
                string sql = "SELECT * FROM nls_session_parameters WHERE parameter = 'NLS_NUMERIC_CHARACTERS'";
                Query(sql);
                if (Read())
                {
                    separators = GetString("VALUE");
                    decimalSeparator = separators[0].ToString();
                    thousandSeparator = separators[1].ToString();
                }
                CloseReader();
            }
            return !HasErrors;
        }

        public bool TransactionTableExists(string tableName)
        {
            // Stays true for any server type not handled by the switch.
            bool toReturn = true;
            // Expands the company placeholder first; with m_companyId "01", "[c]Clientes" becomes
            // "01Clientes".
            tableName = tableName.Replace("[c]", m_companyId);
            // Doubling single quotes lets the name sit inside a quoted SQL literal. Access below
            // uses the unescaped name because there it is an identifier, not a literal.
            string tableLiteral = tableName.Replace("'", "''");
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    toReturn = TransactionScalar("SELECT count(name) FROM sysobjects WHERE xtype = 'U' AND name='" + tableLiteral + "'") > 0;
                    break;

                case ServerType.MySql:
                    // LIKE treats _ and % in the name as wildcards, so the pattern can match
                    // tables other than the exact name.
                    Query("SHOW TABLES LIKE '" + tableLiteral + "'", true);
                    toReturn = HasRows;
                    CloseReader();
                    break;

                case ServerType.Access:
                    // For Access, existence is inferred from whether the query fails, not from a
                    // catalog lookup.
                    Query("SELECT TOP 1 * FROM " + tableName, true);
                    toReturn = !HasErrors;
                    CloseReader();
                    break;

                case ServerType.Oracle:
                    // ALL_TABLES holds unquoted names in upper case, so the literal is uppercased
                    // before the comparison.
                    toReturn = TransactionScalar("SELECT COUNT(*) FROM ALL_TABLES WHERE TABLE_NAME = '" + tableLiteral.ToUpper() + "'") > 0;
                    break;

                case ServerType.SQLite:
                    toReturn = TransactionScalar("SELECT count(name) FROM sqlite_master WHERE type='table' AND name='" + tableLiteral + "'") > 0;
                    break;
            }
            return toReturn;
        }

        public abstract bool ExecuteProcedure(string procedureName, string[] parameters);

        /// <summary>
        /// Closes the reader first and then the transaction.
        /// </summary>
        public void Dispose()
        {
            CloseReader();
            CloseTransaction();
        }

        #region String Grids

        /// <summary>
        /// TransactionTableExists reads this for MySQL before the reader is closed.
        /// </summary>
        public abstract bool HasRows { get; }
        /// <summary>
        /// TransactionFieldExits uses this as the upper bound of its column scan.
        /// </summary>
        public abstract int FieldCount { get; }

        #endregion String Grids

        #region IDBTransaction Members

        /// <summary>
        /// Subclasses supply the connection that the transactional members work against.
        /// </summary>
        public abstract IDbConnection TransactionalConnection { get; set; }

        public IsolationLevel TransactionIsolationLevel
        {
            get { return m_transactionIsolationLevel; }
            set { m_transactionIsolationLevel = value; }
        }

        #endregion IDBTransaction Members

        #endregion Public Methods
    }
}
