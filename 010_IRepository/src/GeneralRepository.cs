/*
 * Keeps an in-memory copy of one table's entities together with three queues of pending changes
 * (additions, updates, deletions), and writes those queues to the database on demand. GetContext
 * loads rows through GetDataFromDatabase and then overlays the queued changes. Add, Update, Delete
 * and DeleteWhere change the queues and the in-memory set at the same time, so Select, Find and
 * Contains already see unsaved work. SaveChanges opens a transaction when none is given and runs
 * DeleteData, SaveData and UpdateData in that order, and each of these clears its queue only after
 * every entity is written. Subclasses supply the table name, columns, values, row condition and
 * row mapping, and can hook extra actions into each step.
 */
using BD;
using CommonData;
using ExtensionMethods;
using IRepository.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

namespace IRepository
{
    /// <summary>
    /// T must implement IEquatable&lt;T&gt; because every set here uses it, through the default
    /// comparer, to decide when two entities are the same row; T's GetHashCode has to agree with
    /// that Equals for the sets to work.
    /// </summary>
    public abstract class GeneralRepository<T> : IRepository<T>, IDisposable where T : IEquatable<T>
    {
        #region Save data lists

        /// <summary>
        /// Contains all the information of the entities that has to be saved
        /// </summary>
        protected HashSet<T> m_addList;

        /// <summary>
        /// Contains all the information of the entities that has to be updated
        /// </summary>
        protected HashSet<T> m_updateList;

        /// <summary>
        /// Cotnains all the information of the entities that has to be deleted
        /// </summary>
        protected HashSet<T> m_deleteList;

        /// <summary>
        /// Contains the original data from the Database + add + update - delete
        /// </summary>
        protected HashSet<T> m_existingEntitiesList;

        #endregion Save data lists

        #region Locks

        /// <summary>
        /// Lock Object that controls the data save operation
        /// </summary>
        protected ReaderWriterLock m_lockAddList;

        /// <summary>
        /// Lock Object that controls the data save operation
        /// </summary>
        protected ReaderWriterLock m_lockUpdateList;

        /// <summary>
        /// Lock Object that controls the data save operation
        /// </summary>
        protected ReaderWriterLock m_lockDeleteList;

        /// <summary>
        /// Lock object that controls the repository save
        /// </summary>
        protected ReaderWriterLock m_lockSaveChanges;

        #endregion Locks

        /// <summary>
        /// The database Settings
        /// </summary>
        protected DbSettings m_databaseSettings;

        /// <summary>
        /// Time To use in save operations
        /// </summary>
        protected readonly TimeSpan m_lockTimeOut = IRepositoryConstants.LockTimeOut;

        /// <summary>
        /// Function for parsing a lambda expression into a SQL where clause
        /// </summary>
        protected ParseLambdaIntoSQL<T> ParseLambdaIntoSQL = LambdaExpressionToSQL.GetWhereClause<T>;

        /// <summary>
        /// Starts with empty sets; nothing is read from the database until GetContext is called.
        /// </summary>
        protected GeneralRepository(DbSettings databaseSettings)
        {
            m_databaseSettings = databaseSettings;
            m_addList = new HashSet<T>();
            m_updateList = new HashSet<T>();
            m_deleteList = new HashSet<T>();
            m_existingEntitiesList = new HashSet<T>();

            m_lockAddList = new ReaderWriterLock();
            m_lockUpdateList = new ReaderWriterLock();
            m_lockDeleteList = new ReaderWriterLock();
            m_lockSaveChanges = new ReaderWriterLock();
        }

        #region Context Region

        /// <summary>
        /// Obtains all the entries of the database given the condition in the predicate
        /// </summary>
        /// <param name="predicate">A condition that will be used for the filter</param>
        /// <returns></returns>
        public IEnumerable<T> Select(Func<T, bool> predicate = null)
        {
            // Both branches return a new list, so callers can enumerate or change the result
            // without touching the repository's set.
            if (predicate == null)
                return m_existingEntitiesList.ToList();

            return m_existingEntitiesList.Where(predicate).ToList();
        }

