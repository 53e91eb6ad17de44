/*
 * Holds the one-minute timeout used when acquiring the repository's locks.
 */
namespace IRepository
{
    using System;

    internal static class IRepositoryConstants
    {
        public static readonly TimeSpan LockTimeOut = new TimeSpan(0, 1, 0);
    }
}
