/*
 * Row of a terminal's access time slots, keyed by IdTerminal plus Codigo; two rows with those
 * equal count as the same slot whatever their times or flags.
 */
using System;
using System.ComponentModel;

namespace CommonData.LiteRepository
{
    /// <summary>
    /// An access time slot of a terminal: from/to times and a "without" flag for each weekday.
    /// </summary>
    public class LiteAccesosFranjas : IEquatable<LiteAccesosFranjas>
    {
        /// <summary>
        /// DataObjectField(true) marks the key columns: this one and IdTerminal.
        /// </summary>
        [DataObjectField(true)]
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        /// <summary>
        /// Desde1 to Desde7 pair by number with Hasta1 to Hasta7 and Sin1 to Sin7, one set per day.
        /// </summary>
        public string Desde1 { get; set; }
        public string Desde2 { get; set; }
        public string Desde3 { get; set; }
        public string Desde4 { get; set; }
        public string Desde5 { get; set; }
        public string Desde6 { get; set; }
        public string Desde7 { get; set; }
        public string Hasta1 { get; set; }
        public string Hasta2 { get; set; }
        public string Hasta3 { get; set; }
        public string Hasta4 { get; set; }
        public string Hasta5 { get; set; }
        public string Hasta6 { get; set; }
        public string Hasta7 { get; set; }
        [DataObjectField(true)]
        public string IdTerminal { get; set; }
        public bool Sin1 { get; set; }
        public bool Sin2 { get; set; }
        public bool Sin3 { get; set; }
        public bool Sin4 { get; set; }
        public bool Sin5 { get; set; }
        public bool Sin6 { get; set; }
        public bool Sin7 { get; set; }

        /// <summary>
        /// A slot is identified by its terminal and its code.
        /// </summary>
        public bool Equals(LiteAccesosFranjas y)
        {
            return IdTerminal == y.IdTerminal && Codigo == y.Codigo;
        }

        public override int GetHashCode()
        {
            // Joins the two key values, e.g. terminal "01" and code "05" hash the text "0105", so
            // rows that are Equal hash alike.
            return string.Format("{0}{1}", IdTerminal, Codigo).GetHashCode();
        }
    }
}