        /// <summary>
        /// Obtains all the entries of the database given the condition in the expression
        /// </summary>
        /// <param name="expression">A condition that will be used for the filter</param>
        public void GetContext(Expression<Func<T, bool>> expression = null)
        {
            // The set is replaced, not merged, so entities loaded by an earlier call with another
            // filter are dropped before pending changes are laid over it. Example: database rows A
            // and B, a pending add C, a pending update B2 equal to B and a pending delete of A
            // give B2 and C.
            m_existingEntitiesList = GetDataFromDatabase(expression);

            //Se agregan los nuevos items de la lista
            AddNewEntitiesIntoList(expression);

            //Se actualiza la lista
            UpdateEntitiesInList(m_existingEntitiesList);

            //Se eliminan los valores de la lista que han sido borrados con anterioridad
            RemoveEntitiesFromTheList(m_existingEntitiesList);
        }

        private void AddNewEntitiesIntoList(Expression<Func<T, bool>> expression)
        {
            // AsQueryable over the set runs the same expression in memory, so only pending
            // additions that match the filter are included.
            if (expression != null)
                m_existingEntitiesList.UnionWith(m_addList.AsQueryable().Where(expression));
            else m_existingEntitiesList.UnionWith(m_addList);
        }

        private void RemoveEntitiesFromTheList(HashSet<T> list)
        {
            // Deletions are applied last, so an entity that was both updated and deleted ends up
            // absent.
            foreach (var entry in m_deleteList)
                list.Remove(entry);
        }

        #endregion Context Region

        #region General Region

        /// <summary>
        /// Weather the entity already exists or not
        /// </summary>
        /// <param name="entity">The entity that will be searched</param>
        /// <returns></returns>
        public bool Contains(T entity)
        {
            // Checks only the in-memory set: loaded rows plus pending additions and updates, minus
            // deletions. Rows that GetContext never loaded are not seen.
            return m_existingEntitiesList.Contains(entity);
        }

        /// <summary>
        /// Finds the exact match filtering by an id.
        /// </summary>
        /// <param name="predicate">The predicate used for filtering</param>
        /// <returns>The entity match for the specific id</returns>
        public T Find(Func<T, bool> predicate)
        {
            try
            {
                // Single throws InvalidOperationException both when nothing matches and when more
                // than one entity matches, so both cases surface as EntityNotFoundException.
                return m_existingEntitiesList.Single(predicate);
            }
            catch (InvalidOperationException exception)
            {
                throw new EntityNotFoundException(Language.ExceptionTexts.EntityNotFound, exception);
            }
        }

        public virtual void RevertChanges()
        {
            // Discards every pending change and the in-memory copy; GetContext must run again
            // before Select, Find or Contains return data.
            m_addList.Clear();
            m_deleteList.Clear();
            m_updateList.Clear();
            m_existingEntitiesList.Clear();
        }

        #endregion General Region

        #region Save Region

        public void Add(T entity)
        {
            // An entity already loaded or already queued is rejected, judged by T's Equals.
            if (Contains(entity))
                throw new DuplicatedEntityException(Language.ExceptionTexts.EntityExists, null);

            // The extra actions run only after the entity is queued, so they can already see it
            // through Select or Contains.
            AddEntity(entity);
            ExecuteExtraActionsForAddEntity(entity);
        }

        public void Add(IEnumerable<T> entities)
        {
            // Entities are added one at a time; a duplicate stops the loop with an exception and
            // the entities before it stay queued.
            foreach (var entity in entities)
                Add(entity);
        }

        public void Delete(T entity)
        {
            DeleteEntity(entity);
            ExecuteExtraActionsForDeleteEntity(entity);
        }

        public void Update(T entity)
        {
            UpdateEntity(entity);
            ExecuteExtraActionsForUpdateEntity(entity);
        }

        #endregion Save  Region

        #region Protected

        protected TELVORIA GetTELVORIA()
        {
            // Each call opens a new connection that the caller owns and must dispose, as
            // GetDataFromDatabase and SaveChanges do.
            var connection = TELVORIAProvider.GetTELVORIA(m_databaseSettings);
            return connection;
        }

