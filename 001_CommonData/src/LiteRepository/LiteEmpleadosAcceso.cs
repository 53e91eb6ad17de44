/*
 * Holds one employee's access on one terminal: up to three time slots, a group, an access flag and
 * an access type; rows match by employee and terminal only.
 */
using System;
using System.ComponentModel;

namespace CommonData.LiteRepository
{
    /// <summary>
    /// The access rights of an employee on a terminal.
    /// </summary>
    public class LiteEmpleadosAcceso : IEquatable<LiteEmpleadosAcceso>
    {
        [DataObjectField(true)]
        public string IdEmpleado { get; set; }
        public string IdFranja1 { get; set; }
        public string IdFranja2 { get; set; }
        public string IdFranja3 { get; set; }
        public string IdGrupo { get; set; }
        [DataObjectField(true)]
        public string IdTerminal { get; set; }
        public bool TieneAcceso { get; set; }
        public int TipoAcceso { get; set; }

        /// <summary>
        /// One row per employee and terminal.
        /// </summary>
        public bool Equals(LiteEmpleadosAcceso y)
        {
            return IdEmpleado == y.IdEmpleado && IdTerminal == y.IdTerminal;
        }

        public override int GetHashCode()
        {
            // Joins both keys into one string, so employee "12" on terminal "3" and employee "1"
            // on terminal "23" share the hash of "123"; Equals still tells them apart.
            return string.Format("{0}{1}", IdEmpleado, IdTerminal).GetHashCode();
        }
    }
}
