/*
 * Defines records that carry only properties plus value equality. Each class implements
 * IEquatable<T> by comparing a chosen subset of its properties. It overrides GetHashCode from that
 * same subset, either by formatting the values into one string or by hashing a single key
 * directly. Because of this, EqualityComparer<T>.Default, and so HashSet, Dictionary and LINQ
 * Distinct, treat records with the same key as duplicates even when their other properties differ.
 * The only linked state is in TerminalesComandos, whose Id setter copies the value into the
 * TerminalesComandosCampos object its constructor creates. Fichajes compares its original date and
 * time through the ToDatabaseString extension, so its equality follows that string form rather
 * than the raw values.
 */
using ExtensionMethods;
using System;

namespace CommonData.EnterpriseRepository
{
    /// <summary>
    /// A record's identity is IdEmpleado plus FechaOriginal and HoraOriginal. Two records that
    /// differ only in Fecha, Hora, IdTerminal, IdIncidencia, Cerrado, Virtual, Estado or FechaValor
    /// still compare equal and collapse to one entry in a set.
    /// </summary>
    public class Fichajes : IEquatable<Fichajes>
    {
        public DateTime Fecha { get; set; }
        public TimeSpan Hora { get; set; }
        public string IdTerminal { get; set; }
        public string IdIncidencia { get; set; }
        public TimeSpan HoraOriginal { get; set; }
        public DateTime FechaOriginal { get; set; }
        public string IdIncidenciaOriginal { get; set; }
        public bool Cerrado { get; set; }
        public bool Virtual { get; set; }
        public int Estado { get; set; }
        public DateTime FechaValor { get; set; }
        public string IdEmpleado { get; set; }

        public bool Equals(Fichajes y)
        {
            // Both timestamps are compared as the strings ToDatabaseString returns, so any
            // difference that string does not show is ignored, while IdEmpleado uses ordinal
            // string equality. A null y throws NullReferenceException, because its properties are
            // read without a check.
            return HoraOriginal.ToDatabaseString() == y.HoraOriginal.ToDatabaseString() && FechaOriginal.ToDatabaseString() == y.FechaOriginal.ToDatabaseString() && IdEmpleado == y.IdEmpleado;
        }

        public override int GetHashCode()
        {
            // Hashes exactly the three values Equals compares, rendered the same way, so equal
            // records always hash alike. string.Format writes a null IdEmpleado as an empty
            // string, so null and "" hash the same even though == tells them apart.
            return string.Format("{0}{1}{2}", IdEmpleado, FechaOriginal.ToDatabaseString(), HoraOriginal.ToDatabaseString()).GetHashCode();
        }
    }
    
    /// <summary>
    /// Date and time are held as strings here, so equality is purely textual. For example, Hora
    /// "08:00" and Hora "8:00" make two different records.
    /// </summary>
    public class FichajesAcceso : IEquatable<FichajesAcceso>
    {
        public string Fecha { get; set; }
        public string Hora { get; set; }
        public string Tarjeta { get; set; }
        public string IdIncidencia { get; set; }
        public string IdTerminal { get; set; }
        public bool Denegado { get; set; }
        public string IdEmpleado { get; set; }
        public string IdUbicacion { get; set; }
        public string IdCentro { get; set; }

        public bool Equals(FichajesAcceso y)
        {
            // Denegado, Tarjeta, IdIncidencia, IdTerminal, IdUbicacion and IdCentro play no part,
            // so an entry that differs only in those counts as a duplicate.
            return Fecha == y.Fecha && Hora == y.Hora && IdEmpleado == y.IdEmpleado;
        }

        public override int GetHashCode()
        {
            // No separator is placed between the parts. Fecha "ab" with Hora "c" and Fecha "a"
            // with Hora "bc" both give "abc" plus the employee, and so the same hash. This only
            // costs a collision, because Equals still separates them.
            return string.Format("{0}{1}{2}", Fecha, Hora, IdEmpleado).GetHashCode();
        }
    }
    
