/*
 * Records employee punches ("checks") into per-company database tables and reads and writes COP
 * text files of punches. CheckManagement caches a company's employees, incidents, terminals and
 * punch settings through StartManager, and its SaveCheck overloads use that cache to pick the
 * attendance table FICHAJES or the access table FICHAJES_ACCESO, test for duplicates and insert or
 * update rows. Every lookup writes a shared search key, the field code, just before List.Find, and
 * the private predicates read it. CopFileReader owns a CheckManagement, whose StartManager must
 * succeed before NewCheck can resolve names and incidents. CopFileWriter opens its date-named file
 * in every constructor and then appends a header and formatted body lines, keeping a copy of each
 * line in memory.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BD;
using System.Globalization;
using Utils.Idioma;
using CommonData;

namespace Utils
{
    /// <summary>
    /// Checks Management, including creation of new checks, configuration for checks,
    /// incidents, terminals and basic information about employees.
    /// </summary>
    public class CheckManagement
    {
        private string companyId;                           //Id. of the current company.
        /// <summary>
        /// Shared search key for the predicates EmployeeExists, EmployeeExistsByCard,
        /// IncidentExists and TerminalExists; every lookup method assigns it just before calling
        /// Exists or Find, so its value only means something during that call.
        /// </summary>
        private string code;                                //Temporal code to find lists.
        private List<Employee> employees;                   //List of employees.
        private List<Incident> incidents;                   //List of incidents of company.
        private List<Terminal> _terminals;                   //List of terminals of company.
        /// <summary>
        /// GetTerminalType returns this for a code that matches no loaded terminal; GetTerminal's
        /// own fallback ignores it and uses AttendanceAccess.
        /// </summary>
        private DeviceType _defaultDevice = DeviceType.AttendanceAccess;
        /// <summary>
        /// Set by StartManager and read through the private Software property to choose the
        /// configuration, incident and terminal loading paths.
        /// </summary>
        private Software _software;

        //Checks common configuration
        private string defaultIncident;                      //Default incident to use when using a unknown code.
        private int maxTime;                                 //Max time to save a check (integer) in seconds.
        /// <summary>
        /// ValidRange multiplies incidentMinTime by 60 but uses minTime as it is, so the first is
        /// read in minutes and the second in seconds.
        /// </summary>
        private int minTime;                                 //Min time to save a check (integer) in seconds  - No incident.
        private int incidentMinTime;                        //Min time to save a check (integer) in seconds  - With incident.
        /// <summary>
        /// Filled by LoadChecksConfig or LoadMustDelete, whichever StartManager runs; it keeps its
        /// previous value when no configuration row is read.
        /// </summary>
        private bool _mustDeleteChecks;                       //Can checks be deleted from check list?
        private bool _roundIncidents;
        private bool _countValuedEventsOnVariant;

        /// <summary>
        /// Created in StartManager once the configuration has loaded, with the company id current
        /// at that moment; SaveCheck asks it for the day type of each punch.
        /// </summary>
        private CalendarManager calendar;

        /// <summary>
        /// Raw integer from the LimitesHorarios column cast to the enum; it is only exposed through
        /// the WorkdayLimits property.
        /// </summary>
        private WorkdayLimits _workdayLimits;
        public DeviceType DefaultDevice { 
            get { return _defaultDevice; } 
            set { _defaultDevice = value; }
        }

        /// <summary>
        /// companyId stays null here; StartManager(software, Code) sets it before any query builds
        /// a table name from it.
        /// </summary>
        public CheckManagement()
        {
            employees = new List<Employee>();
            incidents = new List<Incident>();
            _terminals = new List<Terminal>();
        }

        public CheckManagement(string company)
        {
            companyId = company;
            employees = new List<Employee>();
            incidents = new List<Incident>();
            _terminals = new List<Terminal>();
        }

        /// <summary>
        /// After this the lists are null, so the instance cannot be loaded or queried again.
        /// </summary>
        public void Dispose()
        {
            // The calendar exists only once StartManager has got past the configuration.
            this.calendar?.Dispose();
            employees.Clear();
            incidents.Clear();
            _terminals.Clear();
            this.calendar = null;
            employees = null;
            incidents = null;
            _terminals = null;
        }

        /// <summary>
        /// Starts the Check Manager
        /// </summary>
        /// <param name="software">Kind of Software (eHorus or SIRA)</param>
        /// <param name="Code">Company code</param>
        /// <returns>True if all is OK</returns>
        public bool StartManager(Software software, string Code)
        {
            // companyId has to be set before the other overload runs, because that overload
            // creates the calendar and every table name with it.
            companyId = Code;
            return StartManager(software);
        }

        /// <summary>
        /// Starts the Check Manager
        /// </summary>
        /// <param name="software">Kind of Software (eHorus or SIRA)</param>
        /// <returns>True if all is OK</returns>
        public bool StartManager(Software software)
        {
            // Steps run in a fixed order: software-specific configuration, then the calendar, then
            // employees, incidents and terminals. The && short-circuits, so a failed employee load
            // skips incidents and terminals, and a configuration failure returns before the
            // calendar exists. The result is true only when every step succeeded.
            bool loaded = false;
            _software = software;
            // The Software property reads _software, so the assignment above must come first.
            if (Software == Software.ZkTimePro)   //eHorus using Positive
            {
                defaultIncident = "0000";
                if (!LoadChecksConfig()) return false;
                
            }
            else                        //SIRA using PSD
            {
                defaultIncident = "000";
                if (!LoadMustDelete()) return false;
            }

            calendar = new CalendarManager(companyId);

            if (LoadEmployees() && LoadIncidents())
                loaded = LoadTerminals();

            return loaded;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. a'b
        /// becomes a''b; null passes through, and string.Format then renders it as nothing.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Counts every row of the target table; more than 500 sets the shared error description
        /// and returns false, which every SaveCheck overload reports as DBError. A count of exactly
        /// 500 still passes.
        /// </summary>
        private bool TestDemoLimit(string table)
        {
            if (IDB.Scalar("SELECT COUNT(*) FROM " + table) > 500)
            {
                IDB.Err.Description = Miscelanea.DemoLimitExceedded;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Inserts a punch after checking for an identical date, time and employee; date and time
        /// are converted with Conversor for both the query and the insert. It does no code padding,
        /// calendar or forced-access lookup, and an unknown incident code falls back to
        /// defaultIncident.
        /// </summary>
        public SaveResult SaveCheck(string employeeId, string date, string time, string incidentId, string deviceId, int inOutMode, int verifyMode)
        {
            Incident incident = GetIncident(incidentId);
            DeviceType terminalType = GetTerminalType(deviceId);

            // The attendance table is used only when the terminal type is not the enum default and
            // the incident is an attendance incident, otherwise the access table; with companyId
            // "01" this gives FICHAJES01 or FICHAJES_ACCESO01. An unknown device takes
            // _defaultDevice here.
            string table = string.Format((terminalType != default(DeviceType) && incident.CheckType == CheckType.AttendanceIncident) ? "FICHAJES{0}" : "FICHAJES_ACCESO{0}", companyId);
            if (!TestDemoLimit(table))
                return SaveResult.DBError;


            if (inOutMode == 255)
                inOutMode = 0;

            // Denegado is 1 only when inOutMode is 7 and the terminal type or the incident
            // CheckType is the enum default; every other combination stores 0.
            int deniedAccess = ((terminalType != default(DeviceType) && incident.CheckType != default(CheckType)) || inOutMode != 7) ? 0 : 1;

            // Read by the branches below as 0 for no punch at that instant, a positive count for a
            // duplicate and -1 for a database error.
            long checkExists = IDB.Scalar(string.Format("SELECT COUNT(*) FROM {3} WHERE Fecha = '{0}' AND Hora = '{1}' AND IdEmpleado = '{2}'", EscapeSql(Conversor.FromDateFormat(date)), EscapeSql(Conversor.FromTimeFormat(time)), EscapeSql(employeeId), table));
            if (checkExists == 0)
            {
                // Employee is a struct, so Find returns a default value with Exists false, not
                // null, when no employee has this code.
                code = employeeId;
                Employee emp = employees.Find(EmployeeExists);
                if (emp.Exists)
                {
                    string[] fields = new string[] { "IdEmpleado", "Fecha", "Hora", "IdIncidencia", "IdTerminal", "Tarjeta", "IdUbicacion", "IdCentro", "Denegado", "Movimiento" };
                    string[] values = new string[] { employeeId, Conversor.FromDateFormat(date), Conversor.FromTimeFormat(time), incident.Code, deviceId, emp.Card, emp.DepartmentId, emp.CenterId, deniedAccess.ToString(), inOutMode.ToString() };
                    if (IDB.Save(table, fields, values))
                        return SaveResult.Saved;
                    else
                        return SaveResult.DBError;
                }
                return SaveResult.EmployeeNotExists;
            }
            else
            {
                if (checkExists != -1)
                    return SaveResult.AlreadyInDB;
                else
                    return SaveResult.DBError;
            }
        }
        /// <summary>
        /// Moves an existing punch, found by employee and its old date and time, to a new date,
        /// time and incident, and writes "###" as its terminal. oldDate and oldTime are compared
        /// and queried as given, so they must already be in stored form, while the new values are
        /// converted.
        /// </summary>
        public SaveResult SaveCheck(string newDate, string newTime, string incidentId, string employeeId, string oldDate, string oldTime)
        {
            Incident incident = GetIncident(incidentId);

            // The table follows the type of terminal "###", which is _defaultDevice unless a
            // terminal with that code was loaded.
            string table = string.Format((GetTerminalType("###") != default(DeviceType) && incident.CheckType == CheckType.AttendanceIncident) ? "FICHAJES{0}" : "FICHAJES_ACCESO{0}", companyId);
            if (!TestDemoLimit(table))
                return SaveResult.DBError;


            long checkExists = 0;
            // Only a changed instant needs a duplicate test; when date and time stay the same
            // checkExists stays 0 and the row is updated in place, e.g. when only the incident
            // changes.
            if (Conversor.FromDateFormat(newDate) != oldDate || Conversor.FromTimeFormat(newTime) != oldTime)
                checkExists = IDB.Scalar(string.Format("SELECT COUNT(*) FROM {3} WHERE Fecha = '{0}' AND Hora = '{1}' AND IdEmpleado = '{2}'", EscapeSql(Conversor.FromDateFormat(newDate)), EscapeSql(Conversor.FromTimeFormat(newTime)), EscapeSql(employeeId), table));

            if (checkExists == 0)
            {
                code = employeeId;
                if (employees.Find(EmployeeExists).Exists)
                {
                    string[] fields = new string[] {"Fecha", "Hora", "IdIncidencia", "IdTerminal"};
                    string[] values = new string[] { Conversor.FromDateFormat(newDate), Conversor.FromTimeFormat(newTime), incident.Code, "###"};
                    // The fourth argument is the WHERE condition of the update, so only this
                    // employee's row at the old instant changes.
                    if (IDB.Save(table, fields, values, string.Format("Fecha = '{0}' AND Hora = '{1}' AND IdEmpleado = '{2}'", EscapeSql(oldDate), EscapeSql(oldTime), EscapeSql(employeeId))))
                        return SaveResult.Saved;
                    else
                        return SaveResult.DBError;
                }
                return SaveResult.EmployeeNotExists;
            }
            return SaveResult.AlreadyInDB;
        }

        public SaveResult SaveCheck(string employeeId, string date, string time, string incidentId, string deviceId, bool matched, string roundedTime, string roundedDate)
        {
            // Forwards with in/out mode 0, so an access-table row stores Denegado as false.
            return SaveCheck(employeeId, date, time, incidentId, deviceId, matched,
                roundedTime, roundedDate, 0);
        }
        public SaveResult SaveCheck(string employeeId, string date, string time, string incidentId, string deviceId, bool matched, int inOutMode)
        {
            // Forwards with empty rounded time and date, which an attendance row then stores as
            // they are.
            return SaveCheck(employeeId, date, time, incidentId, deviceId, matched,
                string.Empty, string.Empty, inOutMode);
        }
        public SaveResult SaveCheck(string employeeId, string date, string time, string incidentId, string deviceId, bool matched, 
            string roundedTime, string roundedDate, int inOutMode)
        {
            // Main import path: resolves incident, terminal and employee, then chooses the table,
            // where a matching forced-access profile for the day type sends the punch to the
            // access table and otherwise terminal type and incident decide. Attendance punches are
            // tested against a time window by ValidRange, access punches only for an exact
            // duplicate. The date reaches query and insert unconverted.
            if (CalendarFunctions.IsValidDate(date) && CalendarFunctions.IsValidTime(time))
            {
                // Codes are zero-padded before lookup, so incident "5" is searched as "0005" and
                // device "3" as "03".
                Incident incident = GetIncident(incidentId.PadLeft(4, '0'));
                Terminal terminal = GetTerminal(deviceId.PadLeft(2, '0'));

                Employee emp;
                // The terminal decides whether employeeId is an employee code or a card; cards are
                // padded to ten digits, "12345" becoming "0000012345". An unknown terminal falls
                // back to employee code.
                if (terminal.IdInDevice == IdInDevice.EmployeeCode) 
                    emp = GetEmployee(employeeId);
                else
                    emp = GetEmployeeByCard(employeeId.PadLeft(10, '0'));
                if (!emp.Exists)
                    return SaveResult.EmployeeNotExists;

                // emp.Code is used from here on, so a punch identified by card is stored under the
                // employee's code.
                string employee = emp.Code;

                // did keeps the unpadded device id for IsAccess, because deviceId is padded only
                // further down; IsAccess's "##" test therefore sees the raw value.
                string did = deviceId;

                int day = calendar.GetDayType(emp.Code, Conversor.StringToDate(date));

                long access = IsAccess(employee, did, day.ToString(), time);
                // -1 from the forced-access count is a database error.
                if (access == -1)
                    return SaveResult.DBError;
                // Any matching forced-access row sends the punch to the access table whatever the
                // terminal or incident; with no match, the attendance table needs a non-default
                // terminal type and an attendance incident.
                bool attendance = (access == 0) ? (terminal.Type != default(DeviceType) && incident.CheckType == CheckType.AttendanceIncident) : false;
                string table = string.Format(attendance ? "FICHAJES{0}" : "FICHAJES_ACCESO{0}", companyId);

                if (!TestDemoLimit(table))
                    return SaveResult.DBError;

                deviceId = deviceId.PadLeft(2, '0');

                long checkExists;
                // For attendance punches ValidRange counts punches near this time and may already
                // move this incident onto the latest of them; for access punches only an identical
                // date, time and employee counts.
                if (attendance)
                    checkExists = ValidRange(emp.Code, time, date, incident.Code, deviceId);
                else
                    checkExists = BD.IDB.Scalar(string.Format("SELECT COUNT(*) FROM {3} WHERE Fecha = '{0}' AND Hora = '{1}' AND IdEmpleado = '{2}'", EscapeSql(date), EscapeSql(Conversor.FromTimeFormat(time)), EscapeSql(emp.Code), table));

                // matched forces the insert even when a nearby or identical punch was found;
                // otherwise only a count of zero inserts.
                if (matched || checkExists == 0)
                {
                    // CheckIncident fails only on a database error. An incident that does not
                    // allow punching is replaced in incident.Code, which both rows store, by "0000".
                    if (!CheckIncident(ref incident.Code))
                        return SaveResult.DBError;
 
                    string[] fields;
                    string [] values;
                    if (attendance)
                    {
                        // Attendance rows take the rounded values as passed, empty from the
                        // seven-argument overload, Manual as "0" and Emparejado from matched.
                        fields = new string[] { "IdEmpleado", "Fecha", "Hora", "TarjetaEmpleado", "UbicacionEmpleado", "CentroEmpleado", "IdIncidencia", "IdTerminal", "HoraRedondeada", "FechaRedondeada", "Manual", "Emparejado" };
                        values = new string[] { emp.Code, date, time, emp.Card, emp.DepartmentId, emp.CenterId, incident.Code, deviceId, roundedTime, roundedDate, "0", Conversor.BoolToString(matched) };
                    }
                    else
                    {
                        fields = new string[] { "IdEmpleado", "Fecha", "Hora", "Tarjeta", "IdUbicacion", "IdCentro", "IdIncidencia", "IdTerminal", "Denegado"};
                        // Access rows store Denegado as true only for in/out mode 7.
                        values = new string[] { emp.Code, date, time, emp.Card, emp.DepartmentId, emp.CenterId, incident.Code, deviceId, Conversor.BoolToString(inOutMode == 7) };
                    }

                    if (IDB.Save(table, fields, values))
                        return SaveResult.Saved;
                    else
                        return SaveResult.DBError;
                }
                else
                {
                    if (checkExists != -1)
                        return SaveResult.AlreadyInDB;
                    else
                        return SaveResult.DBError;
                }
            }
            return SaveResult.InvalidDateTime;
        }

        private bool LoadEmployees()
        {
            // Replaces the cache with the company's employees in code order. Find returns the
            // first match, so a card shared by two employees resolves to the one whose code sorts
            // first. Name joins first name and surnames with a space.
            employees.Clear();
            IDB idb = IDB.Create("SELECT Codigo, Tarjeta, Nombre, Apellidos, IdCentro, IdUbicacion FROM EMPLEADOS" + companyId + " ORDER BY Codigo");
            while (idb.Read())
            {
                Employee emp;
                emp.Code = idb.GetString("Codigo");
                emp.Card = idb.GetString("Tarjeta");
                emp.Name = idb.GetString("Nombre") + " " + idb.GetString("Apellidos");
                emp.DepartmentId = idb.GetString("IdUbicacion");
                emp.CenterId = idb.GetString("IdCentro");
                emp.Exists = true;
                employees.Add(emp);
            }
            idb.CloseReader();
            return !idb.HasErrors;
        }
        private bool LoadIncidents()
        {
            // Cleared before dispatch so each loader fills an empty list; the incident table has
            // different columns for each software.
            incidents.Clear();
            if (Software == Software.ZkTimePro)
                return LoadIncidentsE();
            else
                return LoadIncidentsS();
        }

        private bool LoadIncidentsS()
        {
            // Every incident allows punching here; the boolean TipoIncidencia maps to CheckType 1
            // when true and 0 when false, and IncidentType is None.
            IDB idb = IDB.Create("SELECT Codigo, Descripcion, TipoIncidencia FROM INCIDENCIAS" + companyId + " ORDER BY Codigo");
            while (idb.Read())
            {
                Incident inc;
                inc.Code = idb.GetString("Codigo");
                inc.Description = idb.GetString("Descripcion");
                inc.AllowCheck = true;
                inc.CheckType = (CheckType)((idb.GetBool("TipoIncidencia")) ? 1 : 0);    //Compatibility
                inc.IncidentType = IncidentType.None;
                incidents.Add(inc);
            }
            idb.CloseReader();
            return !idb.HasErrors;
        }

        private bool LoadIncidentsE()
        {
            // PermiteFichaje sets AllowCheck; Tipo 3 maps to CheckType 0 and any other Tipo to 1,
            // while IncidentType keeps the raw Tipo number.
            IDB idb = IDB.Create("SELECT Codigo, Descripcion, Tipo, PermiteFichaje FROM INCIDENCIAS" + companyId + " ORDER BY Codigo");
            while (idb.Read())
            {
                Incident inc;
                inc.Code = idb.GetString("Codigo");
                inc.Description = idb.GetString("Descripcion");
                inc.AllowCheck = idb.GetBool("PermiteFichaje");
                inc.CheckType = (CheckType)((idb.GetInt("Tipo") == 3) ? 0 : 1);
                inc.IncidentType = (IncidentType)idb.GetInt("Tipo");
                incidents.Add(inc);
            }
            idb.CloseReader();
            return !idb.HasErrors;
        }

        private bool LoadTerminals()
        {
            IDB idb = IDB.Create("SELECT * FROM TERMINALES" + companyId + " ORDER BY Codigo");
            _terminals.Clear();
            Terminal terminal = new Terminal();
            while (idb.Read())
            {
                terminal.Code = idb.GetString("Codigo");
                terminal.Description = idb.GetString("Descripcion");
                terminal.Type = (DeviceType)idb.GetInt("Tipo");
                // Stored as 1 or 0; it decides below how Puerto is parsed.
                terminal.Ethernet = (idb.GetBool("Ethernet")) ? 1 : 0;
                terminal.Model = (DeviceModel)idb.GetInt("Modelo");

                // Only ZkTimePro reads the authentication kind per terminal; other software always
                // identifies employees by code, which SaveCheck uses to choose between code and
                // card lookup.
                if (Software == Software.ZkTimePro)
                    terminal.IdInDevice = (IdInDevice)idb.GetInt("TipoAutentificacion");
                else
                    terminal.IdInDevice = IdInDevice.EmployeeCode;

                // For ZkTimeLite Puerto is read as a number and Workcode forced on; otherwise
                // Puerto is read as text, and for a serial terminal the "COM" prefix is stripped,
                // so "COM3" gives 3, while an Ethernet terminal's text is converted as it is.
                if (_software == Software.ZkTimeLite)
                {
                    terminal.Port = idb.GetInt("Puerto");
                    terminal.Workcode = true;
                }
                else
                {
                    terminal.Port = Conversor.StringToInt((terminal.Ethernet == 1) ? idb.GetString("Puerto") : idb.GetString("Puerto").Replace("COM", string.Empty).Trim());
                    terminal.Workcode = idb.GetBool("Workcode");   //Para compatibilidad con Siras de empresas antiguas
                }
                terminal.Ip = idb.GetString("IP");

                _terminals.Add(terminal);
            }
            idb.CloseReader();
            return !idb.HasErrors;
        }

        private bool LoadMustDelete()
        {
            // Reads the flag from the company's row; when no row matches, _mustDeleteChecks keeps
            // its previous value and the method still returns true.
            IDB idb = IDB.Create("SELECT BorrarFichajes FROM EMPRESAS WHERE Codigo = '" + EscapeSql(this.companyId) + "'");
            if (idb.Read())
                _mustDeleteChecks = idb.GetBool("BorrarFichajes", true);
            idb.CloseReader();
            return !idb.HasErrors;
        }

        private bool LoadChecksConfig()
        {
            // Reads a single configuration row; with no row every setting keeps its previous
            // value, zero or false on a fresh instance, and the method still returns true.
            IDB idb = IDB.Create("SELECT TiempoMaximo, TiempoMinimo, TiempoMinimoIncidencia, BorrarFichajes, LimitesHorarios, RedondearIncidencia, ContarIncidenciasValoradas FROM CONFIGURACION_FICHAJES" + companyId);
            if (idb.Read())
            {
                maxTime = idb.GetInt("TiempoMaximo");
                minTime = idb.GetInt("TiempoMinimo");
                incidentMinTime = idb.GetInt("TiempoMinimoIncidencia");
                _mustDeleteChecks = idb.GetBool("BorrarFichajes", true);
                _workdayLimits = (WorkdayLimits)idb.GetInt("LimitesHorarios");
                _roundIncidents = idb.GetBool("RedondearIncidencia");
                _countValuedEventsOnVariant = idb.GetBool("ContarIncidenciasValoradas", true);
            }
            idb.CloseReader();
            return !idb.HasErrors;
        }

        //Changes the valued incident for a non-valued one.
        private bool CheckIncident(ref string incident)
        {
            // Counts incidents with this code that allow punching, so a code missing from the
            // table also counts 0 and becomes "0000"; a -1 returns false and leaves the argument
            // as it was.
            long checkExists = IDB.Scalar("SELECT COUNT(Codigo) FROM INCIDENCIAS" + companyId + " WHERE PermiteFichaje = 1 AND Codigo = '" + EscapeSql(incident) + "'");
            if (checkExists == -1) return false;
            if (checkExists == 0)
                incident = "0000";
            return true;
        }

        private long ValidRange(string employeeId, string time, string date, string incidentId, string deviceId)
            {            
            // Counts this employee's attendance punches within minTimeForCheck seconds on either
            // side of the new one, and for an incident punch with a hit moves the incident onto
            // the latest of them. Returns that count, or -1 when the update fails.
            string condition;
            DateTime dtime;
            DateTime checkTime;
            checkTime = Conversor.StringToDateTime(date, time);
            int minTimeForCheck;

            // Code "0000" uses minTime seconds; any other code uses incidentMinTime minutes, e.g.
            // 2 becomes 120 seconds.
            if (incidentId == "0000") //Si no es una incidencia.
                minTimeForCheck = minTime;
            else
                minTimeForCheck = incidentMinTime * 60;

            // For device "##" only a punch in the exact same second counts.
            if (deviceId != "##")
            {
                dtime = checkTime.AddSeconds(-minTimeForCheck);
                string fdia1 = dtime.ToString("yyyyMMdd"); //Fecha del intervalo
                string fhora1 = dtime.ToString("HHmmss"); //Hora del intervalo
                dtime = checkTime.AddSeconds(minTimeForCheck);
                string fdia2 = dtime.ToString("yyyyMMdd"); //Fecha del intervalo
                string fhora2 = dtime.ToString("HHmmss"); //Hora del intervalo
                // A punch at 10:00:00 with a 120-second window gives Hora from '095800' to
                // '100200' on one date, bounds included. At 23:59:00 the window reaches the next
                // date, so the condition takes Hora after '235700' on the first date or before
                // '000100' on the second, bounds excluded. Hora is fixed six digits, so text order
                // matches time order.
                if (fdia1 == fdia2)
                    condition = string.Format("IdEmpleado = '{0}' AND ((Fecha ='{1}' AND Hora >= '{2}' AND Hora <= '{3}'))", EscapeSql(employeeId), fdia1, fhora1, fhora2);
                else
                    condition = string.Format("IdEmpleado = '{0}' AND ((Fecha ='{1}' AND Hora > '{2}') OR (Fecha ='{3}' AND Hora < '{4}'))", EscapeSql(employeeId), fdia1, fhora1, fdia2, fhora2);
            }
            else
                condition = string.Format("IdEmpleado = '{0}' AND Fecha ='{1}' AND Hora = '{2}'", EscapeSql(employeeId), Conversor.DateToString(checkTime), Conversor.TimeToString(checkTime.TimeOfDay, true));

            long checkExists = IDB.Scalar("SELECT COUNT(IdEmpleado) FROM FICHAJES" + companyId + " WHERE " + condition);
            // The update needs only the newest matching row, and each server type gets its own
            // syntax: Oracle a ROWNUM subquery, MySQL ORDER BY with LIMIT on the update, any other
            // server a TOP 1 subquery. The Oracle and default forms repeat the window condition,
            // so only rows inside it with that Hora change.
            if (incidentId != "0000" && checkExists > 0)                //Actualiza el último fichaje, sólo en caso de ser una incidencia.
            {
                string[] fields = { "IdIncidencia" };
                string[] values = { incidentId };
                switch (BD.IDB.CurrentServer)
                {
                    case BD.ServerType.Oracle:
                        condition = string.Format("(Hora IN (SELECT Hora FROM (SELECT Hora FROM FICHAJES{0} WHERE {1} ORDER BY Fecha DESC, Hora DESC) WHERE ROWNUM = 1)) AND {1}", companyId, condition);
                        break;
                    case BD.ServerType.MySql:
                        condition = string.Format("{0} ORDER BY Fecha DESC, Hora DESC LIMIT 1", condition);
                        break;
                    default:
                        condition = string.Format("(Hora IN (SELECT TOP 1 Hora FROM FICHAJES{0} WHERE {1} ORDER BY Fecha DESC, Hora DESC)) AND {1}", companyId, condition);
                        break;
                }
                // A failed update turns the result into -1, which SaveCheck reports as DBError.
                if (!BD.IDB.Save("FICHAJES" + companyId, fields, values, condition))
                    checkExists = -1;
            }
            return checkExists;
        }
        private long IsAccess(string employeeId, string deviceId, string dayType, string time)
        {
            // Counts non-public forced-access rows whose IdPerfil equals the employee code and
            // IdTipoDia the day type, with the time inside Desde..Hasta. When Desde > Hasta the
            // range wraps midnight: with '220000' to '060000', '230000' and '030000' match while
            // '120000' does not. Rows with equal Desde and Hasta never match. Device "##" skips
            // the query and returns 0.
            long access;
            if (deviceId == "##")
                access = 0;
            else
                access = BD.IDB.Scalar(string.Format("SELECT COUNT(*) FROM PERFILES_FORZAR_ACCESO{0} WHERE IdPerfil = '{1}' AND Publico = 0 " +
                    "AND IdTipoDia = '{2}' AND ((Desde < Hasta AND Desde <='{3}' AND Hasta >= '{3}') " +
                    "OR (Desde > Hasta AND ((Desde <='{3}' AND Hasta <= '{3}') " +
                    "OR (Desde >='{3}' AND Hasta >= '{3}'))))",
                    companyId, EscapeSql(employeeId), EscapeSql(dayType), EscapeSql(time)));
            return access;
        }

        /// <summary>
        /// These predicates compare one field with the shared code, so each is only meaningful
        /// right after a lookup method has set it.
        /// </summary>
        private bool EmployeeExists(Employee emp)
        {
            if (emp.Code == code) return true; else return false;
        }
        private bool EmployeeExistsByCard(Employee emp)
        {
            if (emp.Card == code) return true; else return false;
        }
        private bool IncidentExists(Incident inc)
        {
            if (inc.Code == code) return true; else return false;
        }
        private bool TerminalExists(Terminal term)
        {
            if (term.Code == code) return true; else return false;
        }

        public string GetEmployeeName(string Code)
        {
            // Returns an empty string when no employee has this code.
            code = Code;
            Employee emp = employees.Find(EmployeeExists);
            if (emp.Exists)
                return emp.Name;
            else
                return string.Empty;
        }
        public Employee GetEmployee(string Code)
        {
            // An unknown code yields a default Employee whose Exists is false and whose text
            // fields are null.
            code = Code;
            return employees.Find(EmployeeExists);
        }
        public Employee GetEmployeeByCard(string card)
        {
            // The card text is compared exactly, so callers must pass the stored padding, as
            // SaveCheck does with ten digits.
            code = card;
            return employees.Find(EmployeeExistsByCard);
        }
        public Incident GetIncident(string Code)
        {
            // An unknown code falls back to defaultIncident: with "0000" as default,
            // GetIncident("9999") on a list without 9999 returns the 0000 row. If the default is
            // missing too, the result is a default Incident with a null code.
            code = Code;
            if (incidents.Exists(IncidentExists))
                return incidents.Find(IncidentExists);
            code = defaultIncident;
            return incidents.Find(IncidentExists);
        }
        public CheckType GetIncidentType(string Code)
        {
            // Same fallback as GetIncident, returning only the CheckType, or the enum default when
            // neither code is loaded.
            code = Code;
            if (incidents.Exists(IncidentExists))
                return incidents.Find(IncidentExists).CheckType;
            code = defaultIncident;
            return incidents.Find(IncidentExists).CheckType;
        }
        private Software Software
        {
            get { return _software; }
        }

        public Terminal GetTerminal(string Code)
        {
            code = Code;
            code = Code;
            // An unknown code gets a new Terminal that is not added to the list; it identifies
            // employees by code, has workcode on and type AttendanceAccess, whatever DefaultDevice
            // holds.
            if (_terminals.Exists(TerminalExists))
                return _terminals.Find(TerminalExists);

            return new Terminal()
            {
                Code = Code,
                IdInDevice = IdInDevice.EmployeeCode,
                Workcode = true,
                Type = DeviceType.AttendanceAccess
            };
        }

        public List<Terminal> Terminals
        {
            // Returns the live list, so changes made by callers affect later lookups.
            get{ return _terminals; }
        }

        public DeviceType GetTerminalType(string Code)
        {
            // Falls back to _defaultDevice, which callers can change through DefaultDevice.
            code = Code;
            if (_terminals.Exists(TerminalExists))
                return _terminals.Find(TerminalExists).Type;
            return _defaultDevice;
        }
        public List<Employee> GetEmployees()
        {
            // Returns the internal list itself, so callers see later reloads and share its
            // changes.
            return employees;
        }

        public bool MustDeleteChecks
        {
            get { return _mustDeleteChecks; }
        }

        public bool RoundIncidents { get { return _roundIncidents; } }
        public CalendarManager Calendar { get { return calendar; } }

        public WorkdayLimits WorkdayLimits { get { return _workdayLimits; } }

        public bool CountValuedEventsOnVariant { get { return _countValuedEventsOnVariant; } }
    }

    /// <summary>
    /// Methods and propierties to read Cop files.
    /// </summary>
    public abstract class CopFileReader : ICopFile, IDisposable
    {
        protected Software _software;
        /// <summary>
        /// Filled by LoadCopFile in derived readers; null until then, and GetAll returns it as it
        /// is.
        /// </summary>
        protected List<Check> data;
        protected CheckManagement checks;
        protected List<string> _headers;
        /// <summary>
        /// Set by GetRange for BelongsToGroup, the same shared-key pattern as CheckManagement.code.
        /// </summary>
        protected int _group;

        /// <summary>
        /// Loads a COP File into the internal list.
        /// </summary>
        /// <param name="file">File fullname</param>
        /// <returns>True if de cop file is loaded with not errors.</returns>
        public abstract bool LoadCopFile(string file);

        public void Dispose()
        {
            // The list exists only once a file has been loaded.
            data?.Clear();
            data = null;
            // The owned CheckManagement is disposed too, so a Manager reference held elsewhere can
            // no longer load or look anything up.
            checks.Dispose();
            checks = null;
            _headers.Clear();
            _headers = null;
        }

        /// <summary>
        /// New instance of the CopFileReader class, for eHorus or SIRA.
        /// </summary>
        /// <param name="companyId">Company identification</param>
        /// <param name="software">Kind of software. Attendance or SIRA</param>
        protected CopFileReader(string companyId, Software software)
        {
            // The manager is created but not started; StartManager must run before NewCheck's
            // lookups find any data.
            _headers = new List<string>();
            checks = new CheckManagement(companyId);
            _software = software;
        }

        /// <summary>
        /// Creates a new instance of CopFileReader.
        /// </summary>
        /// <param name="companyId">Company identification.</param>
        /// <param name="software">Kind of software (eHorus or SIRA).</param>
        /// <param name="reader"></param>
        /// <returns>New instance of CopFileReader for selected reader.</returns>
        public static CopFileReader CreateReader(string companyId, Software software, CopReader reader)
        {
            // Any CopReader value other than the two handled gives null.
            switch(reader)
            {
                case CopReader.OldReader: return new OldCopFileReader(companyId, software);
                case CopReader.NewReader: return new NewCopFileReader(companyId, software);
                default: return null;
            }
        }

        /// <summary>
        /// Creates a new instance of CopFileReader to read the file.
        /// </summary>
        /// <param name="file">File fullname.</param>
        /// <param name="companyId">Company identification.</param>
        /// <param name="software">Software type.</param>
        /// <returns>CopFileReader depending the cop file version.</returns>

        public static CopFileReader CreateReader(string file, string companyId, Software software)
        {
            System.IO.StreamReader sr;
            // Only the first line is read to choose the reader, then the file is closed; the new
            // reader has loaded nothing, and LoadCopFile must still be called. A file that cannot
            // be opened gives null.
            if (Functions.OpenFile(file, out sr))
            {
                string line = sr.ReadLine();
                bool newVersion = (line == ICopFile.versionHeader);

                sr.Close();
                sr.Dispose();

                if (newVersion)
                    return new NewCopFileReader(companyId, software);
                else
                    return new OldCopFileReader(companyId, software);
            }
            else
                return null;
        }
        public bool StartManager()
        {
            // Forwards the software given to the constructor; until it returns true, lookups see
            // empty lists and return defaults.
            return checks.StartManager(_software);
        }


        /// <summary>
        /// Formats the header value in a valid date.
        /// </summary>
        /// <param name="value">Header line values.</param>
        /// <returns>Formatted date</returns>
        protected virtual string HeaderFormat(string value)
        {
            // The input is eight date characters followed by the time. A date that is not valid as
            // read is taken as day, month, year and rebuilt from positions 4..7, 2..3 and 0..1 as
            // year, month, day, then both parts are formatted by Conversor.
            string date = value.Substring(0, 8);
            string time = value.Substring(8);
            if (!CalendarFunctions.IsValidDate(date))
                date = date.Substring(4, 4) + date.Substring(2, 2) + date.Substring(0, 2);
            return Conversor.ToDateFormat(date) + " " + Conversor.ToTimeFormat(time, false);
        }

        /// <summary>
        /// Get the new check value
        /// </summary>
        /// <param name="value">Dataline value</param>
        /// <param name="group">Group value</param>
        /// <returns>Check if the value was correct, with value = true. Else check.value = false</returns>
        protected virtual Check NewCheck(string value, int group)
        {
            // A line must be exactly 25 digits: positions 0-4 employee code, 5-12 date, 13-18
            // time, 19-20 terminal, 21-24 incident. Any other line, or an invalid date or time,
            // returns the Check as constructed with none of these fields set.
            Check check = new Check();
            if (Functions.IsNumeric(value) && value.Length == 25)
            {
                if (CalendarFunctions.IsValidTime(value.Substring(13, 6)) && CalendarFunctions.IsValidDate(value.Substring(5, 8)))
                {
                    // Unknown codes do not reject the line: GetTerminal builds a fallback
                    // terminal, and an unknown employee leaves Code and Name null.
                    Terminal terminal = checks.GetTerminal(value.Substring(19, 2));
                    Employee emp = checks.GetEmployee(value.Substring(0, 5));
                    check.Code = emp.Code;
                    check.Name = emp.Name;
                    check.Time = Conversor.ToTimeFormat(value.Substring(13, 6));
                    check.Date = Conversor.ToDateFormat(value.Substring(5, 8));

                    if (_software == Software.ZkTimePro)
                        check.Incident = checks.GetIncident(value.Substring(21, 4));
                    else
                    {
                        // For the other software the four-digit field becomes a three-digit code:
                        // "0042" is looked up as "042", while 100 or more falls back to "000".
                        if (Conversor.StringToInt(value.Substring(21, 4)) < 100)
                            check.Incident = checks.GetIncident(value.Substring(22, 3));
                        else
                            check.Incident = checks.GetIncident("000");
                    }
                    check.TerminalId = value.Substring(19, 2);
                    check.Group = group;
                    check.TerminalType = (int)terminal.Type;
                }
            }
            return check;
        }

        public List<Check> GetRange(int group)
        {
            _group = group;
            // The group is stored first because BelongsToGroup reads it for each element during
            // FindAll.
            return data.FindAll(this.BelongsToGroup);
        }
        public List<Check> GetAll()
        {
            return data;
        }
        public string[] Headers
        {
            // Returns a copy, so callers cannot change the stored headers.
            get { return _headers.ToArray(); }
        }

        public CheckManagement Manager
        {
            get { return checks; }
        }

        protected virtual bool BelongsToGroup(Check value)
        {
            // Virtual, so derived readers can change how a check is matched to a group.
            if (value.Group == _group)
                return true;
            else
                return false;
        }
    }
    /// <summary>
    /// File cop checks propierties
    /// </summary>
    public abstract class ICopFile
    {
        protected ICopFile() { }
        /// <summary>
        /// Marks a version 2 file on its first line: CopFileWriter writes it at the top of a new
        /// file, and CreateReader compares the first line with it to pick NewCopFileReader.
        /// </summary>
        protected static string versionHeader = "<PSD Copy File v.2.0>";
    }

    /// <summary>
    /// Writes COP, COC or PLAIN text data files.
    /// </summary>
    public class CopFileWriter : ICopFile
    {
        /// <summary>
        /// Templates are .NET custom DateTime formats applied to DateTime.Now or to the punch time;
        /// bracketed tokens are replaced by quoted literal text first, so "yyyyMM.cop" gives the
        /// current year and month followed by ".cop".
        /// </summary>
        const string defaultFile = "yyyyMM.cop";            //Formato por defecto del fichero
        const string defaultHeader = "ddMMyyyyHHmm";        //Fecha por defecto de la cabecera.
        //Fecha por defecto del cuerpo
        const string defaultBody = "[emp][-t]yyyyMMdd[-t]HHmmss[-t][tn][-t][wc]";
        /// <summary>
        /// The default body gives employee, date, time, device and workcode separated by tabs; this
        /// older layout runs the same fields together.
        /// </summary>
        public const string OldDefaultBody = "[emp]yyyyMMddHHmmss[tn][wc]";
        const string employeeConst = "[emp]";
        const string workcodeConst = "[wc]";
        const string deviceIdConst = "[tn]";
        const string companyIdConst = "[comp]";
        const string inOutConst = "[io]";

        const string entryChar = "I";
        const string exitChar = "O";
        const string tabCharConst = "[-t]";
        private System.IO.StreamWriter swCOP;
        private string _headerFormat = defaultHeader;
        private string _bodyFormat;
        private string _deviceId;
        private string _fileNameTemplate;
        private string _fileName;
        private string _fileNameWithoutPath;
        private string _companyId;
        /// <summary>
        /// Holds every header and body line written since the last CreateCopFile, which replaces
        /// it; Lines returns it as one text.
        /// </summary>
        public StringBuilder _lines;
        /// <summary>
        /// Read by GetInOutModeChar; an empty EntryChar switches every mode to its number.
        /// </summary>
        public string EntryChar = entryChar;
        public string ExitChar = exitChar;

        /// <summary>
        /// Creates a new instance of the CopFileWriter class.
        /// </summary>
        public CopFileWriter()
        {
            // Every constructor calls CreateCopFile at once, so template and formats have to be
            // set before that call; setting the properties later only affects the next
            // CreateCopFile or WriteLine.
            _headerFormat = defaultHeader;
            _bodyFormat = defaultBody;
            _fileNameTemplate = defaultFile;
            CreateCopFile(true);
        }
        public CopFileWriter(bool addHeader)
        {
            _headerFormat = defaultHeader;
            _bodyFormat = defaultBody;
            _fileNameTemplate = defaultFile;
            CreateCopFile(addHeader);
        }
        /// <summary>
        /// Creates a new instance of the CopFileWriter class.
        /// </summary>
        /// <param name="headerFormat">Value to format the header.</param>
        public CopFileWriter(bool addHeader, string headerFormat)
        {
            // Only header and body formats pass through CheckValidFormat; the file-name template
            // is used as given.
            _headerFormat = CheckValidFormat(headerFormat, false);
            _bodyFormat = defaultBody;
            _fileNameTemplate = defaultFile;
            CreateCopFile(addHeader);
        }
        /// <summary>
        /// Creates a new instance of the CopFileWriter class.
        /// Instances the class, setting the header format, the body format and device id. 
        /// </summary>
        /// <param name="headerFormat">Value to format the header.</param>
        /// <param name="bodyFormat">Value to format the body.</param>
        public CopFileWriter(bool addHeader, string headerFormat, string bodyFormat, string deviceId)
        {
            _headerFormat = CheckValidFormat(headerFormat, false);
            _bodyFormat = CheckValidFormat(bodyFormat, true);
            _fileNameTemplate = defaultFile;
            _deviceId = deviceId;
            CreateCopFile(addHeader);
        }
        /// <summary>
        /// Creates a new instance of the CopFileWriter class.
        /// Instances the class, setting the header format, the body format and device id. 
        /// </summary>
        /// <param name="headerFormat">Value to format the header.</param>
        /// <param name="bodyFormat">Value to format the body.</param>
        /// <param name="fileName">Template for filename.</param>
        public CopFileWriter(bool addHeader, string headerFormat, string bodyFormat, string fileName, string companyId, string deviceId)
        {
            _headerFormat = CheckValidFormat(headerFormat, false);
            _bodyFormat = CheckValidFormat(bodyFormat, true);
            _fileNameTemplate = fileName;
            _deviceId = deviceId;
            _companyId = companyId;
            CreateCopFile(addHeader);
        }

        public void Dispose()
        {
            // Closes the stream opened by CreateCopFile; any later WriteLine then fails inside its
            // try and returns false.
            swCOP.Close();
            swCOP.Dispose();
            swCOP = null;
        }
        /// <summary>
        /// Template for file's name. Allow include datetime and constant char as [tn] (device) and [comp] (company).
        /// </summary>
        public string FileNameTemplate
        {
            get { return _fileNameTemplate; }
            set { _fileNameTemplate = value; }
        }
        /// <summary>
        /// File's full name.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        /// <summary>
        /// File name without path.
        /// </summary>
        public string FileNameWithoutPath
        {
            get { return _fileNameWithoutPath; }
        }
        /// <summary>
        /// Format to date in header. Supports [tn] (device).
        /// </summary>
        public string HeaderFormat
        {
            get { return _headerFormat; }
            set { _headerFormat = value; }
        }
        /// <summary>
        /// Format to date in body. Supports [emp], [tn] (device) and [wc] (workcode).
        /// </summary>
        public string BodyFormat
        {
            get { return _bodyFormat; }
            set { _bodyFormat = value; }
        }
        /// <summary>
        /// Serial number for device (reader).
        /// </summary>
        public string DeviceId
        {
            get { return _deviceId; }
            set { _deviceId = value; }
        }
        /// <summary>
        /// CompanyId (reader);
        /// </summary>
        public string CompanyId
        {
            get { return _companyId; }
            set { _companyId = value; }
        }

        public string Lines
        {
            get { return _lines.ToString(); }
        }

        string CheckValidFormat(string text, bool body)
        {
            // An odd number of single quotes would leave a quoted literal open, which
            // DateTime.ToString rejects, so a second quote is inserted before the last one: "dd'x"
            // has one quote at index 2 and becomes "dd''x". The body flag does not change the
            // result.
            int count = 0;
            int lastPosition = 0;
            for (int i = 0; i < text.Length; i++)
                if (text[i] == '\'')
                {
                    count++;
                    lastPosition = i;
                }
            if (count % 2 == 1)
                return text.Insert(lastPosition,"'");

            return text;
        }

        /// <summary>
        /// Create the COP file.
        /// </summary>
        /// <param name="addHeader"></param>
        /// <returns>true if the file is created or ready to add data.</returns>
        public bool CreateCopFile(bool addHeader)
        {
            string format;
            // [tn] and [comp] become quoted literals so their characters are not read as date
            // specifiers; device "01" with "[tn]yyyyMM.cop" gives "01", then year and month, then
            // ".cop".
            format = FileNameTemplate.Replace(deviceIdConst, string.Format("'{0}'", DeviceId));
            format = format.Replace(companyIdConst, string.Format("'{0}'", CompanyId));
            _fileName = IniFiles.AppPath + DateTime.Now.ToString(format);
            _fileNameWithoutPath = DateTime.Now.ToString(format);
            bool versionField = false;
            try
            {
                // A new file is created and marked for the version header. For an existing file
                // with addHeader, a first line other than the version header moves writing to a
                // "(1)" copy of the name, which gets the header only when it does not exist yet.
                // Without addHeader an existing file is appended to as it is.
                if (!System.IO.File.Exists(_fileName))
                {
                    swCOP = System.IO.File.CreateText(_fileName);
                    versionField = true;
                }
                else
                {
                    if (addHeader)
                    {
                        System.IO.StreamReader sr;
                        if (!Functions.OpenFile(_fileName, out sr))
                        {
                            return false;
                        }
                        else
                            if (addHeader && sr.ReadLine() != ICopFile.versionHeader)
                            {
                                _fileName = _fileName.Replace(".cop", "(1).cop");
                                versionField = !System.IO.File.Exists(_fileName);
                            }
                        sr.Dispose();
                    }
                    swCOP = System.IO.File.AppendText(_fileName);
                }
                if (versionField && addHeader) swCOP.WriteLine(ICopFile.versionHeader);
                _lines = new StringBuilder();
                if (addHeader)
                {
                    // The header is the current time in HeaderFormat, by default day, month, year,
                    // hour and minute; it goes to both the file and _lines.
                    format = HeaderFormat.Replace(deviceIdConst, string.Format("'{0}'", DeviceId));
                    string text = DateTime.Now.ToString(format);

                    _lines.AppendLine(text);
                    swCOP.WriteLine(text);
                    swCOP.Flush();
                }
                return true;
            }
            catch (Exception e)
            {
                // Any exception is reported through the shared database error description, and the
                // call returns false.
                IDB.Err.Description = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes a new line in the COP file.
        /// </summary>
        /// <param name="deviceId">Device Identification</param>
        /// <param name="employeeId">Employee Identification</param>
        /// <param name="date">Date: yyyyMMdd</param>
        /// <param name="time">Time: HHmmss</param>
        /// <param name="workcode">Workcode</param>
        /// <returns>True if data is writed.</returns>
        public bool WriteLine(string deviceId, string employeeId, string date, string time, string workcode)
        {
            // Mode 0 maps to EntryChar in GetInOutModeChar.
            return WriteLine(deviceId, employeeId, date, time, workcode, 0);
        }
        /// <summary>
        /// Writes a new line in the COP file.
        /// </summary>
        /// <param name="deviceId">Device Identification</param>
        /// <param name="employeeId">Employee Identification</param>
        /// <param name="date">Date: yyyyMMdd</param>
        /// <param name="time">Time: HHmmss</param>
        /// <param name="workcode">Workcode</param>
        /// <param name="InOutMode">In Out Mode: 0, 2, 4: Check - In; 1, 3, 5: Check - Out</param>
        /// <returns>True if data is writed.</returns>
        public bool WriteLine(string deviceId, string employeeId, string date, string time, string workcode, int InOutMode)
        {
            try
            {
                // Date (yyyyMMdd) and time (HHmmss) combine into one DateTime, whose layout in the
                // line comes from the body format.
                DateTime fecha = Conversor.StringToDateTime(date, time);
                string line;
                string format;
                // Employee, workcode and device become quoted literals, [-t] a real tab and [io]
                // the mode text without quotes, which ToString copies as long as it holds digits
                // or the default "I" and "O". With the default body, employee "00123", device "01"
                // and workcode "0" give 00123, date, time, 01 and 0 separated by tabs.
                format = BodyFormat.Replace(employeeConst, string.Format("'{0}'", employeeId));
                format = format.Replace(workcodeConst, string.Format("'{0}'", workcode));
                format = format.Replace(deviceIdConst, string.Format("'{0}'", deviceId));
                format = format.Replace(tabCharConst, "\t");
                format = format.Replace(inOutConst, GetInOutModeChar(InOutMode));
                line = fecha.ToString(format);

                // Each line is flushed at once, so it is on disk before the method returns, and a
                // copy is kept in _lines.
                _lines.AppendLine(line);
                swCOP.WriteLine(line);
                swCOP.Flush();
                return true;
            }
            catch (Exception e)
            {
                IDB.Err.Description = e.Message;
                return false;
            }
        }

        private string GetInOutModeChar(int inOutMode)
        {
            // Only EntryChar is tested for being empty; in that case every mode is written as its
            // number.
            if (string.IsNullOrEmpty(EntryChar))
                return inOutMode.ToString();

            // Modes 0, 2 and 4 give EntryChar and 1, 3 and 5 give ExitChar, so mode 3 writes "O"
            // by default; any other mode, e.g. 7, is written as its digits.
            switch (inOutMode)
            {
                case 0:
                case 2:
                case 4:
                    return EntryChar;

                case 1:
                case 3:
                case 5:
                    return ExitChar;

                default:
                    return inOutMode.ToString();
            }
        }
    }
}
