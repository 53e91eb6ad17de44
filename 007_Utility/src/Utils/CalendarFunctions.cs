using System;
using System.Globalization;
using Utility.Idioma;

namespace Utils
{
    /// <summary>
    /// Métodos estáticos útiles para trabajar con el calendario.
    /// </summary>
    public static class CalendarFunctions
    {
        #region Métodos Públicos
        /// <summary>
        /// Obtiene la fecha del lunes de la semana donde se encuentre la fecha enviada como parámetro.
        /// </summary>
        /// <param name="date">Fecha que se enviará como parámetro</param>
        /// <returns>Fecha del lunes de la semana en la cual reside la fecha fecha enviada como parámetro.</returns>
        public static DateTime GetWeekStart(DateTime date)
        {
            // Walks back to Monday, at most six steps; a Monday is returned as is.
            while (date.DayOfWeek != DayOfWeek.Monday)
            {
                date = date.AddDays(-1);
            }

            return date;
        }

        /// <summary>
        /// Obtiene la fecha del domingo de la semana donde se encuentre la fecha enviada como parámetro.
        /// </summary>
        /// <param name="date">Fecha que se enviará como parámetro</param>
        /// <returns>Fecha del domingo de la semana en la cual reside la fecha fecha enviada como parámetro.</returns>
        public static DateTime GetWeekEnding(DateTime date)
        {
            while ((int)date.DayOfWeek != (int)DayOfWeek.Sunday)
            {
                date = date.AddDays(1);
            }

            return date;
        }

        /// <summary>
        /// Obtiene la fecha del lunes de la semana indicada por su número y su año.
        /// </summary>
        /// <param name="week">Número de la semana en el año</param>
        /// <param name="year">Año donde se encuentra la semana</param>
        /// <returns>Fecha del lunes de la semana indicada.</returns>
        public static DateTime GetWeekStart(int week, int year)
        {
            string tDate = string.Empty;

            int day_of_week = GetDayOfWeek(new DateTime(year, 1, 1));

            int year_week = GetYearWeek(new DateTime(year, 1, 1));

            // Monday on or before 1 January; week 1 is the week that contains 1 January. For
            // example, if 1 January is a Thursday, week 1 starts on 29 December of the year
            // before.
            DateTime start_week = new DateTime(year, 1, 1).AddDays(-day_of_week);

            week--;

            return start_week.AddDays(7 * week);
        }

        /// <summary>
        /// Obtiene la fecha del domingo de la semana indicada por su número y su año.
        /// </summary>
        /// <param name="week">Número de la semana en el año</param>
        /// <param name="year">Año donde se encuentra la semana</param>
        /// <returns>Fecha del domingo de la semana indicada.</returns>
        public static DateTime GetWeekEnding(int week, int year)
        {
            string tDate = string.Empty;

            int day_of_week = GetDayOfWeek(new DateTime(year, 1, 1));

            int year_week = GetYearWeek(new DateTime(year, 1, 1));

            DateTime start_week = new DateTime(year, 1, 1).AddDays(-day_of_week);

            week--;
            // Monday of the requested week plus 6 days, giving its Sunday.
            return start_week.AddDays(7 * week + 6);
        }

        /// <summary>
        /// Determina si la fecha enviada como parámetro es el último día de la semana.
        /// </summary>
        /// <param name="curDay">Fecha que se desea comprobar.</param>
        /// <returns>Verdadero si la fecha enviada como parámetro es el último día de la semana.</returns>
        public static bool DayIsLastInWeek(DateTime curDay)
        {
            return curDay.DayOfWeek == DayOfWeek.Sunday;
        }

        /// <summary>
        /// Determina si la fecha enviada como parámetro es el último día del año.
        /// </summary>
        /// <param name="curDay">Fecha que se desea comprobar.</param>
        /// <returns>Verdaero si la fecha enviada como parámetro es el último día del año, Falso en otro caso.</returns>
        public static bool DayIsLastInYear(DateTime curDay)
        {
            return (curDay.Day == 31 && curDay.Month == 12);
        }

        /// <summary>
        /// Determina si la fecha enviada como parámetro es el último día del mes
        /// </summary>
        /// <param name="curDay">Fecha a comprobar</param>
        /// <returns>Returna true de la fecha enviada como parámetro es el ultimo día del mes</returns>
        public static bool DayIsLastInMonth(DateTime curDay)
        {
            return (DateTime.DaysInMonth(curDay.Year, curDay.Month) == curDay.Day);
        }

