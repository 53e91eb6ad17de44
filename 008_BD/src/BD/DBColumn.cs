using System;
using System.Collections.Generic;
using System.Data;

namespace BD
{
    /// <summary>
    /// Estructura que contiene las características de una columna de la base de datos
    /// </summary>
    public struct DBColumn
    {
        /// <summary>
        /// indica si esta columna es llave primaria
        /// </summary>
        public bool IsPrimaryKey;
        /// <summary>
        /// Nombre de la columna
        /// </summary>
        public string Name;
        /// <summary>
        /// Tipo de dato al que pertence la columna
        /// </summary>
        public DbType DataType;
        /// <summary>
        /// Longitud de la columna
        /// </summary>
        public int Length;
        /// <summary>
        /// Versión en que esta columna fue creada o modificada por última vez
        /// </summary>
        public double Version;
        /// <summary>
        /// Valor default de la columna
        /// </summary>
        public Object DefaultValue;
        /// <summary>
        /// Indica si la columna esta obsoleta y por lo tanto será borrada
        /// </summary>
        public bool IsObsolete;
        /// <summary>
        /// Indica en que versión se obsoletiza la columna
        /// </summary>
        public double ObsoletedInVersion;
        /// <summary>
        /// Indica si la columna admite valores núlos o no
        /// </summary>
        public bool IsNotNull;
        /// <summary>
        /// Lista de índices a los que pertenece la columna
        /// </summary>
        public List<string> Indexes;
        /// <summary>
        /// en caso de ser una columna de relación indica el nombre de la columna que se debe usar como sustituta en lugar de la original
        /// </summary>
        public string SubtitutedField;
        /// <summary>
        /// Nombre de la tabla a la que hace referencia el campo de relación
        /// </summary>
        public string SubtitutedTable;
        /// <summary>
        /// Indica que función se debe llamar antes de cada actualización a la base de datos
        /// </summary>
        public UpdateMethod BeforeUpdateMethod;
        /// <summary>
        /// Indica que función se debe llamar despues de cada actualización a la base de datos
        /// </summary>
        public UpdateMethod AfterUpdateMethod;
        /// <summary>
        /// Indica si esta columna pertence o no a un indice
        /// </summary>
        public bool IsIndex
        {
            // A null list and an empty list both count as not indexed.
            get
            {
                return Indexes != null && Indexes.Count > 0;
            }
        }

        /// <summary>
        /// True when the column is the primary key or belongs to any listed index.
        /// </summary>
        public bool AnyIndex
        {
            get
            {
                return IsPrimaryKey || IsIndex;
            }
        }
    }
}