        protected virtual HashSet<T> GetDataFromDatabase(Expression<Func<T, bool>> expression = null)
        {
            // The set drops rows that compare equal under T's Equals and keeps the first one read.
            var allEntities = new HashSet<T>();
            using (var dr = GetTELVORIA())
            {
                var selectQuery = GetSelectQuery(expression, dr);
                dr.Query(selectQuery);

                while (dr.Read())
                {
                    // A null from GetEntityFromDb makes the loop skip that row.
                    var entity = GetEntityFromDb(dr);

                    if (entity != null)
                        allEntities.Add(entity);
                }

                // Errors are checked only after the reader is closed, so a failed query surfaces
                // here as a RepositoryException with the connection's error description.
                dr.CloseReader();
                if (dr.HasErrors)
                    throw new RepositoryException(dr.Err.Description, null);
            }
            return allEntities;
        }

        protected virtual string GetSelectQuery(Expression<Func<T, bool>> expression, TELVORIA dr)
        {
            // GetTableName receives the connection's company id. Example: with table Items and an
            // expression parsed into Price > 5, the query is SELECT * FROM Items WHERE Price > 5.
            var tableName = GetTableName(dr.CompanyId);
            var selectQuery = $"SELECT * FROM {tableName}";

            if (expression != null)
                selectQuery = $"{selectQuery} WHERE {ParseLambdaIntoSQL.Invoke(expression)}";

            return selectQuery;
        }

        private void UpdateEntitiesInList(HashSet<T> list)
        {
            // The remove-then-union order is needed because UnionWith keeps an existing equal
            // element instead of replacing it; removing first puts the updated instances in.
            m_existingEntitiesList.ExceptWith(m_updateList);
            m_existingEntitiesList.UnionWith(m_updateList);
        }

        protected void AddEntity(T entity)
        {
            // Only the add-queue lock is taken, and the in-memory set is changed under it as well.
            // AcquireWriterLock throws ApplicationException if the lock is not granted within the
            // timeout.
            m_lockAddList.AcquireWriterLock(m_lockTimeOut);

            m_addList.Add(entity);
            m_existingEntitiesList.Add(entity);

            m_lockAddList.ReleaseWriterLock();
        }

        protected void UpdateEntity(T entity)
        {
            m_lockUpdateList.AcquireWriterLock(m_lockTimeOut);

            // Removing an equal earlier entry before Add makes the newest instance win, since
            // HashSet.Add ignores an element that is already present.
            if (m_updateList.Contains(entity))
                m_updateList.Remove(entity);

            m_updateList.Add(entity);

            // The same replacement is done for the in-memory set; an entity not yet present is
            // simply added, so Update also makes an unknown entity visible.
            if (m_existingEntitiesList.Contains(entity))
                m_existingEntitiesList.Remove(entity);

            m_existingEntitiesList.Add(entity);

            m_lockUpdateList.ReleaseWriterLock();
        }

        protected void DeleteEntity(T entity)
        {
            m_lockDeleteList.AcquireWriterLock(m_lockTimeOut);

            // An entity still only queued for addition never reached the database, so it is just
            // taken out of the add queue; otherwise a DELETE is queued for SaveChanges.
            if (!m_addList.Remove(entity))
                m_deleteList.Add(entity);
            m_existingEntitiesList.Remove(entity);

            m_lockDeleteList.ReleaseWriterLock();
        }

        public void DeleteWhere(Func<T, bool> predicate)
        {
            m_lockDeleteList.AcquireWriterLock(m_lockTimeOut);

            // The matches are copied into a list first, because removing from the set while the
            // Where query is still enumerating it would throw.
            var deadlist = new List<T>(m_existingEntitiesList.Where(predicate));

            // Matches leave the add queue and are queued for deletion, then leave the in-memory
            // set.
            m_addList.ExceptWith(deadlist);
            m_deleteList.UnionWith(deadlist);

            foreach (var entity in deadlist)
                m_existingEntitiesList.Remove(entity);

            m_lockDeleteList.ReleaseWriterLock();
        }

