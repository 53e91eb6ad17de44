using System;
using System.ComponentModel;

namespace CommonData.LiteRepository
{
    /// <summary>
    /// A period in which an employee has no access.
    /// </summary>
    public class LiteEmpleadosSinAcceso : IEquatable<LiteEmpleadosSinAcceso>
    {
        [DataObjectField(true)]
        public DateTime Desde { get; set; }
        public DateTime Hasta { get; set; }
        [DataObjectField(true)]
        public string IdEmpleado { get; set; }

        /// <summary>
        /// A period is identified by the employee and its first day.
        /// </summary>
        public bool Equals(LiteEmpleadosSinAcceso y)
        {
            return IdEmpleado == y.IdEmpleado && Desde == y.Desde;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1:yyyyMMdd}", IdEmpleado, Desde).GetHashCode();
        }
    }
}
