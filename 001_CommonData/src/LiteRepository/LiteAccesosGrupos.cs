using System;
using System.ComponentModel;

namespace CommonData.LiteRepository
{
    /// <summary>
    /// An access group of a terminal with up to three time slots.
    /// </summary>
    public class LiteAccesosGrupos : IEquatable<LiteAccesosGrupos>
    {
        [DataObjectField(true)]
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public string IdFranja1 { get; set; }
        public string IdFranja2 { get; set; }
        public string IdFranja3 { get; set; }
        [DataObjectField(true)]
        public string IdTerminal { get; set; }

        /// <summary>
        /// A group is identified by its terminal and its code.
        /// </summary>
        public bool Equals(LiteAccesosGrupos y)
        {
            return IdTerminal == y.IdTerminal && Codigo == y.Codigo;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1}", IdTerminal, Codigo).GetHashCode();
        }
    }
}
