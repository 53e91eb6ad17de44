/*
 * Company row keyed by Codigo; equality and the hash use only the code, so BorrarFichajes and the
 * two label texts never affect them.
 */
using System;
using System.ComponentModel;

namespace CommonData.LiteRepository
{
    /// <summary>
    /// A company of the database.
    /// </summary>
    public class LiteEmpresas : IEquatable<LiteEmpresas>
    {
        public bool BorrarFichajes { get; set; }
        [DataObjectField(true)]
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public string EtiquetaCentro { get; set; }
        public string EtiquetaUbicacion { get; set; }

        public bool Equals(LiteEmpresas y)
        {
            return Codigo == y.Codigo;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}", Codigo).GetHashCode();
        }
    }
}