    /// <summary>
    /// Identity is Indice alone. Two configurations with the same Indice but different settings are
    /// equal, so HashSet.Add returns false for the second one and the first stays in the set.
    /// </summary>
    public class FichajesConfiguracion : IEquatable<FichajesConfiguracion>
    {
        public int TiempoMaximo { get; set; }
        public int TiempoMinimo { get; set; }
        public int TiempoMinimoIncidencia { get; set; }
        public int RedondearIncidencia { get; set; }
        public int BorrarFichajes { get; set; }
        public bool SobreescribirCierre { get; set; }
        public int CierreAutomatico { get; set; }
        public int CierreFinSesion { get; set; }
        public int SobreescribirHuellas { get; set; }
        public int AplicarPerfil { get; set; }
        public int AplicarCalendario { get; set; }
        public int LongitudPasswords { get; set; }
        public string NumeroPeriodoBFF { get; set; }
        public string PeriodoBFF { get; set; }
        public string NumeroPeriodoBFB { get; set; }
        public string PeriodoBFB { get; set; }
        public string Defaultbiokey { get; set; }
        public int RedondearManual { get; set; }
        public string HoraCierre { get; set; }
        public int Indice { get; set; }

        public bool Equals(FichajesConfiguracion y)
        {
            return Indice == y.Indice;
        }

        public override int GetHashCode()
        {
            // Int32 hashes to its own value, so Indice 5 hashes to 5.
            return Indice.GetHashCode();
        }
    }
    