        /// <summary>
        /// Saves the changes into the database
        /// </summary>
        public void SaveChanges(TELVORIA transaction = null)
        {
            // The same thread re-enters this method below with a transaction; ReaderWriterLock
            // lets a writer take its lock again, and each acquire is matched by its own release.
            m_lockSaveChanges.AcquireWriterLock(m_lockTimeOut);

            try
            {
                // Without a caller transaction, a new connection is opened and the method recurses
                // to do the writes. The work is committed, or on any exception it is rolled back
                // and the exception rethrown; the connection is disposed either way.
                if (transaction == null)
                {
                    transaction = GetTELVORIA();

                    try
                    {
                        SaveChanges(transaction);
                        transaction.CommitTransaction();
                    }
                    catch
                    {
                        transaction.RollbackTransaction();
                        throw;
                    }
                    finally
                    {
                        transaction.Dispose();
                    }
                }
                else
                {
                    // Deletes run before inserts and updates. A step that throws leaves its own
                    // queue and the queues of the later steps untouched.
                    DeleteData(transaction);
                    SaveData(transaction);
                    UpdateData(transaction);
                }
            }
            catch
            {
                // The lock is released on the error path here and on the normal path below.
                m_lockSaveChanges.ReleaseWriterLock();
                throw;
            }

            m_lockSaveChanges.ReleaseWriterLock();
        }

        /// <summary>
        /// Deletes the information of the deletion list
        /// </summary>
        protected virtual void DeleteData(TELVORIA transaction)
        {
            m_lockDeleteList.AcquireWriterLock(m_lockTimeOut);
            try
            {
                // Example: with table Items and GetCondition returning Id = 7, the statement is
                // DELETE FROM Items WHERE Id = 7.
                var tableName = GetTableName(transaction.CompanyId);
                foreach (var entity in m_deleteList)
                {
                    var condition = GetCondition(entity);
                    var deleteData = $"DELETE FROM {tableName} WHERE {condition}";

                    var noErrors = transaction.TransactionalNonQuery(deleteData);

                    // Extra delete actions run inside the same transaction, and only after that
                    // row's delete succeeded.
                    if (noErrors)
                        ExecuteExtraActionsForDeleteData(entity, transaction);

                    if (!noErrors)
                        throw new RepositoryException(transaction.Err.Description, null);
                }

                // The queue is cleared only after every delete succeeded.
                m_deleteList.Clear();
            }
            catch
            {
                m_lockDeleteList.ReleaseWriterLock();
                throw;
            }

            m_lockDeleteList.ReleaseWriterLock();
        }

        /// <summary>
        /// Updates the information of the update list
        /// </summary>
        protected virtual void UpdateData(TELVORIA transaction)
        {
            m_lockUpdateList.AcquireWriterLock(m_lockTimeOut);

            try
            {
                var tableName = GetTableName(transaction.CompanyId);
                // Column names are fetched once per call and passed with each entity's values;
                // GetCondition picks the row that TransactionSave changes.
                var columns = GetColumnNames();

                foreach (var entity in m_updateList)
                {
                    var condition = GetCondition(entity);
                    var values = GetValuesFromEntity(entity);

                    var noErrors = transaction.TransactionSave(tableName, columns, values, condition);

                    if (!noErrors)
                        throw new RepositoryException(transaction.Err.Description, null);

                    // Extra update actions run inside the same transaction after the row was
                    // written.
                    ExecuteExtraActionsForUpdateData(entity, transaction);
                }

                m_updateList.Clear();
            }
            catch
            {
                m_lockUpdateList.ReleaseWriterLock();

                throw;
            }

            m_lockUpdateList.ReleaseWriterLock();
        }

        /// <summary>
        /// Saves the information on the addList
        /// </summary>
        protected virtual void SaveData(TELVORIA transaction)
        {
            m_lockAddList.AcquireWriterLock(m_lockTimeOut);

            try
            {
                var tableName = GetTableName(transaction.CompanyId);
                var columns = GetColumnNames();

                foreach (var entity in m_addList)
                {
                    var values = GetValuesFromEntity(entity);

                    // TransactionSave is called here without the condition that UpdateData passes.
                    var noErrors = transaction.TransactionSave(tableName, columns, values);
                    ExecuteExtraActionsForSaveData(entity, transaction);

                    if (!noErrors)
                        throw new RepositoryException(transaction.Err.Description, null);
                }

                m_addList.Clear();
            }
            catch
            {
                m_lockAddList.ReleaseWriterLock();
                throw;
            }

            m_lockAddList.ReleaseWriterLock();
        }

        /// <summary>
        /// Subclasses override these hooks. Each default returns an empty list, so nothing extra
        /// runs, and a fresh list is requested on every call. The hooks taking a connection run
        /// inside the SaveChanges transaction.
        /// </summary>
        protected virtual List<Action<T, TELVORIA>> GetExtraActionsForDeleteData()
        {
            return new List<Action<T, TELVORIA>>();
        }