        /// <summary>
        /// Obtiene el número de la semana en el año a la cual pertenece la fecha en cuestión.
        /// </summary>
        public static int GetYearWeek(DateTime date, CalendarWeekRule weekRule, DayOfWeek dayOfWeek)
        {
            CultureInfo currentCulture = CultureInfo.CurrentCulture;
            return currentCulture.Calendar.GetWeekOfYear(date, weekRule, dayOfWeek);
        }

        /// <summary>
        /// Obtiene el número de la semana en el año a la cual pertenece la fecha en cuestión.
        /// </summary>
        public static int GetYearWeek(DateTime time)
        {
            CultureInfo currentCulture = CultureInfo.CurrentCulture;
            // Depends on the current thread culture's rules, which may differ from the
            // Monday-based weeks used by GetWeekStart(int, int).
            return currentCulture.Calendar.GetWeekOfYear(time, currentCulture.DateTimeFormat.CalendarWeekRule, currentCulture.DateTimeFormat.FirstDayOfWeek);
        }

        /// <summary>
        /// Obtiene las fechas donde comienza y termina la semana enviada como parámetro
        /// </summary>
        /// <param name="week">Número de la semana en el año (1-52)</param>
        /// <param name="year">Año donde se encuentra el número de la semana</param>
        /// <returns>String con la fecha de inicio y la de fin de la semana separadas por coma</returns>
        public static string GetWeekLimits(int week, int year)
        {
            string tDate = string.Empty;

            int day_of_week = GetDayOfWeek(new DateTime(year, 1, 1));

            int year_week = GetYearWeek(new DateTime(year, 1, 1));

            DateTime start_week = new DateTime(year, 1, 1).AddDays(-day_of_week);

            week--;
            DateTime weekStart = start_week.AddDays(7 * week);

            return weekStart.ToString(Utility.Idioma.Miscelanea.DateFormat) + "," + start_week.AddDays(7 * week + 6).ToString(Utility.Idioma.Miscelanea.DateFormat);
        }

        /// <summary>
        /// Método que devuelve la cadena de texto correspondiente a un número de semana
        /// </summary>
        /// <param name="week">Número de semana en el año</param>
        /// <param name="year">Año donde se encuentra la semana</param>
        /// <returns>Cadena de texto de la forma: 'Semana # : [fecha limite inferior] - [fecha limite superior]'</returns>
        public static string SetWeekLimitsShort(int week, int year)
        {
            string tDate = string.Empty;
            int day_of_week = GetDayOfWeek(new DateTime(year, 1, 1));
            int year_week = GetYearWeek(new DateTime(year, 1, 1));
            DateTime start_week = new DateTime(year, 1, 1).AddDays(-day_of_week);
            week--;
            tDate = String.Format("{0} {1}: {2} - {3}", Miscelanea.Week, week + 1, Conversor.DateToString(start_week.AddDays(7 * week), Utility.Idioma.Miscelanea.DateFormat), Conversor.DateToString(start_week.AddDays(7 * week + 6), Utility.Idioma.Miscelanea.DateFormat));
            day_of_week = 0;
            return tDate;
        }

        /// <summary>
        /// Método que devuelve la cadena de texto correspondiente a un número de semana
        /// </summary>
        /// <param name="week">Número de semana en el año</param>
        /// <param name="year">Año donde se encuentra la semana</param>
        /// <returns>Cadena de texto de la forma: 'Semana # : [fecha limite inferior] - [fecha limite superior]'</returns>
        public static string SetWeekLimits(int week, int year)
        {
            string tDate = string.Empty;
            int day_of_week = GetDayOfWeek(new DateTime(year, 1, 1));
            int year_week = GetYearWeek(new DateTime(year, 1, 1));
            DateTime start_week = new DateTime(year, 1, 1).AddDays(-day_of_week);
            week--;
            tDate = String.Format("{0} {1}: {2} - {3}", Texto.Week, week + 1, SetMonthName(start_week.AddDays(7 * week)), SetMonthName(start_week.AddDays(7 * week + 6)));
            return tDate;
        }

        private static string SetMonthName(DateTime date)
        {
            return date.ToString("dd") + " " + Utility.Idioma.Miscelanea.Of + " " + GetMonthName(date.Month);
        }

        /// <summary>
        /// Obtiene el número del día de la semana regulado a como la semana en español comienza desde lunes y no en domingo.
        /// </summary>
        private static int GetDayOfWeek(DateTime date)
        {
            if ((int)date.DayOfWeek == 0)
            {
                // Remaps Sunday=0 to a Monday-based index: Monday 0 through Sunday 6.
                return 6;
            }
            return ((int)date.DayOfWeek) - 1;
        }

