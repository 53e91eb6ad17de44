/*
 * Keeps a process-wide registry of DbSettings keyed by Id and builds TELVORIA instances from it.
 * The static dictionary is shared by all callers and guarded by a ReaderWriterLockSlim: lookups
 * take the read lock, while AddTELVORIAConfig and DeleteTELVORIA take the write lock. Settings
 * must be registered before GetTELVORIA can find them by id, and the concrete class is chosen from
 * their DbServerType. The overload taking DbSettings skips both the registry and the lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using DB.Exceptions;


namespace BD
{
    public class TELVORIAProvider
    {
        private const IsolationLevel DEFAULT_ISOLATIONLEVEL = IsolationLevel.Snapshot;
        /// <summary>
        /// Settings by Id; adding an existing Id replaces its entry.
        /// </summary>
        private static Dictionary<string, DbSettings> m_databases = new Dictionary<string, DbSettings>();
        private static ReaderWriterLockSlim m_semaphore = new ReaderWriterLockSlim();

        #region Public Properties

        /// <summary>
        /// Returns a copy made under the read lock, so callers can enumerate it while other threads
        /// add or remove entries.
        /// </summary>
        public static IEnumerable<DbSettings> DbSettings
        {
            get
            {
                m_semaphore.EnterReadLock();
                List<DbSettings> toReturn = m_databases.Values.ToList();
                m_semaphore.ExitReadLock();
                return toReturn;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Looks up the id under the read lock and creates a new instance for its server type on
        /// each call, applying the requested isolation level. An unknown id throws
        /// DBIDNotExistException, and the catch releases the read lock before rethrowing.
        /// </summary>
        public static TELVORIA GetTELVORIA(string dbId, IsolationLevel isolationLevel = DEFAULT_ISOLATIONLEVEL)
        {
            DbSettings settings;
            TELVORIA toReturn = null;
            try
            {
                m_semaphore.EnterReadLock();
                if (m_databases.TryGetValue(dbId, out settings))
                {
                    switch (settings.DbServerType)
                    {
                        case ServerType.SqlServer:
                            toReturn = new NSSQLServer(settings);
                            break;

                        case ServerType.MySql:
                            toReturn = new NSMySQL(settings);
                            break;

                        case ServerType.SQLite:
                            toReturn = new NSSQLite(settings);
                            break;

                        case ServerType.Access:
                            toReturn = new NSAccess(settings);
                            break;

                        case ServerType.Oracle:
                            toReturn = new NSOracle(settings);
                            break;
                    }
                }
                else
                {
                    throw new DBIDNotExistException("Database id not found", null);
                }
                toReturn.TransactionIsolationLevel = isolationLevel;
                m_semaphore.ExitReadLock();
            }
            catch
            {
                m_semaphore.ExitReadLock();
                throw;
            }
            return toReturn;
        }

        /// <summary>
        /// Builds an instance directly from the given settings without the registry. An unsupported
        /// server type throws, and the isolation level is always Snapshot.
        /// </summary>
        public static TELVORIA GetTELVORIA(DbSettings settings)
        {
            TELVORIA toReturn = null;
            switch (settings.DbServerType)
            {
                case ServerType.SqlServer:
                    toReturn = new NSSQLServer(settings);
                    break;

                case ServerType.SQLite:
                    toReturn = new NSSQLite(settings);
                    break;

                case ServerType.MySql:
                    toReturn = new NSMySQL(settings);
                    break;

                case ServerType.Access:
                    toReturn = new NSAccess(settings);
                    break;

                case ServerType.Oracle:
                    toReturn = new NSOracle(settings);
                    break;

                default:
                    throw new Exception("DBServer not supported, please, select a SQLServer instance instead.");
            }
            toReturn.TransactionIsolationLevel = IsolationLevel.Snapshot;
            return toReturn;
        }

        /// <summary>
        /// Null settings or an empty Id are ignored without error.
        /// </summary>
        public static void AddTELVORIAConfig(DbSettings settings)
        {
            if (settings != null && !string.IsNullOrEmpty(settings.Id))
            {
                m_semaphore.EnterWriteLock();
                m_databases[settings.Id] = settings;
                m_semaphore.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns false when the id is absent or when Remove throws, for example on a null id.
        /// </summary>
        public static bool DeleteTELVORIA(string dbId)
        {
            m_semaphore.EnterWriteLock();
            bool toReturn;
            try
            {
                toReturn = m_databases.Remove(dbId);
            }
            catch
            {
                toReturn = false;
            }
            m_semaphore.ExitWriteLock();
            return toReturn;
        }

        /// <summary>
        /// Returns null when the id is not registered, because TryGetValue sets the out value to
        /// its default.
        /// </summary>
        public static DbSettings GetDbSettings(string dbId)
        {
            m_semaphore.EnterReadLock();
            DbSettings toReturn;
            m_databases.TryGetValue(dbId, out toReturn);
            m_semaphore.ExitReadLock();
            return toReturn;
        }

        #endregion Public Methods
    }
}
