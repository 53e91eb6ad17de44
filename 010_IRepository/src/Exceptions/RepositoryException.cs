/*
 * Common base exception, derived from ApplicationException, so a single catch of
 * RepositoryException handles both duplicate and not-found errors.
 */
using System;

namespace IRepository.Exceptions
{
    public class RepositoryException:ApplicationException
    {
        public RepositoryException(string message, Exception innerException = null) : base(message,innerException)
        {
        }
    }
}