        /// <summary>
        /// Obtiene el nombre del mes a partir del valor en digitos entre 1 y 12.
        /// </summary>
        /// <param name="month">Mes del año (1-12)</param>
        /// <returns>Cadena de texto que representa al mes</returns>
        public static string GetMonthName(int month)
        {
            string tName = string.Empty;

            switch (month)
            {
                case 1:
                    return Texto.Month1;
                case 2:
                    return Texto.Month2;
                case 3:
                    return Texto.Month3;
                case 4:
                    return Texto.Month4;
                case 5:
                    return Texto.Month5;
                case 6:
                    return Texto.Month6;
                case 7:
                    return Texto.Month7;
                case 8:
                    return Texto.Month8;
                case 9:
                    return Texto.Month9;
                case 10:
                    return Texto.Month10;
                case 11:
                    return Texto.Month11;
                case 12:
                    return Texto.Month12;
                default:
                    // Months outside 1 to 12 give an empty string.
                    return tName;
            }
        }

        /// <summary>
        /// Indica si el formato de fecha enviado como parámetro es válido.
        /// </summary>
        /// <param name="value">Cadena con la fecha a comprobar</param>
        /// <returns>Verdadero si la cadena es una fecha válida.</returns>
        public static bool IsValidDate(string value)
        {
            if (Functions.IsNumeric(value) && value.Length >= 8)
            {
                // Expects yyyyMMdd; a numeric string shorter than 8 characters is rejected.
                int year = Conversor.StringToInt(value.Substring(0, 4));
                int month = Conversor.StringToInt(value.Substring(4, 2));

                // DaysInMonth throws for year 0.
                if (month < 13 && month > 0 && Conversor.StringToInt(value.Substring(6, 2)) > 0 && Conversor.StringToInt(value.Substring(6, 2)) <= DateTime.DaysInMonth(year, month))
                    return true;

            }
            return false;
        }

        /// <summary>
        /// Indica si el formato de hora enviado como parámetro es válido.
        /// </summary>
        /// <param name="value">Cadena con la hora a comprobar</param>
        /// <returns>Verdadero si la cadena es una hora válida.</returns>
        public static bool IsValidTime(string value)
        {

            if (Functions.IsNumeric(value) && (value.Length == 4 || value.Length >= 6))
            {
                int hour = Conversor.StringToInt(value.Substring(0, 2));

                // Accepts HHmm or HHmmss; other short lengths are rejected.
                if (hour < 24 && Conversor.StringToInt(value.Substring(2, 2)) < 60)
                    if (value.Length == 4)
                    {
                        return true;
                    }
                    else if (Conversor.StringToInt(value.Substring(4, 2)) < 60)
                        return true;

            }
            return false;
        }

        /// <summary>
        /// Obtiene la inicial del día a partir del enumerador filtrado del mismo
        /// </summary>
        /// <param name="day">Día de la semana</param>
        /// <returns>Retorna la inicial del día</returns>
        public static string GetDayInitial(DayOfWeek day)
        {
            switch (day)
            {
                case DayOfWeek.Monday:
                    return Texto.DayInitial1;
                case DayOfWeek.Tuesday:
                    return Texto.DayInitial2;
                case DayOfWeek.Wednesday:
                    return Texto.DayInitial3;
                case DayOfWeek.Thursday:
                    return Texto.DayInitial4;
                case DayOfWeek.Friday:
                    return Texto.DayInitial5;
                case DayOfWeek.Saturday:
                    return Texto.DayInitial6;
                case DayOfWeek.Sunday:
                    return Texto.DayInitial7;
                default:
                    return Texto.DayInitial1;
            }
        }

        /// <summary>
        /// Obtiene la inicial del día a partir de una fecha dada
        /// </summary>
        /// <param name="day">Día de la semana</param>
        /// <returns>Retorna la inicial del día</returns>
        public static string GetDayInitial(DateTime day)
        {
            return GetDayInitial(day.DayOfWeek);
        }

        /// <summary>
        /// Obtiene el nombre del día a partir del enumerador filtrado del mismo
        /// </summary>
        /// <param name="day">Día de la semana</param>
        /// <returns>Retorna el nombre del día</returns>
        public static string GetDayName(DayOfWeek day)
        {
            switch (day)
            {
                case DayOfWeek.Monday:
                    return Texto.Day1;
                case DayOfWeek.Tuesday:
                    return Texto.Day2;
                case DayOfWeek.Wednesday:
                    return Texto.Day3;
                case DayOfWeek.Thursday:
                    return Texto.Day4;
                case DayOfWeek.Friday:
                    return Texto.Day5;
                case DayOfWeek.Saturday:
                    return Texto.Day6;
                case DayOfWeek.Sunday:
                    return Texto.Day7;
                default:
                    return Texto.Day1;
            }
        }

