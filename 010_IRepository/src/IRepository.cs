using BD;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace IRepository
{
    /// <summary>
    /// Generico que pide q una tabla sea siempre igual
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IRepository<T> where T : IEquatable<T>
    {
        /// <summary>
        /// Saves the contents of the database into the Entity List
        /// </summary>
        void GetContext(Expression<Func<T, bool>> expression = null);

        /// <summary>
        /// Obtains a list of objects in memory that meet the predicate condition
        /// </summary>
        /// <param name="predicate">The condition that will be used to filter the data</param>
        /// <returns></returns>
        IEnumerable<T> Select(Func<T, bool> predicate = null);

        /// <summary>
        /// Adds an entity to the data base
        /// </summary>
        /// <param name="entity">The new entity</param>
        void Add(T entity);

        /// <summary>
        /// Adds a entity list to the database
        /// </summary>
        /// <param name="entities"></param>
        void Add(IEnumerable<T> entities);

        /// <summary>
        /// Deletes the entity  passed as parámeter.
        /// </summary>
        /// <param name="entity">The entity that will be deleted</param>
        void Delete(T entity);

        /// <summary>
        /// Deletes the entities that meet the predicate condition
        /// </summary>
        /// <param name="predicate">The condition that will be used to filter the entities to delete</param>
        void DeleteWhere(Func<T, bool> predicate);

        /// <summary>
        /// Updates an object
        /// </summary>
        /// <param name="entity"></param>
        void Update(T entity);

        /// <summary>
        /// Finds the entity that meets the predicate condition
        /// </summary>
        /// <param name="predicate">The condition used to search the entity.</param>
        /// <returns>Returns the entity that is been searched</returns>
        T Find(Func<T, bool> predicate);

        /// <summary>
        /// In GeneralRepository this checks the loaded in-memory entities, not the database.
        /// </summary>
        bool Contains(T entity);

        /// <summary>
        /// Discards pending changes. GeneralRepository also empties the loaded entities, so
        /// GetContext is needed again.
        /// </summary>
        void RevertChanges();

        /// <summary>
        /// Save all changes between last context save and this method call.
        /// </summary>
        void SaveChanges(TELVORIA transaction = null);

        /// <summary>
        /// Reports failure by throwing, not by returning a flag.
        /// </summary>
        void TestConnection();
    }

    /// <summary>
    /// Produces the text that GeneralRepository places after WHERE in its SELECT.
    /// </summary>
    public delegate string ParseLambdaIntoSQL<T>(Expression<Func<T, bool>> expression);
}
