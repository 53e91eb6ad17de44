/*
 * Holds one column's schema description: key flag, type, length, version, default, obsolescence,
 * null rule, index names, substitution targets and update hooks, plus two derived index checks.
 */
using System.Collections.Generic;
using Library.ExtensionMethods;
using System;

namespace BD
{
    public struct DBColumn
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
        public string SubtitutedField;
        public string SubtitutedTable;

        public UpdateMethod BeforeUpdateMethod;
        public UpdateMethod AfterUpdateMethod;

        public bool IsIndex
        {
            get
            {
                // A null Indexes list counts the same as an empty one, so no null check is needed
                // by callers.
                return Indexes != null && Indexes.Count > 0;
            }
        }

        public bool AnyIndex
        {
            get
            {
                // A primary key counts as indexed even when Indexes is null or empty.
                return IsPrimaryKey || this.IsIndex;
            }
        }
    }
}
