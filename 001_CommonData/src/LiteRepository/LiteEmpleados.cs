/*
 * Employee row with personal data, card, password, privileges and photo; only Codigo, the
 * DataObjectField key, decides equality and the hash, so two records differing in any other field
 * are Equal.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace CommonData.LiteRepository
{
    /// <summary>
    /// An employee record, photo included.
    /// </summary>
    public class LiteEmpleados : IEquatable<LiteEmpleados>
    {
        public string Alias { get; set; }
        public string Apellidos { get; set; }
        [DataObjectField(true)]
        public string Codigo { get; set; }
        public string CP { get; set; }
        public string Direccion { get; set; }
        public string DNI { get; set; }
        /// <summary>
        /// Kept as a System.Drawing.Image object, so the row carries the loaded picture itself.
        /// </summary>
        public Image Foto { get; set; }
        public string HoraCorte { get; set; }
        public string IdCentro { get; set; }
        public string IdUbicacion { get; set; }
        public string Mail { get; set; }
        public string Movil { get; set; }
        public DateTime Nacimiento { get; set; }
        public string Nombre { get; set; }
        public string Password { get; set; }
        public string Poblacion { get; set; }
        public int Privilegios { get; set; }
        public string Provincia { get; set; }
        public string Tarjeta { get; set; }
        public string Telefono { get; set; }
        public int TipoCorte { get; set; }

        public bool Equals(LiteEmpleados y)
        {
            return Codigo == y.Codigo;
        }

        public override int GetHashCode()
        {
            // Formatting with "{0}" turns a null Codigo into "", so rows with a null code and an
            // empty code hash alike.
            return string.Format("{0}", Codigo).GetHashCode();
        }
    }
}
