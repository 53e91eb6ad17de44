using System;
using System.ComponentModel;

namespace CommonData.LiteRepositorys
{
    /// <summary>
    /// A stored fingerprint template of an employee.
    /// </summary>
    public class LiteEmpleadosHuellas : IEquatable<LiteEmpleadosHuellas>
    {
        public int Algoritmo { get; set; }
        public string Cadena { get; set; }
        [DataObjectField(true)]
        public int Dedo { get; set; }
        [DataObjectField(true)]
        public string IdEmpleado { get; set; }

        /// <summary>
        /// One row per employee and finger.
        /// </summary>
        public bool Equals(LiteEmpleadosHuellas y)
        {
            return IdEmpleado == y.IdEmpleado && Dedo == y.Dedo;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1}", IdEmpleado, Dedo).GetHashCode();
        }
    }
}
