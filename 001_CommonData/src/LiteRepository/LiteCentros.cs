/*
 * Work-centre row keyed by Codigo alone: Equals compares only the code and the hash is the code's
 * string hash, a null code counting as empty.
 */
using System;
using System.ComponentModel;

namespace CommonData.LiteRepository
{
    /// <summary>
    /// A work centre of the company.
    /// </summary>
    public class LiteCentros : IEquatable<LiteCentros>
    {
        [DataObjectField(true)]
        public string Codigo { get; set; }
        public string Descripcion { get; set; }

        public bool Equals(LiteCentros y)
        {
            return Codigo == y.Codigo;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}", Codigo).GetHashCode();
        }
    }
}
