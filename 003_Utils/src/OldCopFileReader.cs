/*
 * Reads the fixed-width checks file of the older format, which must not start with
 * ICopFile.versionHeader. LoadCopFile treats each 12-character line as a header appended to
 * _headers and cuts every other line to 25 characters, passing it to NewCheck only when its first
 * five characters give a known employee name. NewCheck slices the line by position into employee,
 * date, time, terminal and incident, and the Group it receives is the number of headers read so
 * far. Failures return false with details left in IDB.Err.
 */
namespace Utils
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using BD;

    using Utils.Idioma;

    internal class OldCopFileReader : CopFileReader
    {
        internal OldCopFileReader(string companyId, Software software)
            : base(companyId, software)
        { }

        public override bool LoadCopFile(string file)
        {
            try
            {
                string[] lines = File.ReadAllLines(file);

                // Both collections are cleared so each call holds only the checks of this file.
                data = new List<Check>();
                _headers.Clear();

                // The file is from the new generation program
                if ((lines.Length > 0) && System.String.Compare(lines[0], ICopFile.versionHeader, System.StringComparison.Ordinal) == 0)
                {
                    // A file starting with the version line is the tab-separated format that
                    // NewCopFileReader requires; an empty file instead returns true with an empty
                    // list.
                    IDB.Err.Description = Miscelanea.InvalidFileFormat;
                    return false;
                }

                // For some reason I don't know some lines were
                // being read with 26 characters long
                for (int i = 0; i < lines.Length; i++)
                {
                    // The header line has size 12 (company, terminals, department, date),
                    // so if the length is another, it's a check line
                    if (lines[i].Length != 12)
                    {
                        // Every non-header line is cut to 25 characters; a shorter line (a blank
                        // one too) holds no check and is skipped.
                        if (lines[i].Length < 25) continue;
                        lines[i] = lines[i].Substring(0, 25);
                        // Only lines whose first five characters give a non-empty employee name
                        // reach NewCheck, and the Check it returns is added as it is.
                        if (checks.GetEmployeeName(lines[i].Substring(0, 5)) != string.Empty)
                        {
                            data.Add(NewCheck(lines[i], _headers.Count));
                        }
                    }
                    else
                    {
                        _headers.Add(HeaderFormat(lines[i]));
                    }
                }

                return true;
            }
            catch (IOException e)
            {
                // IO errors set code 2 and other exceptions -1; both fall through to return false.
                IDB.Err.Code = "2";
                IDB.Err.Description = e.Message;
                IDB.Err.Sender = "CopFileReader";
            }
            catch (Exception ex)
            {
                IDB.Err.Code = "-1";
                IDB.Err.Description = ex.Message;
                IDB.Err.Sender = "CopFileReader";
            }
            return false;
        }

        protected override Check NewCheck(string value, int group)
        {
            // Each check line on the input stream has 25 characters
            // COD EMP  FECHA    HORA   LECTOR  INCIDENCIA

            Check check = new Check();

            // Positions are employee 0-4, date 5-12 (8 characters), time 13-18 (6), terminal 19-20
            // and incident 21-24; a non-numeric line, one of another length, or an invalid date or
            // time leaves the Check empty.
            if (Functions.IsNumeric(value) && value.Length == 25)
            {
                if (CalendarFunctions.IsValidTime(value.Substring(13, 6)) &&
                    CalendarFunctions.IsValidDate(value.Substring(5, 8)))
                {
                    Terminal terminal = checks.GetTerminal(value.Substring(19, 2));
                    Employee employee = checks.GetEmployee(value.Substring(0, 5));

                    check.Code = employee.Code;
                    check.Name = employee.Name;
                    check.Time = Conversor.ToTimeFormat(value.Substring(13, 6));
                    check.Date = Conversor.ToDateFormat(value.Substring(5, 8));

                    // Pro keeps the 4-digit incident and the 2-digit terminal exactly as written
                    // in the line.
                    if (_software == Software.ZkTimePro)
                    {
                        check.Incident = checks.GetIncident(value.Substring(21, 4));
                        check.TerminalId = value.Substring(19, 2);
                    }
                    else
                    {
                        // Lite takes the last three digits of incidents below 100, so "0042"
                        // becomes "042", and maps any value of 100 or more to "000".
                        if (Conversor.StringToInt(value.Substring(21, 4)) < 100)
                        {
                            check.Incident = checks.GetIncident(value.Substring(22, 3));
                        }
                        else
                        {
                            check.Incident = checks.GetIncident("000");
                        }

                        // Lite terminal codes have three digits, so "05" becomes "005".
                        check.TerminalId = value.Substring(19, 2).PadLeft(3, '0');
                    }
                    check.Group = group;
                    // The type comes from a lookup by the final TerminalId, which for Lite is the
                    // padded 3-digit form.
                    check.TerminalType = (int)checks.GetTerminal(check.TerminalId).Type;
                }
            }

            return check;
        }
    }
}
