/*
 * Pairs a table name with a numeric version; both are fixed at construction and exposed read-only.
 */
using System;

namespace BD
{
    public class DBTableName
    {
        private string m_tableName;
        private double m_nameVersion;

        public string Name { get { return m_tableName; } }
        public double Version { get { return m_nameVersion; } }

        public DBTableName(string name, double version)
        {
            this.m_tableName = name;
            this.m_nameVersion = version;
        }
    }
}
