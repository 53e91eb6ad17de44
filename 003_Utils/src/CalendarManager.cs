/*
 * Works out, for one company, which day type applies to an employee on a date and whether that
 * type is a working day. Each answer is cached in per-instance dictionaries, so a repeated
 * question skips the database. A lookup falls through three levels: a row for the employee's own
 * calendar (Publico = 0, keyed by employee id), then a row for the shared calendar (Publico = 1,
 * keyed by calendar id), then the weekday column of the calendar profile. Cache keys are
 * "id;date;0" for employee rows and "id;date;1" for calendar rows, so one calendar answer serves
 * every employee who uses that calendar. The company id is appended to every table name.
 */
using BD;
using System;
using System.Collections.Generic;

namespace Utils
{
    public class CalendarManager : IDisposable
    {
        /// <summary>
        /// Day-type cache for GetDayType, keyed "id;date;0" or "id;date;1"; a -1 from a failed
        /// lookup is stored like any other value.
        /// </summary>
        private Dictionary<string, int> dayTypes;
        /// <summary>
        /// Cache of calendar entries for GetFullDateType, using the same key scheme as dayTypes.
        /// </summary>
        private Dictionary<string, CalendarDays> fullDayTypes;
        /// <summary>
        /// Working-day answers per day-type code; the company is not part of the key because each
        /// instance serves one company.
        /// </summary>
        private Dictionary<string, bool> isWorkingDay;
        private string companyId;
        /// <summary>
        /// Constructor de la clase de calendarios.
        /// </summary>
        /// <param name="company">Identificador de la empresa.</param>
        public CalendarManager(string company)
        {
            dayTypes = new Dictionary<string, int>();
            isWorkingDay = new Dictionary<string, bool>();
            fullDayTypes = new Dictionary<string, CalendarDays>();
            companyId = company;
        }

