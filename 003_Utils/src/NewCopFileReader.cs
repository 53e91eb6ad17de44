/*
 * Reads a tab-separated checks file whose first line must equal ICopFile.versionHeader and turns
 * each later line into a Check, keeping those that resolve to a known employee in data.
 * LoadCopFile treats any 12-character line as a header appended to _headers and passes every other
 * line to NewCheck. The number of headers read so far becomes the check's Group, so checks before
 * the first header get 0 and those after it 1. Success or failure comes back as the return value,
 * with error details left in IDB.Err.
 */
namespace Utils
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using BD;

    using Utils.Idioma;

    internal class NewCopFileReader : CopFileReader
    {
        internal NewCopFileReader(string companyId, Software software)
            : base(companyId, software)
        { }

        public override bool LoadCopFile(string file)
        {
            try
            {
                var lines = File.ReadAllLines(file);

                // Both collections are reset on every call, so the reader holds only the last file
                // loaded.
                data = new List<Check>();
                _headers.Clear();

                // The file is from the old generation program
                if ((lines.Length > 0) && System.String.Compare(lines[0], ICopFile.versionHeader, System.StringComparison.Ordinal) != 0)
                {
                    // Only the description is set on this path; Err.Code and Err.Sender keep
                    // whatever they held before.
                    IDB.Err.Description = Miscelanea.InvalidFileVersion;
                    return false;
                }

                // Starting at 1 skips the version line; an empty file passes the check above and
                // returns true with an empty list.
                for (int i = 1; i < lines.Length; i++)
                {
                    // The header line has size 12, any other length is a check line
                    if (lines[i].Length != 12)
                    {
                        Check check = NewCheck(lines[i], _headers.Count);

                        // NewCheck leaves Code and Name empty for lines with fewer than five
                        // fields or an invalid date or time, so those lines are dropped here.
                        if (!string.IsNullOrEmpty(check.Code) && !string.IsNullOrEmpty(check.Name))
                        {
                            data.Add(check);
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
                // IO failures report code 2 and any other exception -1; both fall through to
                // return false.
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

        /// <summary>
        /// Fields are employee, date, time, terminal, incident; a line with fewer than five fields
        /// (a blank one too) gives an empty Check, which the load drops.
        /// </summary>
        protected override Check NewCheck(string line, int group)
        {
            // Each check line on the input stream has tab separated fields:
            // COD EMP    FECHA      HORA  LECTOR  INCIDENCIA
            // 00001   2008-06-20  07:20:00  1   1

            Check check = new Check();
            string[] field = line.Split('\t');
            string terminal, incident;
            if (field.Length < 5) return check;

            // Fields go through StringToInt first, which strips leading zeros, then are padded:
            // incident "1" and terminal "7" give "0001" and "07" in Pro, "001" and "007" in Lite.
            if (_software == Software.ZkTimePro)
            {
                incident = Conversor.StringToInt(field[4]).ToString().PadLeft(4, '0');
                terminal = Conversor.StringToInt(field[3]).ToString().PadLeft(2, '0');
            }
            else
            {
                incident = Conversor.StringToInt(field[4]).ToString().PadLeft(3, '0');
                terminal = Conversor.StringToInt(field[3]).ToString().PadLeft(3, '0');
            }

            if (CalendarFunctions.IsValidTime(field[2]) && CalendarFunctions.IsValidDate(field[1]))
            {
                Terminal device = checks.GetTerminal(terminal);
                // The employee field is left-padded with zeros to LiteCodeLength.EmployeeId, so a
                // short code is looked up in its padded form.
                Employee employee = checks.GetEmployee(field[0].PadLeft(LiteCodeLength.EmployeeId, '0'));

                check.Code = employee.Code;
                check.Name = employee.Name;
                check.Time = Conversor.ToTimeFormat(field[2]);
                check.Date = Conversor.ToDateFormat(field[1]);
                check.Incident = checks.GetIncident(incident);
                check.TerminalId = device.Code;
                // Group is the header count that LoadCopFile passes in.
                check.Group = group;
                check.TerminalType = (int)device.Type;
            }
            return check;
        }
    }
}
