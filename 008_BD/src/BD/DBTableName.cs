/*
 * Immutable pairing of a table name with a numeric version, both set only by the constructor.
 */
using System;

namespace BD
{
    public class DBTableName
    {
        string m_tableName;
        double m_nameVersion;

        public string Name { get { return m_tableName; } }
        public double Version { get { return m_nameVersion; } }

        public DBTableName(string name, double version)
        {
            m_tableName = name;
            m_nameVersion = version;
        }
    }
}
