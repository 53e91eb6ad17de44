/*
 * Declares a contract for creating a database, optionally for given companies.
 */
using System.Collections.Generic;

namespace IRepository
{
    public interface IDbGenerator
    {
        void GenerateDatabase(List<string> companies = null);
    }
}
