using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;

namespace BD
{
    /// <summary>
    /// Database column data struct
    /// </summary>
    public struct JALDEDORColumn
    {
        /// <summary>
        /// Columns are value copies; changing a copy taken from a list does not change the stored
        /// column.
        /// </summary>
        public bool IsPrimaryKey;
        
        public string Name;
        
        public DbType DataType;
        
        public int Length;
        
        public double Version;
        
        public Object DefaultValue;
        
        public bool IsObsolete;
        
        public double ObsoletedInVersion;
        /// <summary>
        /// Column is NotNull type?
        /// </summary>
        public bool IsNotNull;
        /// <summary>
        /// Is an index columns
        /// </summary>
        public List<string> Indexes;
        /// <summary>
        /// Column is a index?
        /// </summary>
        public bool IsIndex
        {
            get
            {
                return Indexes != null && Indexes.Count > 0;
            }
        }
        /// <summary>
        /// Column is a index or a primary key?
        /// </summary>
        public bool AnyIndex
        {
            get
            {
                return IsPrimaryKey || IsIndex;
            }
        }
        /// <summary>
        /// Field to get from another table
        /// </summary>
        public string SubtitutedField;
        /// <summary>
        /// Table to get the selected field from
        /// </summary>
        public string SubtitutedTable;
        /// <summary>
        /// Method to invoke when the column is not valid
        /// </summary>
        public NSUpdateMethod BeforeUpdateMethod;
        /// <summary>
        /// Method to invoke after the column has changed
        /// </summary>
        public NSUpdateMethod AfterUpdateMethod;
    }
}