        /// <summary>
        /// Obtiene el nombre del día a partir de una fecha dada
        /// </summary>
        /// <param name="day">Día de la semana</param>
        /// <returns>Retorna el nombre del día</returns>
        public static string GetDayName(DateTime day)
        {
            return GetDayName(day.DayOfWeek);
        }

        /// <summary>
        /// Obtiene el nombre corto del día a partir del enumerador filtrado del mismo
        /// </summary>
        /// <param name="day">Día de la semana</param>
        /// <returns>Retorna el nombre corto del día</returns>
        public static string GetShortDayName(DayOfWeek day)
        {
            switch (day)
            {
                case DayOfWeek.Monday:
                    return Texto.DayShort1;
                case DayOfWeek.Tuesday:
                    return Texto.DayShort2;
                case DayOfWeek.Wednesday:
                    return Texto.DayShort3;
                case DayOfWeek.Thursday:
                    return Texto.DayShort4;
                case DayOfWeek.Friday:
                    return Texto.DayShort5;
                case DayOfWeek.Saturday:
                    return Texto.DayShort6;
                case DayOfWeek.Sunday:
                    return Texto.DayShort7;
                default:
                    return Texto.DayShort1;
            }
        }

        /// <summary>
        /// Obtiene la inicial del día de la semana a partir de una fecha especificada
        /// </summary>
        /// <param name="day">Día del que se obtiene la inicial</param>
        /// <returns>Retorna la inicial del día de la semana</returns>
        public static string GetShortDayName(DateTime day)
        {
            // Returns the day initial, not the short name given by the DayOfWeek overload.
            return GetDayInitial(day.DayOfWeek);
        }

        /// <summary>
        /// Obtiene el nombre corto del día de la semana a partir de una fecha especificada
        /// </summary>
        /// <param name="day">Día a obtene el nombre corto</param>
        /// <returns>Retorna el nombre corto del día de la semana</returns>
        public static string GetShortDayName(string day)
        {
            return GetShortDayName(Conversor.StringToDate(day).DayOfWeek);
        }

        /// <summary>
        /// Gregorian Easter calculation with integer arithmetic throughout; for example 2024 gives
        /// March 31.
        /// </summary>
        public static DateTime EasterSundayOf(int yearToCheck)
        {
            int yearMinus1900;
            int goldenNumberMinus1, century, centuryMinus1900, centuryDividedBy4, centuryModulo4;
            int moonCorrection, epact, dayCodingNumber, yearDividedBy4, yearModulo4, yearModulo7;
            int easternFormulaConstant, sundayNumber, april, aprilDay;

            yearMinus1900 = yearToCheck % 19;         /* Calculating the Golden Number */
            century = yearToCheck / 100;              /* Compute the Century. We will be working with the Julian calendar until 1582. The following formulae work for the Gregorian calendar. */
            centuryMinus1900 = yearToCheck % 100;
            centuryDividedBy4 = century / 4;          /* Computes # of years w/o a Leap Year (or century mod 4) */
            centuryModulo4 = century % 4;
            moonCorrection = (century + 8) / 25;      /* Corrects and adjusts for the moon's orbit around the earth. */
            epact = (century - moonCorrection + 1) / 3;
            dayCodingNumber = (19 * yearMinus1900 + century - centuryDividedBy4 - epact + 15) % 30; /* Calculates the number of days from March 21 until the Paschal Full Moon. */
            yearDividedBy4 = centuryMinus1900 / 4;    /* The following is an adjustment for leap years: Computes # of years since last leap year, also subtracts century mod 4. */
            yearModulo4 = centuryMinus1900 % 4;
            yearModulo7 = (32 + 2 * centuryModulo4 + 2 * yearDividedBy4
                            - dayCodingNumber - yearModulo4) % 7;/* Computes the number of days from the Paschal Full Moon until the Sunday that begins the Easter Week. */
            easternFormulaConstant = (yearMinus1900 + 11 * dayCodingNumber + 22 * yearModulo7) / 451;
            // This value is the month, 3 or 4, despite its name.
            goldenNumberMinus1 = (dayCodingNumber + yearModulo7 - 7 * easternFormulaConstant + 114) / 31; /* April calucations */
            april = (dayCodingNumber + yearModulo7 - 7 * easternFormulaConstant + 114) % 31 + 1;
            aprilDay = april;

            DateTime easterSunday = new DateTime(yearToCheck, goldenNumberMinus1, aprilDay);

            return easterSunday;
        }
        #endregion
    }
}
