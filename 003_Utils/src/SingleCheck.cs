/*
 * Holds one clock record for an employee and writes changes back to the company's FICHAJES table.
 * Each constructor with arguments sets the current date and time and copies them into the original
 * date and time. Those originals, together with the employee id, later identify the row. Changes
 * are recorded by the property setters, not by the constructors: each tracked field raises its own
 * flag once and increments a shared counter. UpdateCheck turns exactly those flags into the column
 * list of a single save, while RecordState is kept apart and moved to ToUpdate only by the State
 * setter.
 */
using CommonData;

namespace Utils
{
    using System;
    using Enterprise = CommonData.Enterprise;

    public class SingleCheck
    {
        #region Variables internas
        string _employeeId;
		DateTime _date;
		TimeSpan _time; 
        DateTime _originalDate;
        TimeSpan _originalTime;
        Enterprise.InOutState _state;
        RecordState _recordState;
        DateTime _valueDate;
		string _incidentId;
		string _deviceId;
        bool _virtual;
        bool _processed;

        // Sirve para calcular el numero de campos que se han modificado.
        int modified;

        // Sirven para guardar que campos se han modificado.
        public bool dateModified;
        /// <summary>
        /// The counter must equal the number of these flags set to true, because UpdateCheck sizes
        /// its arrays from it; so the flags should change only through the property setters.
        /// </summary>
        public bool timeModified;
        public bool valueDateModified;
        public bool incidentIdModified;
        public bool deviceIdModified;
        public bool processedModified;
        public bool stateModified;
        #endregion

        /// <summary>
        /// Copies a check as a fresh, untouched record: its current date and time become the
        /// originals, Virtual is false, and the value date, processed flag and change flags are not
        /// carried over.
        /// </summary>
        public SingleCheck(SingleCheck check)
        {
            _employeeId = check.EmployeeId;
			_date = check.Date;
			_time = check.Time;
			_originalDate = _date;
            _originalTime = _time;
            _state = check.State;
            _deviceId = check.DeviceId;
            _incidentId = check.IncidentId;
            _virtual = false;
            modified = 0;
            _recordState = RecordState.Untouched;
        }

        /// <summary>
        /// Leaves every field at its default, including RecordState and the originals.
        /// </summary>
        public SingleCheck()
        {
            modified = 0;
        }

        /// <summary>
        /// Fields are written directly rather than through the setters, so building a check counts
        /// as no change.
        /// </summary>
        public SingleCheck(string employeeId, DateTime date, TimeSpan time, Enterprise.InOutState state, string incidentId, string deviceId)
        {
            _employeeId = employeeId;
			_date = date;
			_time = time;
			_originalDate = this.Date;
            _originalTime = this.Time;
            _state = state;
            _deviceId = deviceId;
            _incidentId = incidentId;
            _virtual = false;
            modified = 0;
            _recordState = RecordState.Untouched;
        }

        public SingleCheck(string employeeId, string date, string time, Enterprise.InOutState state, string incidentId, string deviceId)
        {
            _employeeId = employeeId;
			_date = Conversor.StringToDate(date);
			_time = Conversor.StringToTime(time, true);
			_originalDate = Date;
            _originalTime = Time;
            _deviceId = deviceId;
            _incidentId = incidentId;
            _virtual = false;
            _recordState = RecordState.Untouched;
            modified = 0;
            _state = state;
        }

        public SingleCheck(string employeeId, string date, string time, Enterprise.InOutState state, string incidentId, string deviceId, bool isVirtual)
        {
            _employeeId = employeeId;
			_date = Conversor.StringToDate(date);
			_time = Conversor.StringToTime(time, true);
			_originalDate = Date;
            _originalTime = Time;
            _deviceId = deviceId;
            _incidentId = incidentId;
            _virtual = isVirtual;
            _recordState = RecordState.Untouched;
            modified = 0;
            _state = state;
        }