    /// <summary>
    /// All three properties form the key, so every field takes part in both Equals and GetHashCode.
    /// </summary>
    public class HorarioCostes : IEquatable<HorarioCostes>
    {
        public string IdTipoDia { get; set; }
        public string IdCoste { get; set; }
        public string IdHorario { get; set; }
        public bool Equals(HorarioCostes y)
        {
            return IdCoste == y.IdCoste && IdHorario == y.IdHorario && IdTipoDia == y.IdTipoDia;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1}{2}", IdCoste, IdHorario, IdTipoDia).GetHashCode();
        }
    }
    
    /// <summary>
    /// Tiempo, TiempoReal, ForzarMinimo and IdIncidenciaControlar are not part of the key. Two
    /// rules that differ only in those properties become one entry in a set.
    /// </summary>
    public class HorarioIncidencias : IEquatable<HorarioIncidencias>
    {
        public string IdHorario { get; set; }
        public string IdIncidenciaActualizar { get; set; }
        public string Tiempo { get; set; }
        public int Maximo { get; set; }
        public bool TiempoReal { get; set; }
        public bool ForzarMinimo { get; set; }
        public string IdIncidenciaControlar { get; set; }
        public bool Equals(HorarioIncidencias y)
        {
            return IdHorario == y.IdHorario && Maximo == y.Maximo && IdIncidenciaActualizar == y.IdIncidenciaActualizar;
        }

        public override int GetHashCode()
        {
            // Maximo is formatted as decimal digits right after IdHorario. IdHorario "1" with
            // Maximo 23 and IdHorario "12" with Maximo 3 both begin "123" and can share a hash,
            // while Equals still keeps them apart.
            return string.Format("{0}{1}{2}", IdHorario, Maximo, IdIncidenciaActualizar).GetHashCode();
        }
    }
    
    /// <summary>
    /// The key is the pair IdHorario and IdHorarioPadre, so Turno and Interrupcion can change
    /// without affecting equality.
    /// </summary>
    public class HorarioRotativos : IEquatable<HorarioRotativos>
    {
        public string IdHorario { get; set; }
        public string IdHorarioPadre { get; set; }
        public string Interrupcion { get; set; }
        public int Turno { get; set; }
        public bool Equals(HorarioRotativos y)
        {
            return IdHorario == y.IdHorario && IdHorarioPadre == y.IdHorarioPadre;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1}", IdHorario, IdHorarioPadre).GetHashCode();
        }
    }
    
    /// <summary>
    /// Identity is Codigo alone; none of the time windows, totals or flags take part in Equals or
    /// GetHashCode.
    /// </summary>
    public class Horarios : IEquatable<Horarios>
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public string InicioEntrada1 { get; set; }
        public string FinEntrada1 { get; set; }
        public string EntradaTeorica1 { get; set; }
        public string InicioSalida1 { get; set; }
        public string FinSalida1 { get; set; }
        public string SalidaTeorica1 { get; set; }
        public string ObligatorioDesde1 { get; set; }
        public string ObligatorioHasta1 { get; set; }
        public int TotalPrimera { get; set; }
        public string InicioEntrada2 { get; set; }
        public string FinEntrada2 { get; set; }
        public string EntradaTeorica2 { get; set; }
        public string InicioSalida2 { get; set; }
        public string FinSalida2 { get; set; }
        public string SalidaTeorica2 { get; set; }
        public string ObligatorioDesde2 { get; set; }
        public string ObligatorioHasta2 { get; set; }
        public int TotalSegunda { get; set; }
        public int TipoHorario { get; set; }
        public string Desde { get; set; }
        public string Hasta { get; set; }
        public bool ControlVariante { get; set; }
        public bool JustificarIncidencias { get; set; }
        public string ObligatorioIdIncidencia { get; set; }
        public bool JustificarIncidenciaEntrada { get; set; }
        public bool JustificarRetrasoCalendario { get; set; }
        public bool JustificarFueraHorario { get; set; }
        public bool ModoInicioIncidenciaFuera { get; set; }
        public bool ModoFinIncidenciaFuera { get; set; }
        public int TiempoFinIncidenciaFuera { get; set; }
        public string IdInterrupcion { get; set; }
        public bool ForzarMinimoFestivo { get; set; }
        public bool JustificarSoloSesion { get; set; }
        public bool HorarioExtendido { get; set; }
        public bool JustificarTiempoSesion { get; set; }
        public bool Equals(Horarios y)
        {
            return Codigo == y.Codigo;
        }

        public override int GetHashCode()
        {
            // Codigo must be set before the object is hashed or stored in a hashed collection,
            // since calling GetHashCode on a null string throws NullReferenceException.
            return Codigo.GetHashCode();
        }
    }

    /// <summary>
    /// Every property is part of the key, so two rows are duplicates only when all six values
    /// match.
    /// </summary>
    public class HorariosES : IEquatable<HorariosES>
    {
        public string IdHorario { get; set; }
        public int Tipo { get; set; }
        public string Desde { get; set; }
        public string Hasta { get; set; }
        public string Redondeada { get; set; }
        public string IdTipoDia { get; set; }
        public bool Equals(HorariosES y)
        {
            return Desde == y.Desde && Hasta == y.Hasta && IdHorario == y.IdHorario && IdTipoDia == y.IdTipoDia && Redondeada == y.Redondeada && Tipo == y.Tipo;
        }

        public override int GetHashCode()
        {
            // Tipo is formatted last as digits. Null string properties vanish from the formatted
            // text, so only Equals distinguishes null from an empty string.
            return string.Format("{0}{1}{2}{3}{4}{5}", Desde, Hasta, IdHorario, IdTipoDia, Redondeada, Tipo).GetHashCode();
        }
    }
    
    /// <summary>
    /// The key is IdHorarioPadre with IdVariante; IdHorario and Descripcion are ignored.
    /// </summary>
    public class HorarioVariantes : IEquatable<HorarioVariantes>
    {
        public string IdHorarioPadre { get; set; }
        public string IdVariante { get; set; }
        public string IdHorario { get; set; }
        public string Descripcion { get; set; }
        public bool Equals(HorarioVariantes y)
        {
            return IdHorarioPadre == y.IdHorarioPadre && IdVariante == y.IdVariante;
        }

        public override int GetHashCode()
        {
            // The parts are concatenated in the opposite order to the Equals comparison. This
            // keeps hashing consistent, because both methods use the same two properties.
            return string.Format("{0}{1}", IdVariante, IdHorarioPadre).GetHashCode();
        }
    }
    
    /// <summary>
    /// Estado is left out of the key, so it can be updated on an element stored in a HashSet
    /// without moving its hash. Changing any of the four key properties while the element is stored
    /// leaves it under its old hash, and Contains will then miss it.
    /// </summary>
    public class HuellasEstado : IEquatable<HuellasEstado>
    {
        public string IdTerminal { get; set; }
        public string IdHuella { get; set; }
        public int Estado { get; set; }
        public string IdEmpleado { get; set; }
        public string Algoritmo { get; set; }
        public bool Equals(HuellasEstado y)
        {
            return IdTerminal == y.IdTerminal && IdHuella == y.IdHuella && IdEmpleado == y.IdEmpleado && Algoritmo == y.Algoritmo;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1}{2}{3}", Algoritmo, IdEmpleado, IdHuella, IdTerminal).GetHashCode();
        }
    }
    
    /// <summary>
    /// Identity is Codigo alone; the flags and limits are ignored by equality.
    /// </summary>
    public class Incidencias : IEquatable<Incidencias>
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public bool Apertura { get; set; }
        public int Tipo { get; set; }
        public bool Valorada { get; set; }
        public bool GeneraHistorico { get; set; }
        public bool PermiteFichaje { get; set; }
        public bool Extensible { get; set; }
        public bool DescuentaHorasEstandar { get; set; }
        public int MaximoDias { get; set; }
        public int VecesPermitidas { get; set; }
        public int Icono { get; set; }

        public bool Equals(Incidencias y)
        {
            return Codigo == y.Codigo;
        }

        public override int GetHashCode()
        {
            // A null Codigo throws here, so the key must be filled before the object goes into a
            // hashed collection.
            return Codigo.GetHashCode();
        }
    }
    
    /// <summary>
    /// Operacion is not part of the key, so one incidence–accumulator pair can appear only once in
    /// a set, whatever its operation.
    /// </summary>
    public class IncidenciasAcumuladores :IEquatable<IncidenciasAcumuladores>
    {
        public string IdIncidencia { get; set; }
        public int Operacion { get; set; }
        public string IdAcumulador { get; set; }
        public bool Equals(IncidenciasAcumuladores y)
        {
            return IdAcumulador == y.IdAcumulador && IdIncidencia == y.IdIncidencia;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1}", IdIncidencia, IdAcumulador).GetHashCode();
        }
    }
    
    /// <summary>
    /// Identity is IdIncidencia alone, so a set holds at most one CodigoInterno per incidence.
    /// </summary>
    public class IncidenciasRelacionInt :IEquatable<IncidenciasRelacionInt>
    {
        public string IdIncidencia { get; set; }
        public string CodigoInterno { get; set; }
        public bool Equals(IncidenciasRelacionInt y)
        {
            return IdIncidencia == y.IdIncidencia;
        }

        public override int GetHashCode()
        {
            // A null IdIncidencia throws NullReferenceException on hashing.
            return IdIncidencia.GetHashCode();
        }
    }
    
    /// <summary>
    /// Identity is Codigo alone; the two time ranges and their incidences are ignored.
    /// </summary>
    public class Interrupciones : IEquatable<Interrupciones>
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public string HoraInicio1 { get; set; }
        public string HoraFin1 { get; set; }
        public string Incidencia1 { get; set; }
        public string HoraInicio2 { get; set; }
        public string HoraFin2 { get; set; }
        public string Incidencia2 { get; set; }
        public bool Equals(Interrupciones y)
        {
            return Codigo == y.Codigo;
        }

        public override int GetHashCode()
        {
            return Codigo.GetHashCode();
        }
    }
    
    /// <summary>
    /// Identity is Codigo alone, so Descripcion can change without affecting equality.
    /// </summary>
    public class Perfiles : IEquatable<Perfiles>
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        
        public bool Equals(Perfiles y)
        {
            return Codigo == y.Codigo;
        }

        public override int GetHashCode()
        {
            return Codigo.GetHashCode();
        }
    }
    
    /// <summary>
    /// All eight properties form the key, so a record is a duplicate only when every value matches.
    /// </summary>
    public class PerfilesAcceso : IEquatable<PerfilesAcceso>
    {
        public int Publico { get; set; }
        public string IdTerminal { get; set; }
        public int Acceso { get; set; }
        public int Tipo { get; set; }
        public string Opcion1 { get; set; }
        public string Opcion2 { get; set; }
        public string Opcion3 { get; set; }
        public string IdPerfil { get; set; }
        public bool Equals(PerfilesAcceso y)
        {
            return Publico == y.Publico && IdTerminal == y.IdTerminal && Acceso == y.Acceso && Tipo == y.Tipo && Opcion1 == y.Opcion1 && Opcion2 == y.Opcion2 && Opcion3 == y.Opcion3 && IdPerfil == y.IdPerfil;
        }

        public override int GetHashCode()
        {
            // Publico, Acceso and Tipo are ints formatted as plain digits with no separator.
            // Different digit splits across neighbouring values can therefore give the same
            // string, which costs only a collision.
            return string.Format("{0}{1}{2}{3}{4}{5}{6}{7}", Publico, IdTerminal, Acceso, Tipo, Opcion1, Opcion2, Opcion3, IdPerfil).GetHashCode();
        }
    }
    
    /// <summary>
    /// All four properties are compared, including the Publico flag.
    /// </summary>
    public class PerfilesCostes : IEquatable<PerfilesCostes>
    {
        public bool Publico { get; set; }
        public string IdTipoDia { get; set; }
        public string IdCoste { get; set; }
        public string IdPerfil { get; set; }
        public bool Equals(PerfilesCostes y)
        {
            return Publico == y.Publico && IdTipoDia == y.IdTipoDia && IdCoste == y.IdCoste && IdPerfil == y.IdPerfil;
        }

        public override int GetHashCode()
        {
            // Publico formats as "True" or "False" at the front of the hashed string.
            return string.Format("{0}{1}{2}{3}", Publico, IdTipoDia, IdCoste, IdPerfil).GetHashCode();
        }
    }
    
    /// <summary>
    /// All seven properties are compared, so every field is part of the key.
    /// </summary>
    public class PerfilesES :IEquatable<PerfilesES>
    {
        public bool Publico { get; set; }
        public int Tipo { get; set; }
        public string Desde { get; set; }
        public string Hasta { get; set; }
        public string Redondeada { get; set; }
        public string IdTipoDia { get; set; }
        public string IdPerfil { get; set; }
        public bool Equals(PerfilesES y)
        {
            return Publico == y.Publico && Tipo == y.Tipo && Desde == y.Desde && Hasta == y.Hasta && Redondeada == y.Redondeada && IdTipoDia == y.IdTipoDia && IdPerfil == y.IdPerfil;
        }

        /// <summary>
        /// Builds the string from this instance's seven properties, the same set Equals compares.
        /// </summary>
        public int GetHashCode(PerfilesES obj)
        {
            return string.Format("{0}{1}{2}{3}{4}{5}{6}", Publico, Tipo, Desde, Hasta, Redondeada, IdTipoDia, IdPerfil).GetHashCode();
        }

        public override int GetHashCode()
        {
            // Delegates to the overload above, passing this instance.
            return GetHashCode(this);
        }
    }
    
    /// <summary>
    /// Indice is excluded from both Equals and GetHashCode. Rows with identical content but
    /// different Indice values are duplicates.
    /// </summary>
    public class PerfilesForzarAcceso : IEquatable<PerfilesForzarAcceso>
    {
        public int Indice { get; set; }
        public bool Publico { get; set; }
        public string IdTipoDia { get; set; }
        public string Desde { get; set; }
        public string Hasta { get; set; }
        public string IdPerfil { get; set; }
        public bool Equals(PerfilesForzarAcceso other)
        {
            // A null other throws NullReferenceException, since its properties are read directly.
            return Publico == other.Publico && IdTipoDia == other.IdTipoDia && Desde == other.Desde && Hasta == other.Hasta && IdPerfil == other.IdPerfil;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1}{2}{3}{4}", Publico, IdTipoDia, Desde, Hasta, IdPerfil).GetHashCode();
        }
    }
    
    /// <summary>
    /// Tipo is excluded from both Equals and GetHashCode, so two entries that differ only in Tipo
    /// collapse into one in a set.
    /// </summary>
    public class PerfilesIncidencias : IEquatable<PerfilesIncidencias>
    {
        public string IdPerfil { get; set; }
        public bool Publico { get; set; }
        public string IdIncidencia { get; set; }
        public string Desde { get; set; }
        public string Hasta { get; set; }
        public string IdTipoDia { get; set; }
        public int Tipo { get; set; }
        public bool Equals(PerfilesIncidencias other)
        {
            return IdPerfil == other.IdPerfil && Publico == other.Publico && IdIncidencia == other.IdIncidencia && Desde == other.Desde && Hasta == other.Hasta && IdTipoDia == other.IdTipoDia;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1}{2}{3}{4}{5}", IdPerfil, Publico, IdIncidencia, Desde, Hasta, IdTipoDia).GetHashCode();
        }
    }
    
    /// <summary>
    /// All four properties form the key.
    /// </summary>
    public class PerfilesInterrupciones : IEquatable<PerfilesInterrupciones>
    {
        public bool Publico { get; set; }
        public string IdInterrupcion { get; set; }
        public string IdTipoDia { get; set; }
        public string IdPerfil { get; set; }
        public bool Equals(PerfilesInterrupciones other)
        {
            return Publico == other.Publico && IdInterrupcion == other.IdInterrupcion && IdTipoDia == other.IdTipoDia && IdPerfil == other.IdPerfil;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1}{2}{3}", Publico, IdInterrupcion, IdTipoDia, IdPerfil).GetHashCode();
        }
    }
    
    /// <summary>
    /// All seven properties are compared, including the numeric limits. Changing VecesPermitidas,
    /// TiempoPermitido or Periodo on an element already stored in a HashSet changes its hash.
    /// </summary>
    public class PerfilesSaldos : IEquatable<PerfilesSaldos>
    {
        public bool Publico { get; set; }
        public int VecesPermitidas { get; set; }
        public int TiempoPermitido { get; set; }
        public int Periodo { get; set; }
        public string IdPerfil { get; set; }
        public string IdAcumulador { get; set; }
        public string Anho { get; set; }
        public bool Equals(PerfilesSaldos other)
        {
            return Publico == other.Publico && VecesPermitidas == other.VecesPermitidas && TiempoPermitido == other.TiempoPermitido && Periodo == other.Periodo && IdPerfil == other.IdPerfil && IdAcumulador == other.IdAcumulador && Anho == other.Anho;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1}{2}{3}{4}{5}{6}", Publico, VecesPermitidas, TiempoPermitido, Periodo, IdPerfil, IdAcumulador, Anho).GetHashCode();
        }
    }
    
    /// <summary>
    /// Desde and Hasta are DateTime values here rather than strings, which changes how they compare
    /// and hash.
    /// </summary>
    public class PerfilesSinAcceso : IEquatable<PerfilesSinAcceso>
    {
        public int Publico { get; set; }
        public string IdTipoDia { get; set; }
        public DateTime Desde { get; set; }
        public DateTime Hasta { get; set; }
        public string IdPerfil { get; set; }
        public bool Equals(PerfilesSinAcceso other)
        {
            // DateTime == compares ticks and ignores Kind, so the same clock time marked Local and
            // Utc counts as equal.
            return Publico == other.Publico && IdTipoDia == other.IdTipoDia && Desde == other.Desde && Hasta == other.Hasta && IdPerfil == other.IdPerfil;
        }

        public override int GetHashCode()
        {
            // The DateTimes are formatted with the current culture's default pattern, which shows
            // no fraction of a second. Values that differ only by milliseconds are therefore
            // unequal but hash alike. Equal values always produce equal strings under the same
            // culture.
            return string.Format("{0}{1}{2}{3}{4}", Publico, IdTipoDia, Desde, Hasta, IdPerfil).GetHashCode();
        }
    }
    
    /// <summary>
    /// All four properties form the key.
    /// </summary>
    public class PerfilesVarios : IEquatable<PerfilesVarios>
    {
        public bool Publico { get; set; }
        public int AsignacionCostes { get; set; }
        public string AusenciaIncidencia { get; set; }
        public string IdPerfil { get; set; }
        public bool Equals(PerfilesVarios other)
        {
            return Publico == other.Publico && AsignacionCostes == other.AsignacionCostes && AusenciaIncidencia == other.AusenciaIncidencia && IdPerfil == other.IdPerfil;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1}{2}{3}", Publico, AsignacionCostes, AusenciaIncidencia, IdPerfil).GetHashCode();
        }
    }
    
    /// <summary>
    /// Identity is Mes alone, so Desde and Hasta are ignored.
    /// </summary>
    public class PeriodosPresencia : IEquatable<PeriodosPresencia>
    {
        public string Mes { get; set; }
        public string Desde { get; set; }
        public string Hasta { get; set; }
        public bool Equals(PeriodosPresencia other)
        {
            return Mes == other.Mes;
        }

        public override int GetHashCode()
        {
            // A null Mes throws NullReferenceException on hashing.
            return Mes.GetHashCode();
        }
    }
    
    /// <summary>
    /// Identity is Codigo alone. Connection details, stamps and flags can change without affecting
    /// equality.
    /// </summary>
    public class Terminales : IEquatable<Terminales>
    {
        public string Codigo { get; set; }
        public int Modelo { get; set; }
        public string Descripcion { get; set; }
        public string IP { get; set; }
        public int Puerto { get; set; }
        public bool Ethernet { get; set; }
        public string NumeroSerie { get; set; }
        public string Utc { get; set; }
        public bool EnablePush { get; set; }
        public bool ApplyDST { get; set; }
        public string AFDMonth { get; set; }
        public string AFDWeek { get; set; }
        public string AFDDay { get; set; }
        public string AFDHour { get; set; }
        public string ABDMonth { get; set; }
        public string ABDWeek { get; set; }
        public string ABDDay { get; set; }
        public string ABDHour { get; set; }
        public string AttLogStamp { get; set; }
        public string OpLogStamp { get; set; }
        public string UserInfoStamp { get; set; }
        public string AttPhotoStamp { get; set; }
        public int PushVersion { get; set; }
        public bool UpdateUsers { get; set; }
        public string FechaUltimaConexion { get; set; }
        public string HoraUltimaConexion { get; set; }
        public int Protocolo { get; set; }
        public bool Sincronizado { get; set; }
        public int Tipo { get; set; }
        public int Workcode { get; set; }
        public bool TiempoReal { get; set; }
        public int ModoEntradaSalida { get; set; }
        
        public bool Equals(Terminales other)
        {
            return Codigo == other.Codigo;
        }

        public override int GetHashCode()
        {
            return Codigo.GetHashCode();
        }
    }
    
    /// <summary>
    /// The key is the pair NumeroSerie and Id.
    /// </summary>
    public class TerminalesComandos : IEquatable<TerminalesComandos>
    {
        /// <summary>
        /// Backing field, so the Id setter can also update Fields.
        /// </summary>
        private long m_id;

        public TerminalesComandos()
        {
            // Creates Fields up front so the Id setter always has an object to write IdComando
            // into.
            Fields = new TerminalesComandosCampos();
        }
        public bool Enviado { get ; set ; }
        public long TimeStamp { get ; set ; }
        public long Id { 
            get { return m_id;}
            set
            {
                m_id = value;
                // Keeps Fields.IdComando equal to Id, so TerminalesComandosCampos equality follows
                // the command's. If Fields is replaced later, the new object keeps its own
                // IdComando until Id is set again, and a null Fields makes this line throw. For
                // that reason, assign Fields before Id.
                Fields.IdComando = value;
            }
        }
        public DeviceCommandType TypeOfCommand { get; set; }
        public string NumeroSerie { get; set; }
        /// <summary>
        /// The public setter can replace the object the constructor created, and nothing re-syncs
        /// IdComando here.
        /// </summary>
        public TerminalesComandosCampos Fields { get; set; }
        public DataOperationAction Action { get; set; }

        public bool Equals(TerminalesComandos other)
        {
            return NumeroSerie==other.NumeroSerie && Id == other.Id;
        }

        public override int GetHashCode()
        {
            // Id is a long formatted as digits after the serial number, with no separator between
            // them.
            return string.Format("{0}{1}", NumeroSerie, Id).GetHashCode();
        }
    }
    
    /// <summary>
    /// Holds the set of fields attached to one command, identified by IdComando.
    /// </summary>
    public class TerminalesComandosCampos : IEquatable<TerminalesComandosCampos>
    {
        /// <summary>
        /// A HashSet holds each DeviceCommandField at most once, judged by that type's own
        /// equality.
        /// </summary>
        private System.Collections.Generic.HashSet<DeviceCommandField> m_fields;

        public TerminalesComandosCampos()
        {
            m_fields = new System.Collections.Generic.HashSet<DeviceCommandField>();
        }
        public long IdComando { get ; set ; }
        public System.Collections.Generic.HashSet<DeviceCommandField> Fields 
        {
            get { return m_fields;}
            // Accepts any set, including null, and replaces the one created in the constructor.
            set { m_fields = value; }
        }

        public bool Equals(TerminalesComandosCampos other)
        {
            // Equality ignores the contents of Fields, so two objects with the same IdComando are
            // equal even when their field sets differ.
            return IdComando == other.IdComando;
        }

        public override int GetHashCode()
        {
            return IdComando.GetHashCode();
        }
    }
    
    /// <summary>
    /// The key is Codigo with IdTerminal, so the same Codigo under two terminals makes two distinct
    /// records. The seven ranges and their Sin flags do not affect equality.
    /// </summary>
    public class TerminalesFranjas: IEquatable<TerminalesFranjas>
    {
        public string Codigo { get; set; }
        public string IdTerminal { get; set; }
        public string Descripcion { get; set; }
        public string Desde1 { get; set; }
        public string Hasta1 { get; set; }
        public bool Sin1 { get; set; }
        public string Desde2 { get; set; }
        public string Hasta2 { get; set; }
        public bool Sin2 { get; set; }
        public string Desde3 { get; set; }
        public string Hasta3 { get; set; }
        public bool Sin3 { get; set; }
        public string Desde4 { get; set; }
        public string Hasta4 { get; set; }
        public bool Sin4 { get; set; }
        public string Desde5 { get; set; }
        public string Hasta5 { get; set; }
        public bool Sin5 { get; set; }
        public string Desde6 { get; set; }
        public string Hasta6 { get; set; }
        public bool Sin6 { get; set; }
        public string Desde7 { get; set; }
        public string Hasta7 { get; set; }
        public bool Sin7 { get; set; }

        public bool Equals(TerminalesFranjas other)
        {
            return Codigo == other.Codigo && IdTerminal == other.IdTerminal;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1}", Codigo, IdTerminal).GetHashCode();
        }
    }
    
    /// <summary>
    /// The key is Codigo with IdTerminal; Descripcion and the three franja references are ignored.
    /// </summary>
    public class TerminalesGrupos: IEquatable<TerminalesGrupos>
    {
        public int Codigo { get; set; }
        public string IdTerminal { get; set; }
        public string Descripcion { get; set; }
        public string IdFranja1 { get; set; }
        public string IdFranja2 { get; set; }
        public string IdFranja3 { get; set; }

        public bool Equals(TerminalesGrupos other)
        {
            return Codigo == other.Codigo && IdTerminal == other.IdTerminal;
        }

        public override int GetHashCode()
        {
            // Codigo is formatted as digits. Codigo 1 with IdTerminal "23" and Codigo 12 with
            // IdTerminal "3" both give "123" and share a hash, while Equals still separates them.
            return string.Format("{0}{1}", Codigo, IdTerminal).GetHashCode();
        }
    }
    
    /// <summary>
    /// The key is IdTerminal, Fecha, Hora and TipoOperacion; IdAdmin and Valor1 through Valor4 are
    /// ignored.
    /// </summary>
    public class TerminalesOperaciones: IEquatable<TerminalesOperaciones>
    {
        public string IdTerminal { get; set; }
        public string Fecha { get; set; }
        public string Hora { get; set; }
        public int TipoOperacion { get; set; }
        public string IdAdmin { get; set; }
        public string Valor1 { get; set; }
        public string Valor2 { get; set; }
        public string Valor3 { get; set; }
        public string Valor4 { get; set; }
        public bool Equals(TerminalesOperaciones y)
        {
            return IdTerminal == y.IdTerminal && Fecha == y.Fecha && Hora == y.Hora && TipoOperacion == y.TipoOperacion;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1}{2}{3}", IdTerminal, Fecha,Hora, TipoOperacion).GetHashCode();
        }
    }
    
    /// <summary>
    /// Hasta is not part of the key. Two ranges on the same terminal with the same Desde are equal
    /// whatever their end, and a set keeps the first one added.
    /// </summary>
    public class TerminalesSinAcceso: IEquatable<TerminalesSinAcceso>
    {
        public string IdTerminal { get; set; }
        public string Desde { get; set; }
        public string Hasta { get; set; }

        public bool Equals(TerminalesSinAcceso other)
        {
            return IdTerminal == other.IdTerminal && Desde == other.Desde;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1}", IdTerminal, Desde).GetHashCode();
        }
    }
    
    /// <summary>
    /// The key is IdTerminal with TeclaFuncion, so a set holds one IdIncidencia per key on each
    /// terminal.
    /// </summary>
    public class TerminalesTeclasFuncion : IEquatable<TerminalesTeclasFuncion>
    {
        public string IdTerminal { get; set; }
        public string TeclaFuncion { get; set; }
        public string IdIncidencia { get; set; }

        public bool Equals(TerminalesTeclasFuncion other)
        {
            return IdTerminal == other.IdTerminal && TeclaFuncion == other.TeclaFuncion;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1}", IdTerminal, TeclaFuncion).GetHashCode();
        }
    }
    
    /// <summary>
    /// Identity is Codigo alone; Descripcion and Laborable are ignored.
    /// </summary>
    public class TipoDia : IEquatable<TipoDia>
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public bool Laborable { get; set; }

        public bool Equals(TipoDia other)
        {
            return Codigo == other.Codigo;
        }

        public override int GetHashCode()
        {
            // A null Codigo throws NullReferenceException on hashing.
            return Codigo.GetHashCode();
        }
    }
    
    /// <summary>
    /// Identity is Codigo alone.
    /// </summary>
    public class Ubicaciones : IEquatable<Ubicaciones>
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }

        public bool Equals(Ubicaciones other)
        {
            return Codigo == other.Codigo;
        }

        public override int GetHashCode()
        {
            return Codigo.GetHashCode();
        }
    }
}
