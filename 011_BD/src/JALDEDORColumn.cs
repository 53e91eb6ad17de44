/*
 * Holds the definition of one table column: its type, length, key and null flags, default value,
 * version and obsolescence data, index names and update hooks.
 */
using System.Collections.Generic;
using System.Data;

namespace BD
{
    /// <summary>
    /// Struct que contiene los datos de una columna.
    /// </summary>
    public struct JALDEDORColumn
    {
        public bool IsPrimaryKey;
        public string Name;
        public DbType DataType;
        public int Length;
        public double Version;
        public object DefaultValue;
        public bool IsObsolete;
        public double ObsoletedInVersion;
        public bool IsNotNull;
        public List<string> Indexes;
        /// <summary>
        /// A null Indexes list and an empty one both count as no index.
        /// </summary>
        public bool IsIndex { get { return Indexes != null && Indexes.Count > 0; } }
        /// <summary>
        /// Also true for a primary key column that has no entry in Indexes.
        /// </summary>
        public bool AnyIndex { get { return IsPrimaryKey || IsIndex; } }
        public string SubtitutedField;
        public string SubtitutedTable;

        public NSUpdateMethod BeforeUpdateMethod;
        public NSUpdateMethod AfterUpdateMethod;
    }
}