        /// <summary>
        /// No employee id is set here; it must be assigned through EmployeeId before UpdateCheck or
        /// DeleteCheck, which filter on it.
        /// </summary>
        public SingleCheck(DateTime date, TimeSpan time, Enterprise.InOutState state, string incidentId, string deviceId)
        {
			_date = date;
			_time = time;
			_originalDate = this.Date;
            _originalTime = this.Time;
            _state = state;
            _deviceId = deviceId;
            _incidentId = incidentId;
            _virtual = false;
            modified = 0;
            _recordState = RecordState.Untouched;
        }
		
		/// <summary>
		/// Constructor que crea un fichaje con los datos pasados como parámetro.
		/// </summary>
		/// <param name="date">Fecha del fichaje (formato yyyyMMdd).</param>
		/// <param name="time">Hora del fichaje (formato HHmmss).</param>
		/// <param name="state">Estado del fichaje (Entrada = 0, Salida = 1, Indefinido = 2).</param>
		/// <param name="incidentId">Identificador de la incidencia.</param>
		/// <param name="deviceId">Identificador del terminal.</param>
		public SingleCheck(string date, string time, Enterprise.InOutState state, string incidentId, string deviceId)
        {
			_date = Conversor.StringToDate(date);
			_time = Conversor.StringToTime(time, true);
			_originalDate = Date;
            _originalTime = Time;
            _deviceId = deviceId;
            _incidentId = incidentId;
            _virtual = false;
            _recordState = RecordState.Untouched;
            modified = 0;
            _state = state;
        }

		/// <summary>
		/// Constructor que crea un fichaje con los datos pasados como parámetro.
		/// </summary>
		/// <param name="date">Fecha del fichaje (formato yyyyMMdd).</param>
		/// <param name="time">Hora del fichaje (formato HHmmss).</param>
		/// <param name="state">Estado del fichaje (Entrada = 0, Salida = 1, Indefinido = 2).</param>
		/// <param name="incidentId">Identificador de la incidencia.</param>
		/// <param name="deviceId">Identificador del terminal.</param>
        public SingleCheck(string date, string time, Enterprise.InOutState state, string incidentId, string deviceId, bool isVirtual)
        {
			_date = Conversor.StringToDate(date);
			_time = Conversor.StringToTime(time, true);
			_originalDate = Date;
            _originalTime = Time;
            _deviceId = deviceId;
            _incidentId = incidentId;
            _virtual = isVirtual;
            _recordState = RecordState.Untouched;
            modified = 0;
            _state = state;
        }

        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public bool UpdateCheck(string companyId)
        {
            // With no recorded change there is nothing to save, and the call reports success.
            if (modified == 0)
            {
                return true;
            }

            int index = 0;

            // The arrays are sized to the change count and filled in a fixed order: Fecha,
            // FechaValor, Hora, IdIncidencia, IdTerminal, Cerrado, Estado. For example, if only
            // Time and State changed, modified is 2 and the save sets Hora and then Estado.
            string[] fieldsToSet = new string[modified];
            string[] parameters = new string[modified];

            if (dateModified)
            {
                fieldsToSet[index] = "Fecha";
                parameters[index++] = Conversor.DateToString(_date);
            }

            if (valueDateModified)
            {
                fieldsToSet[index] = "FechaValor";
                parameters[index++] = Conversor.DateToString(_valueDate);
            }

            if (timeModified)
            {
                fieldsToSet[index] = "Hora";
                parameters[index++] = Conversor.TimeToString(_time);
            }

            if (incidentIdModified)
            {
                fieldsToSet[index] = "IdIncidencia";
                parameters[index++] = _incidentId;
            }

            if (deviceIdModified)
            {
                fieldsToSet[index] = "IdTerminal";
                parameters[index++] = _deviceId;
            }

            if (processedModified)
            {
                fieldsToSet[index] = "Cerrado";
                parameters[index++] = Conversor.BoolToString(_processed);
            }

            if (stateModified)
            {
                fieldsToSet[index] = "Estado";
                // The state is stored as its numeric enum value.
                parameters[index++] = ((int)_state).ToString();
            }

            // The row is found by its original date and time plus the employee, so a changed Date
            // or Time can still be saved. Neither the originals nor the flags are reset
            // afterwards, so a second call writes the same columns to the same row again.
            return BD.IDB.Save("FICHAJES" + companyId, fieldsToSet, parameters, "FechaOriginal = '" + Conversor.DateToString(_originalDate) + "' AND HoraOriginal = '" + Conversor.TimeToString(_originalTime, true) + "' AND IdEmpleado = '" + EscapeSql(_employeeId) + "'");
        }