        /// <summary>
        /// After this the dictionaries are null, so the instance must not be used again.
        /// </summary>
        public void Dispose()
        {
            if (fullDayTypes != null)
            {
                fullDayTypes.Clear();
                fullDayTypes = null;
            }
            if (dayTypes != null)
            {
                dayTypes.Clear();
                dayTypes = null;
            }
            if (isWorkingDay != null)
            {
                isWorkingDay.Clear();
                isWorkingDay = null;
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal; null is returned
        /// as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Obtiene el tipo de día de un empleado.
        /// </summary>
        /// <param name="employeeId">Identificador del empleado.</param>
        /// <param name="date">Fecha a comprobar.</param>
        /// <returns></returns>
        public int GetDayType(string employeeId, DateTime date)
        {
            int result;
            // Only the employee-level cache is checked here; the calendar-level entry is checked
            // inside the three-argument overload once the calendar id is known.
            string key = string.Format("{0};{1};{2}", employeeId, Conversor.DateToString(date), "0");
            if (dayTypes.TryGetValue(key, out result))
            {
                return result;
            }

            // Reads the employee's calendar id; an unknown employee gives -1 and nothing is
            // cached.
            IDB query = IDB.Create($"SELECT IdCalendario FROM EMPLEADOS{companyId} WHERE Codigo = '{EscapeSql(employeeId)}'");
            if (query.Read())
            {
                result = GetDayType(employeeId, query.GetString("IdCalendario"), date);
            }
            else
            {
                result = -1;
            }
            query.CloseReader();
            return result;
        }

        /// <summary>
        /// Obtiene el tipo de día de un empleado.
        /// </summary>
        /// <param name="employeeId">Identificador del empleado.</param>
        /// <param name="date">Fecha a comprobar.</param>
        /// <returns></returns>
        public int GetDayType(string employeeId, string calendarId, DateTime date)
        {
            int result = 0;
            string keyFormat = "{0};{1};{2}"; // IdEmpleado + ";" + Fecha + ";" + 0/1 (0 = empleado, 1 = calendario)
            bool publicCheck = false;
            if (dayTypes.TryGetValue(string.Format(keyFormat, employeeId, Conversor.DateToString(date), "0"), out result))
            {
                return result;
            }

            IDB query = IDB.Create();
            // Employee-specific days are stored in CALENDARIO with IdCalendario equal to the
            // employee id, Publico = 0 and Tipo = 2, and the date is written as yyyyMMdd.
            query.Query(string.Format("SELECT Asociado FROM CALENDARIO{0} WHERE IdCalendario ='{1}' AND Tipo = 2 AND Publico = 0 AND Fecha = '{2}'", companyId, EscapeSql(employeeId), date.ToString("yyyyMMdd")));
            // A row whose Asociado is empty counts as absent, so it also falls through to the next
            // level.
            if (!query.Read() || query.GetString("Asociado") == string.Empty) // Si no está en esta tabla, copiamos los datos de la del calendario.
            {
                // From here on the answer belongs to the shared calendar, so it is cached under
                // the calendar key rather than the employee key.
                publicCheck = true;
                query.CloseReader();
                if (dayTypes.TryGetValue(string.Format(keyFormat, calendarId, Conversor.DateToString(date), "1"), out result))
                {
                    return result;
                }

                if (!query.HasErrors)
                    query.Query(string.Format("SELECT Asociado FROM CALENDARIO{0} WHERE IdCalendario ='{1}' AND Tipo = 2 AND Publico = 1 AND Fecha = '{2}'", companyId, EscapeSql(calendarId), date.ToString("yyyyMMdd")));
                if (!query.Read() || query.GetString("Asociado") == string.Empty)
                {
                    // Indexed by DayOfWeek, where Sunday is 0, so a Monday selects the profile
                    // column Lunes.
                    string[] days = { "Domingo", "Lunes", "Martes", "Miercoles", "Jueves", "Viernes", "Sabado" };
                    query.CloseReader();
                    if (!query.HasErrors)
                        query.Query(string.Format("SELECT {0} AS Asociado FROM CALENDARIO_PERFIL{1} WHERE Codigo = '{2}'", days[(int)date.DayOfWeek], companyId, EscapeSql(calendarId)));
                    query.Read();
                }
            }
            // HasRows reflects whichever query ran last: the employee row, the calendar row or the
            // profile row.
            if (query.HasRows)
            {
                result = Conversor.StringToInt(query.GetString("Asociado", "1"));
            }
            else if (query.HasErrors)
            {
                // A database error gives -1, and it is still cached below, so later calls for the
                // same key return -1 without querying again.
                result = -1;
            }
            else
            {
                // Si aún asi no encuentra el tipo de día, devolverá 1.
                result = 1;
            }
            query.CloseReader();
            if (publicCheck)
            {
                // Both keys were looked up before querying, so Add does not meet an existing entry
                // in this instance.
                dayTypes.Add(string.Format(keyFormat, calendarId, Conversor.DateToString(date), "1"), result);
            }
            else
            {
                dayTypes.Add(string.Format(keyFormat, employeeId, Conversor.DateToString(date), "0"), result);
            }
            return result;
        }

        /// <summary>
        /// Follows the same three-level fall-through as GetDayType, but fills result with the
        /// assigned code, its type and the schedule id. The date is the already formatted string,
        /// used in both the queries and the cache key. Returns false when a query reports an error.
        /// </summary>
        public bool GetFullDateType(string date, string employeeId, string calendarId, ref CalendarDays result)
        {
            string keyFormat = "{0};{1};{2}";
            if (fullDayTypes.TryGetValue(string.Format(keyFormat, employeeId, date, "0"), out result))
            {
                return true;
            }
            bool publicCheck;

            IDB query = IDB.Create();
            query.Query("SELECT Asociado, Tipo, IdHorario FROM CALENDARIO" + companyId + " WHERE IdCalendario ='" + EscapeSql(employeeId) + "' AND Fecha ='" + EscapeSql(date) + "' AND Publico = 0");

            if (query.Read())
            {
                result.Assigned = query.GetString("Asociado");
                result.AssignedType = (AssignedType)query.GetInt("Tipo");
                result.WorkdayId = query.GetString("IdHorario");
                publicCheck = false;
            }
            else
            {
                publicCheck = true;

                query.CloseReader();


                // Returning here skips caching, so a later call queries again.
                if (query.HasErrors) return false;

                if (fullDayTypes.TryGetValue(string.Format(keyFormat, calendarId, date, "1"), out result))
                {
                    return true;
                }

                query.Query("SELECT Asociado, Tipo, IdHorario FROM CALENDARIO" + companyId + " WHERE IdCalendario ='" + EscapeSql(calendarId) + "' AND Fecha ='" + EscapeSql(date) + "' AND Publico = 1");
                if (query.Read())
                {
                    result.Assigned = query.GetString("Asociado");
                    result.AssignedType = (AssignedType)query.GetInt("Tipo");
                    result.WorkdayId = query.GetString("IdHorario");
                }
                else
                {
                    query.CloseReader();
                    if (query.HasErrors) return false;
                    string[] days = { "Domingo", "Lunes", "Martes", "Miercoles", "Jueves", "Viernes", "Sabado" };
                    // The date string is parsed back to a DateTime to choose the weekday column;
                    // the entry comes from the profile, so its type is set to DayType with no
                    // schedule.
                    query.Query("SELECT " + days[(int)Conversor.StringToDate(date).DayOfWeek] + " AS Asociado FROM CALENDARIO_PERFIL" + companyId + " WHERE Codigo = '" + EscapeSql(calendarId) + "'");
                    if (query.Read())
                    {
                        result.Assigned = query.GetString("Asociado");
                        result.AssignedType = AssignedType.DayType;
                        result.WorkdayId = string.Empty;
                    }
                }
            }

            query.CloseReader();
            if (publicCheck)
            {
                // The entry is stored before the error status is returned below.
                fullDayTypes.Add(string.Format(keyFormat, calendarId, date, "1"), result);
            }
            else
            {
                fullDayTypes.Add(string.Format(keyFormat, employeeId, date, "0"), result);
            }

            return !query.HasErrors;
        }

        public bool IsWorkingDay(string code)
        {
            bool result;

            if (!isWorkingDay.TryGetValue(code, out result))
            {
                // Counts TIPO_DIA rows with this code and a non-zero Laborable; any match makes it
                // a working day.
                result = IDB.Scalar("SELECT COUNT(Codigo) FROM TIPO_DIA" + companyId + " WHERE Codigo ='" + EscapeSql(code) + "' AND Laborable <> 0") != 0;
                isWorkingDay.Add(code, result);
            }

            return result;
        }

        public bool IsWorkingDay(string employeeId, string calendarId, DateTime date)
        {
            // The day type is turned into its decimal text to match TIPO_DIA.Codigo, so a -1 from
            // a failed lookup is looked up as the code "-1".
            int dayType = GetDayType(employeeId, calendarId, date);
            return IsWorkingDay(dayType.ToString());
        }
    }
}
