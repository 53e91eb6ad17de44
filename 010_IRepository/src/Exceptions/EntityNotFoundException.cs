/*
 * Signals a missing entity as a RepositoryException subtype; the inner cause defaults to null.
 */
using System;

namespace IRepository.Exceptions
{
    public class EntityNotFoundException:RepositoryException
    {
        public EntityNotFoundException(string msg,Exception inner = null) : base(msg,inner)
        {
        }
    }
}
