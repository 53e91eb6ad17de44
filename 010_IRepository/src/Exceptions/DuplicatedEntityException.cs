/*
 * Signals a duplicated entity as a RepositoryException subtype, passing the message and the
 * optional inner cause upward.
 */
using System;

namespace IRepository.Exceptions
{
    public class DuplicatedEntityException:RepositoryException
    {
        public DuplicatedEntityException(string msg,Exception inner = null) : base(msg,inner)
        {
        }
       
    }
}