        protected virtual List<Action<T, TELVORIA>> GetExtraActionsForSaveData()
        {
            return new List<Action<T, TELVORIA>>();
        }

        protected virtual List<Action<T, TELVORIA>> GetExtraActionsForUpdateData()
        {
            return new List<Action<T, TELVORIA>>();
        }

        /// <summary>
        /// The hooks without a connection run right after the in-memory change in Add, Update and
        /// Delete.
        /// </summary>
        protected virtual List<Action<T>> GetExtraActionsForAddEntity()
        {
            return new List<Action<T>>();
        }

        protected virtual List<Action<T>> GetExtraActionsForUpdateEntity()
        {
            return new List<Action<T>>();
        }

        protected virtual List<Action<T>> GetExtraActionsForDeleteEntity()
        {
            return new List<Action<T>>();
        }

        #endregion Protected

        #region Extra actions

        private void ExecuteExtraActionsForAddEntity(T entity)
        {
            var actions = GetExtraActionsForAddEntity();
            ExecuteExtraActions(actions, entity);
        }

        private void ExecuteExtraActionsForDeleteEntity(T entity)
        {
            var actions = GetExtraActionsForDeleteEntity();
            ExecuteExtraActions(actions, entity);
        }

        private void ExecuteExtraActionsForUpdateEntity(T entity)
        {
            var actions = GetExtraActionsForUpdateEntity();
            ExecuteExtraActions(actions, entity);
        }

        private void ExecuteExtraActionsForDeleteData(T entity, TELVORIA transaction)
        {
            var actions = GetExtraActionsForDeleteData();
            ExecuteExtraActions(actions, entity, transaction);
        }

        private void ExecuteExtraActionsForSaveData(T entity, TELVORIA transaction)
        {
            var actions = GetExtraActionsForSaveData();
            ExecuteExtraActions(actions, entity, transaction);
        }

        private void ExecuteExtraActionsForUpdateData(T entity, TELVORIA transaction)
        {
            var actions = GetExtraActionsForUpdateData();
            ExecuteExtraActions(actions, entity, transaction);
        }

        private void ExecuteExtraActions(List<Action<T>> list, T entity)
        {
            // Actions run in list order; an exception from one stops the rest and reaches the
            // caller.
            foreach (var action in list)
                action.Invoke(entity);
        }

        private void ExecuteExtraActions(List<Action<T, TELVORIA>> list, T entity, TELVORIA transaction)
        {
            foreach (var action in list)
                action.Invoke(entity, transaction);
        }

        #endregion Extra actions

        #region Child implementation

        /// <summary>
        /// Each base implementation throws NotSupportedException, so a subclass must override every
        /// one it reaches: values, columns and table name for writing, the condition for updates
        /// and deletes, and GetEntityFromDb for loading.
        /// </summary>
        protected virtual String[] GetValuesFromEntity(T entity)
        {
            throw new NotSupportedException();
        }

        protected virtual String[] GetColumnNames()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the table name
        /// </summary>
        /// <returns></returns>
        protected virtual string GetTableName(string companyId = null)
        {
            throw new NotSupportedException();
        }

        protected virtual string GetCondition(T entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returning null makes GetDataFromDatabase skip the row.
        /// </summary>
        protected virtual T GetEntityFromDb(TELVORIA dr)
        {
            throw new NotSupportedException();
        }

        #endregion Child implementation

        #region Test Connection

        public void TestConnection()
        {
            // A failed test throws RepositoryException with the connection's error text; the
            // connection is disposed either way.
            using (var connection = TELVORIAProvider.GetTELVORIA(m_databaseSettings))
            {
                if (!connection.TestConnection())
                    throw new RepositoryException(connection.Err.Description, null);
            }
        }

        #endregion Test Connection

        #region IDisposable

        public void Dispose()
        {
            // Clears the pending queues and drops the settings and list-lock references; the
            // in-memory entity set and the save lock are left as they are.
            m_databaseSettings = null;

            m_addList.Clear();
            m_deleteList.Clear();
            m_updateList.Clear();

            m_lockAddList = null;
            m_lockDeleteList = null;
            m_lockUpdateList = null;
        }

        #endregion IDisposable
    }
}
