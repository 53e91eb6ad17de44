/*
 * Defines the abstract database access point TELVORIA and the static registry and factory
 * TELVORIAProvider. Concrete providers implement the queries, the forward-only reader and the
 * transactional operations. The base class builds portable helpers on top of those members:
 * checking whether a field exists, reading Oracle numeric separators and checking whether a table
 * exists. Reads follow the pattern Query, then Read and the Get methods, then CloseReader, and
 * failures show up in HasErrors rather than as exceptions. TELVORIAProvider holds DbSettings keyed
 * by Id under a reader-writer lock and creates providers only for SqlServer and SQLite.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Threading;
using Utils;

namespace BD
{
    /// <summary>
    /// Supplies the settings that LoadTELVORIA registers; returning null registers nothing.
    /// </summary>
    public delegate IEnumerable<DbSettings> LoadSettings();

    public abstract class TELVORIA : IDisposable
    {
        public string DefaultKey = "Codigo";
        /// <summary>
        /// Chooses the SQL dialect in GetNumericSeparators and TransactionTableExists; this class
        /// only reads it.
        /// </summary>
        public ServerType CurrentServer;

        /// <summary>
        /// Backing store for HasErrors; the helpers below check it right after a Query to detect
        /// failure.
        /// </summary>
        bool m_hasErrors;
        public ExtendedError Err;
        internal string m_companyId;
        #region Abstract properties

        public abstract bool HasRows { get; }
        public abstract int FieldCount { get; }

        #endregion

        public DbDataReader m_dr;

        protected DbSettings m_dbSettings;

        #region Abstract methods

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
        public abstract TELVORIA Previous(string table, string idField, string idValue, string constantKey, string constantValue);
        public abstract TELVORIA PreviousReport(string table, string idField, string idValue, string idType);
        public abstract TELVORIA Next(string table, string id);
        public abstract TELVORIA Next(string table, string idField, string idValue);
        public abstract TELVORIA Next(string table, string idField, string idValue, string constantKey, string constantValue);
        public abstract TELVORIA NextReport(string table, string idField, string idValue, string idType);
        public abstract bool DatabaseExists(string name);
        public abstract bool PictureBoxToBD(Image image, string table, string field, string condition);
        public abstract bool SaveNewFaceToBD(string table, string[] fields, string[] data, byte[] photo);
        public abstract bool ModifyFaceInDB(string table, string field, string condition, byte[] image);

        #region Abstract for GetData

        public abstract void Query(string query, bool useTransaction);

        /// <summary>
        /// Non-transactional form of Query.
        /// </summary>
        public void Query(string query)
        {
            Query(query, false);
          
        }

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

        /// <summary>
        /// Runs SELECT * on the table inside the transaction and compares each column name with the
        /// field name using ToUpper, so the match ignores case. The loop stops at the first match.
        /// The reader is closed on every path, including the DbError return when the query fails.
        /// </summary>
        public FieldExists TransactionFieldExits(string table, string field)
        {
            FieldExists exists = FieldExists.FieldNotExists;
            Query("SELECT * FROM " + table, true);
            if (HasErrors)
            {
                CloseReader();
                return FieldExists.DbError;
            }
            for (int i = 0;
                 exists == FieldExists.FieldNotExists && i < (FieldCount);
                 i++)
            {
                if (GetFieldName(i).ToUpper() == field.ToUpper()) exists = FieldExists.FieldExits;
            }
            CloseReader();
            return exists;
        }
        #endregion

        public abstract void CloseTransaction();
        public abstract bool TransactionalNonQuery(string query);
        public abstract long TransactionScalar(string query);
        public abstract bool CommitTransaction();
        public abstract bool RollbackTransaction();
        public abstract bool TransactionDelete(string table);
        public abstract bool TransactionDelete(string table, string condition);
        public abstract bool TransactionalPictureBoxToBD(Image image, string table, string field, string condition);
        public abstract long GetLong(string column);
        public abstract long GetLong(string Column, int Default);
        /// <summary>
        /// Starts with "." and ",", and only Oracle queries NLS_NUMERIC_CHARACTERS, whose first
        /// character is the decimal mark and whose second is the group mark. For example ",." gives
        /// decimal "," and thousands ".". For other servers no query runs, so the result just
        /// reflects the HasErrors value already held.
        /// </summary>
        public bool GetNumericSeparators(out string decimalSeparator, out string thousandSeparator)
        {
            string cqSql = string.Empty;
            decimalSeparator = ".";
            thousandSeparator = ",";
            if (CurrentServer == ServerType.Oracle)
            {
                string cSql = "SELECT * FROM nls_session_parameters WHERE parameter = 'NLS_NUMERIC_CHARACTERS'";
                Query(cSql);
                if (Read())
                {
                    cqSql = GetString("VALUE");
                    decimalSeparator = cqSql[0].ToString();
                    thousandSeparator = cqSql[1].ToString();
                }
                CloseReader();
            }
            return !HasErrors;
        }
        public abstract IDbConnection TransactionalConnection { get; set; }

        /// <summary>
        /// Replaces the "[c]" placeholder with m_companyId, so "[c]_Users" with company "01"
        /// becomes "01_Users". Quotes are doubled only for the string-literal forms. Each engine
        /// uses its own catalog or command. Because lExists starts true, a server type with no case
        /// here reports true.
        /// </summary>
        public bool TransactionTableExists(string tableName)
        {
            bool lExists = true;

            tableName = tableName.Replace("[c]", m_companyId);
            string quotedName = tableName.Replace("'", "''");

            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    lExists = TransactionScalar("SELECT count(name) FROM sysobjects WHERE xtype = 'U' AND name='" + quotedName + "'") > 0;
                    break;
                case ServerType.MySql:
                    Query("SHOW TABLES LIKE '" + quotedName + "'", true);
                    lExists = HasRows;
                    CloseReader();
                    break;
                case ServerType.Access:
                    // Access has no catalog query here, so existence is inferred from whether a
                    // SELECT on the unquoted identifier succeeds.
                    Query("SELECT TOP 1 * FROM " + tableName, true);
                    lExists = !HasErrors;
                    CloseReader();
                    break;
                case ServerType.Oracle:
                    lExists = TransactionScalar("SELECT COUNT(*) FROM ALL_TABLES WHERE TABLE_NAME = '" + quotedName + "'") > 0;
                    break;
                case ServerType.SQLite:
                    lExists = TransactionScalar("SELECT count(name) FROM sqlite_master WHERE type='table' AND name='" + quotedName + "'") > 0;
                    break;
            }

            return lExists;
        }

        #endregion

        #region Public Properties

        public bool HasErrors
        {
            get { return m_hasErrors; }
            set { m_hasErrors = value; }
        }

    
        public string CompanyId { get { return m_dbSettings.CompanyId; } }

        public DbSettings DatabaseSettings
        {
            get { return m_dbSettings; }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Closes any open reader before ending the transaction.
        /// </summary>
        public void Dispose()
        {
            CloseReader();
            CloseTransaction();
        }

        #endregion
    }

    /// <summary>
    /// Process-wide registry of DbSettings by Id, plus a factory that turns settings into a
    /// concrete TELVORIA.
    /// </summary>
    public class TELVORIAProvider
    {
        /// <summary>
        /// Shared by all threads; it is only read or changed while holding m_semaphore.
        /// </summary>
        static Dictionary<string, DbSettings> m_databases = new Dictionary<string, DbSettings>();

        /// <summary>
        /// Lets many lookups run together while adding or removing an entry takes exclusive access.
        /// </summary>
        static ReaderWriterLockSlim m_semaphore = new ReaderWriterLockSlim();

        #region Public properties

        /// <summary>
        /// Returns a list copied under the read lock, so callers can enumerate it while other
        /// threads change the registry.
        /// </summary>
        public static IEnumerable<DbSettings> DbSettings
        {
            get
            {
                m_semaphore.EnterReadLock();

                IEnumerable<DbSettings> results = m_databases.Values.ToList();

                m_semaphore.ExitReadLock();

                return results;
            }
        }

        #endregion

        /// <summary>
        /// Lookup and construction both happen under the read lock. An unknown Id, or a server type
        /// other than SqlServer and SQLite, gives null. A null Id makes TryGetValue throw
        /// ArgumentNullException, which the catch turns into null, as it does any constructor
        /// exception.
        /// </summary>
        public static TELVORIA GetTELVORIA(string dbId)
        {
            DbSettings dbSettings;

            TELVORIA dataPoint = null;

            m_semaphore.EnterReadLock();

            try
            {
                if (m_databases.TryGetValue(dbId, out dbSettings))
                    switch (dbSettings.DbServerType)
                    {
                        case ServerType.SqlServer:
                            dataPoint = new NSSQLServer(dbSettings);
                            break;
                        case ServerType.SQLite:
                            dataPoint = new NSSQLite(dbSettings);
                            break;
                    }
            }
            catch
            {
                dataPoint = null;
            }
            m_semaphore.ExitReadLock();

            return dataPoint;
        }

        /// <summary>
        /// Skips the registry and the lock. The settings must not be null, and exceptions from the
        /// provider constructor reach the caller.
        /// </summary>
        public static TELVORIA GetTELVORIA(DbSettings settings)
        {
            TELVORIA dataPoint = null;

            switch (settings.DbServerType)
            {
                case ServerType.SqlServer:
                    dataPoint = new NSSQLServer(settings);
                    break;
                case ServerType.SQLite:
                    dataPoint = new NSSQLite(settings);
                    break;
                    
            }

            return dataPoint;
        }

        /// <summary>
        /// Null settings, or settings with a null or empty Id, are ignored. The indexer assignment
        /// replaces any entry already stored under the same Id.
        /// </summary>
        public static void AddTELVORIAConfig(DbSettings settings)
        {
            if (settings == null ||
                string.IsNullOrEmpty(settings.Id))
                return;

            m_semaphore.EnterWriteLock();

            m_databases[settings.Id] = settings;

            m_semaphore.ExitWriteLock();
        }

        /// <summary>
        /// A null delegate or a null result counts as success. An exception from the delegate or
        /// during enumeration returns false, but items added before it stay registered.
        /// </summary>
        public static bool LoadTELVORIA(LoadSettings delegateMethod)
        {
            bool lSucess = true;

            if (delegateMethod != null)
            {
                try
                {
                    IEnumerable<DbSettings> settings = delegateMethod.Invoke();

                    if (settings != null)
                    {
                        // Load all the TELVORIA settings to memory
                        foreach (var item in settings)
                        {
                            AddTELVORIAConfig(item);
                        }
                    }
                   
                }
                catch (Exception)
                {
                    lSucess = false;
                }
            }

            return lSucess;
        }

        /// <summary>
        /// Returns false when the Id is not registered, and also when a null Id makes Remove throw.
        /// </summary>
        public static bool DeleteTELVORIA(string dbId)
        {
            m_semaphore.EnterWriteLock();

            bool result;

            try
            {
                result = m_databases.Remove(dbId);
            }
            catch
            {
                result = false;
            }
            m_semaphore.ExitWriteLock();

            return result;
        }

        /// <summary>
        /// Returns null when no settings are registered under the Id.
        /// </summary>
        public static DbSettings GetDbSettings(string dbId)
        {
            m_semaphore.EnterReadLock();

            DbSettings result;

            m_databases.TryGetValue(dbId, out result);

            m_semaphore.ExitReadLock();

            return result;
        }
    }
}