        public bool DeleteCheck(string companyId)
        {
            // Uses the same original date, original time and employee filter as UpdateCheck, so it
            // deletes the row as first loaded even after Date or Time changed.
            return BD.IDB.Delete("FICHAJES" + companyId, "FechaOriginal = '" + Conversor.DateToString(_originalDate) + "' AND HoraOriginal = '" + Conversor.TimeToString(_originalTime, true) + "' AND IdEmpleado = '" + EscapeSql(_employeeId) + "'");
        }

        #region Propiedades
        public string EmployeeId
        {
            get { return _employeeId; }
            set { _employeeId = value; }
        }

        public DateTime Date
        {
            get { return _date; }
			set 
			{ 
				// Each field counts once: changing Date twice, or back to its first value, leaves
				// modified at 1, and Fecha is still included in the update.
				if (_date != value && !dateModified)
				{
					modified++; 
					dateModified = true;
				}
				_date = value; 
			}
        }

        public DateTime ValueDate
        {
            get { return _valueDate; }
            set
            {
                // ValueDate has no constructor argument, so its first change away from the default
                // DateTime is what marks it.
                if (_valueDate != value && !valueDateModified)
                {
                    modified++;
                    valueDateModified = true;
                }
                _valueDate = value;
            }
        }

        public TimeSpan Time
        {
            get { return _time; }
			set 
			{ 
				if (_time != value && !timeModified)
				{ 
					modified++; 
					timeModified = true;
				}
				_time = value; 
			}
        }

        /// <summary>
        /// Changing the originals moves which row UpdateCheck and DeleteCheck target; it is not
        /// counted as a modification.
        /// </summary>
        public DateTime OriginalDate
        {
            get { return _originalDate; }
            set { _originalDate = value; }
        }

        public TimeSpan OriginalTime
        {
            get { return _originalTime; }
            set { _originalTime = value; }
        }

        public string IncidentId
        {
            get { return _incidentId; }
            set
            {
                if (_incidentId != value && !incidentIdModified)
                {
                    modified++;
                    incidentIdModified = true;
                }
                _incidentId = value;
            }
        }

        public string DeviceId
        {
            get { return _deviceId; }
            set
            {
                if (_deviceId != value && !deviceIdModified)
                {
                    modified++;
                    deviceIdModified = true;
                }
                _deviceId = value;
            }
        }

        /// <summary>
        /// Not tracked for changes and not written by UpdateCheck.
        /// </summary>
        public bool Virtual
        {
            get { return _virtual; }
            set { _virtual = value; }
        }

        public bool Processed
        {
            get { return _processed; }
            set
            {
                if (_processed != value && !processedModified)
                {
                    modified++;
                    processedModified = true;
                }
                _processed = value;
            }
        }

        public RecordState RecordState
        {
            get { return _recordState; }
            set
            {
                // Once a record is New it stays New, so later edits cannot turn it into ToUpdate.
                if (_recordState != RecordState.New)
                {
                    _recordState = value;
                }
            }
        }

        public Enterprise.InOutState State
        {
            get { return _state; }
            set
            {
                if (_state != value && !stateModified)
                {
                    modified++;
                    stateModified = true;
                }
                _state = value;
                // Runs on every assignment, even when the value is unchanged, and has no effect
                // when the record is New.
                RecordState = RecordState.ToUpdate;
            }
        }
        #endregion
    }
}
