/*
 * Imports employees and fingerprints from device export files into database tables whose names end
 * with the company id. GetEmployees reads fixed-size SSR_TUser records, keeps each one in m_users,
 * and writes the employee row and, unless the device id is Ignore, its access settings.
 * GetEquivalenceList fills m_users without writing anything. GetTemplates reads fingerprint
 * records and maps each record's PIN to an employee code through m_users, so one of the two
 * readers must run first on the same instance. Employee and fingerprint writes count the existing
 * rows first, then insert, update or skip, and the readers here stop at the first failed write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using ZKFPEngXControl;
using Utility.Classes.EmployeesUSB;

namespace Utility.Clases.EmployeesUSB
{
    public class ImportColouredScreenEmployeesUSBBase : ImportEmployeesUSBBase
    {
        #region Private members
        /// <summary>
        /// Records from the last employee file read, in file order. GetFingerCodeFromUser turns a
        /// device PIN into the stored employee code from this list alone, and each successful file
        /// open clears it.
        /// </summary>
        private List<SSR_TUser> m_users;
        #endregion

        #region Public functions
        public ImportColouredScreenEmployeesUSBBase(String companyId)
        {
            m_companyId = companyId;

            m_biokey = new ZKFPEngXClass();
            // Algorithm number stored with each fingerprint. GetBiokey10Fingerprint changes it to
            // 10, and no code here sets it back.
            m_biokeyVersion = "9";
            m_users = new List<SSR_TUser>();
        }

        /// <summary>
        /// Looks up the nine-digit code for the PIN in m_users, then counts the rows this employee,
        /// finger and algorithm already have. A count of -1 returns false, 0 inserts a row, 1
        /// updates that row's template text, and any other count returns true without writing.
        /// Example: a count of 1 gives 1 + 1 = 2, which takes the update case.
        /// </summary>
        protected override bool InsertFingerprintInDB(Int32 employeeId, Int32 fingerId, string template)
        {
            string[] fields;
            string[] values;
            string employeeCode;
            employeeCode = GetFingerCodeFromUser(employeeId);

            //Comprobamos que la huella no existe para el empleado y algoritmo seleccionado
            string sql = "SELECT COUNT(*) FROM EMPLEADOS_HUELLAS{0} WHERE IdEmpleado = '{1}' AND Dedo = {2} AND Algoritmo = {3}";
            long duplicated = BD.IDB.Scalar(String.Format(sql, m_companyId, EscapeSqlValue(employeeCode), fingerId, m_biokeyVersion));
            if (duplicated > 1 || duplicated < -1)
            {
                return true;
            }
            switch ((int)(duplicated + 1))
            {
                case 0:
                    return false;
                case 2:
                    fields = new string[] { "Cadena", "Algoritmo" };
                    values = new string[] { template, m_biokeyVersion };
                    return BD.IDB.Save("EMPLEADOS_HUELLAS" + m_companyId, fields, values, String.Format("IdEmpleado = '{0}' AND Dedo = {1} AND Algoritmo = {2}", EscapeSqlValue(employeeCode), fingerId, m_biokeyVersion));
                default:
                    //Huella sin duplicar
                    fields = new string[] { "IdEmpleado", "Dedo", "Cadena", "Algoritmo" };
                    values = new string[] { employeeCode, fingerId.ToString(), template, m_biokeyVersion };
                    return BD.IDB.Save("EMPLEADOS_HUELLAS" + m_companyId, fields, values);
            }
        }

        /// <summary>
        /// A template.fp10.1 file in the folder selects the version-10 reader; without that file
        /// the base class handles the folder.
        /// </summary>
        public override bool GetTemplates(string path)
        {
            if (File.Exists(path + @"\template.fp10.1"))
            {
                return GetBiokey10Fingerprint(path);
            }
            else
            {
                return base.GetTemplates(path);
            }
        }

        /// <summary>
        /// Reads the version-10 file as back-to-back records: a header deserialized into STemplate,
        /// then Size - 6 bytes of template data, so a Size of 606 reads 600 bytes. The fingerprint
        /// engine's EncodeTemplate turns each block into text, which is saved with algorithm 10.
        /// The loop ends at the end of the stream or at the first failed save, and that result is
        /// returned.
        /// </summary>
        private bool GetBiokey10Fingerprint(string path)
        {
            bool success;
            byte[] buffer;
            StreamReader sr;
            string template;
            BinaryReader br;

            success = Utils.Functions.OpenFile(path + @"\template.fp10.1", out sr);
            // Set whether or not the open succeeded, so any later save from this instance uses
            // algorithm 10.
            m_biokeyVersion = "10";
            if (success == true)
            {
                STemplate t10 = new STemplate();
                Int32 count = 0;
                byte[] tBuff;

                // The header is read through this 28-byte buffer, so the marshalled size of
                // STemplate must not exceed 28 bytes.
                buffer = new byte[28];
                br = new BinaryReader(sr.BaseStream);
                while ((br.BaseStream.Length > br.BaseStream.Position) && (success != false))
                {
                    template = String.Empty;
                    br.Read(buffer, 0, Marshal.SizeOf(typeof(STemplate)));
                    t10 = (STemplate)RawDeserialize(buffer, typeof(STemplate));
                    tBuff = new byte[t10.Size - 6];
                    br.Read(tBuff, 0, t10.Size - 6);
                    m_biokey.EncodeTemplate(tBuff, ref template);
                    count++;
                    success = InsertFingerprintInDB(t10.PIN, t10.FingerID, template);
                }
                br.Close();
                sr.Close();

                br = null;
                sr.Dispose();
                sr = null;
            }
            return success;
        }

        /// <summary>
        /// Searches m_users in order for the first record whose PIN equals innerCode. It reads that
        /// record's PIN2 bytes up to the first zero as ASCII and left-pads them with zeros to nine
        /// characters, so the bytes '1','2','3',0 give "000000123". Returns null when no record
        /// matches.
        /// </summary>
        protected string GetFingerCodeFromUser(Int32 innerCode)
        {
            int i = 0;
            bool found = false;
            string code = null;

            if (m_users == null)
            {
                throw new ArgumentNullException();
            }
            while (!found && i < m_users.Count)
            {
                if (m_users[i].PIN == innerCode)
                {
                    found = true;
                    int j = 0;
                    for (; j < m_users[i].PIN2.Length; j++)
                    {
                        if (m_users[i].PIN2[j] == 0)
                        {
                            break;
                        }
                    }
                    code = Encoding.ASCII.GetString(m_users[i].PIN2, 0, j).PadLeft(9, '0');
                }
                i++;
            }
            return code;
        }

        /// <summary>
        /// Loads an employee export made of 72-byte records. If the file is empty or its length
        /// isn't a multiple of 72, it sets the database error description and returns false without
        /// reading. Each record goes into m_users before its database write, and reading stops at
        /// the first write that fails.
        /// </summary>
        public override bool GetEmployees(String path, String deviceId)
        {
            byte[] buffer;
            StreamReader sr;
            BinaryReader br;
            Int32 userLength;
            bool success;

            buffer = new byte[72];
            sr = null;
            success = Utils.Functions.OpenFile(path, out sr);
            userLength = 129;

            if (success == true)
            {
                m_users.Clear();

                SSR_TUser user = new SSR_TUser();

                br = new BinaryReader(sr.BaseStream, Encoding.Unicode);
                if (br.BaseStream.Length == 0 || br.BaseStream.Length % 72 != 0)
                {
                    BD.IDB.Err.Description = Idioma.Miscelanea.InvalidFileFormat;
                    success = false;
                }
                br.BaseStream.Position = 0;
                while (success && br.PeekChar() != -1)
                {
                    br.Read(buffer, 0, Marshal.SizeOf(typeof(SSR_TUser)));
                    user = (SSR_TUser)RawDeserialize(buffer, typeof(SSR_TUser));
                    m_users.Add(user);
                    success = InsertEmployeeIntoDb(userLength, user, deviceId);
                }
                br.Close();
                sr.Close();

                br = null;
                sr.Dispose();
                sr = null;
            }
            return success;
        }

        #region Private functions

        /// <summary>
        /// Runs the same file check and record parsing as GetEmployees but only refills m_users.
        /// This gives GetFingerCodeFromUser its PIN-to-code table without touching the employee
        /// tables.
        /// </summary>
        public bool GetEquivalenceList(String path, String deviceId)
        {
            byte[] buffer;
            StreamReader sr;
            BinaryReader br;
            bool success;

            buffer = new byte[72];
            sr = null;
            success = Utils.Functions.OpenFile(path, out sr);

            if (success == true)
            {
                m_users.Clear();

                SSR_TUser user = new SSR_TUser();

                br = new BinaryReader(sr.BaseStream, Encoding.Unicode);
                if (br.BaseStream.Length == 0 || br.BaseStream.Length % 72 != 0)
                {
                    BD.IDB.Err.Description = Idioma.Miscelanea.InvalidFileFormat;
                    success = false;
                }
                br.BaseStream.Position = 0;
                while (success && br.PeekChar() != -1)
                {
                    br.Read(buffer, 0, Marshal.SizeOf(typeof(SSR_TUser)));
                    user = (SSR_TUser)RawDeserialize(buffer, typeof(SSR_TUser));
                    m_users.Add(user);
                }
                br.Close();
                sr.Close();

                br = null;
                sr.Dispose();
                sr = null;
            }
            return success;
        }

        /// <summary>
        /// Writes the employee row first and the access settings only if that write succeeded, so a
        /// failure in either step returns false.
        /// </summary>
        protected override bool InsertEmployeeIntoDb(Int32 usesUserTimeSlots, object user, String deviceId)
        {
            string code, name, privileges, password, card;
            bool success;
            ParseBinaryData((SSR_TUser)user, out code, out name, out password, out privileges, out card);
            success = InsertUserInfo(code, card, name, password, privileges);
            if (success)
            {
                success = InsertEmployeeAccessSettings(usesUserTimeSlots, user, deviceId);
            }
            return success;
        }

        /// <summary>
        /// Returns true without writing when deviceId equals Ignore. If TimeZones[0] is 1, entries
        /// 1 to 3 become the three slot ids, with access type TimeSlots and group 0. Any other
        /// value stores zero slots and access type Groups with the user's Group. The employee id
        /// here is the numeric PIN padded to five digits, so PIN 42 becomes "00042"; the employee
        /// row uses the nine-digit PIN2 code instead.
        /// </summary>
        private bool InsertEmployeeAccessSettings(Int32 usesUserTimeSlots, object user, String deviceId)
        {
            if (deviceId == Ignore)
            {
                return true;
            }
            Int32 timeSlot1, timeSlot2, timeSlot3, groupId;
            AccessType accessType;
            bool success;

            ushort[] timeZones = ((SSR_TUser)user).TimeZones;
            //timeSlots[0] contains if user has time slots or not
            if (timeZones[0] == 1)
            {
                timeSlot1 = (int)timeZones[1];
                timeSlot2 = (int)timeZones[2];
                timeSlot3 = (int)timeZones[3];
                accessType = AccessType.TimeSlots;
                groupId = 0;
            }
            else
            {
                timeSlot1 = 0;
                timeSlot2 = 0;
                timeSlot3 = 0;
                accessType = AccessType.Groups;
                groupId = ((SSR_TUser)user).Group;
            }
            success = WriteAccessSettingsToDatabase(((SSR_TUser)user).PIN.ToString().PadLeft(5, '0'), deviceId, timeSlot1, timeSlot2, timeSlot3, groupId, accessType);
            return success;
        }

        /// <summary>
        /// Replaces the settings rather than updating them. It deletes the row for this employee
        /// and terminal and inserts a new one with access flag "1" only if the delete succeeded.
        /// Slot ids are padded to two digits, so 3 is stored as "03".
        /// </summary>
        protected override bool WriteAccessSettingsToDatabase(string employeeId, string deviceId, int timeZone1, int timeZone2, int timeZone3, int groupId, AccessType accessType)
        {
            string[] fields;
            string[] values;
            bool success;
            fields = new String[] { "IdEmpleado", "IdTerminal", "TipoAcceso", "TieneAcceso", "IdFranja1", "IdFranja2", "IdFranja3", "IdGrupo" };
            success = BD.IDB.Delete("EMPLEADOS_ACCESO" + m_companyId, String.Format("IdEmpleado = '{0}' AND IdTerminal = '{1}'", EscapeSqlValue(employeeId), EscapeSqlValue(deviceId)));
            if (success)
            {
                values = new String[] { employeeId, deviceId, ((int)accessType).ToString(), "1", timeZone1.ToString().PadLeft(2, '0'), timeZone2.ToString().PadLeft(2, '0'), timeZone3.ToString().PadLeft(2, '0'), groupId.ToString() };
                success = BD.IDB.Save("EMPLEADOS_ACCESO" + m_companyId, fields, values);
            }
            return success;
        }

        /// <summary>
        /// Makes the same count-driven choice as for fingerprints, keyed on Codigo. A count of -1
        /// returns false. A count of 1 updates card, alias, password and privileges and leaves
        /// Nombre as it was. A count of 0 inserts a row with the name in both Nombre and Alias and
        /// location and centre "01". Any other count returns true without writing.
        /// </summary>
        protected override bool InsertUserInfo(string code, string card, string name, string password, string privileges)
        {
            string[] fields;
            string[] values;
            string sql;

            sql = "SELECT COUNT(Codigo) FROM EMPLEADOS" + m_companyId + " WHERE Codigo = '" + EscapeSqlValue(code) + "'";
            long duplicated = BD.IDB.Scalar(sql);
            if (duplicated > 1 || duplicated < -1)
            {
                return true;
            }
            switch ((int)(duplicated + 1))
            {
                case 0:
                    return false;
                case 2:
                    fields = new string[] { "Tarjeta", "Alias", "Password", "Privilegios" };
                    values = new string[] { card, name, password, privileges };
                    return BD.IDB.Save("EMPLEADOS" + m_companyId, fields, values, "Codigo = '" + EscapeSqlValue(code) + "'");
                default:
                    fields = new string[] { "Codigo", "Tarjeta", "Nombre", "Alias", "Password", "Privilegios", "IdUbicacion", "IdCentro" };
                    values = new string[] { code.ToString(), card, name, name, password, privileges, "01", "01" };
                    return BD.IDB.Save("EMPLEADOS" + m_companyId, fields, values);
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, so O'Neil
        /// becomes O''Neil; null is returned as null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns a raw record into the strings stored for an employee. Each byte field is read up
        /// to its first zero byte, and the code is padded to nine digits the same way as in
        /// GetFingerCodeFromUser.
        /// </summary>
        private void ParseBinaryData(SSR_TUser user, out string code, out string name, out string password, out string privileges, out string card)
        {
            int i;
            //Employee code
            i = 0;
            for (; i < user.PIN2.Length; i++)
            {
                if (user.PIN2[i] == 0)
                {
                    break;
                }
            }
            code = Encoding.ASCII.GetString(user.PIN2, 0, i).PadLeft(9, '0');
            //Employee fullname
            i = 0;
            for (; i < user.Name.Length; i++)
            {
                // The letter test checks the first byte on every pass. If that byte isn't a letter
                // the name is an empty string; otherwise the name runs to the first zero byte.
                if (user.Name[i] == 0 || !Char.IsLetter((char)user.Name[0]))
                {
                    break;
                }
            }
            name = Encoding.ASCII.GetString(user.Name, 0, i);
            //Employee password
            i = 0;
            for (; i < user.Password.Length; i++)
            {
                if (user.Password[i] == 0)
                {
                    break;
                }
            }
            // Password bytes are decoded with the system's default code page, while code and name
            // use ASCII.
            password = Encoding.Default.GetString(user.Password, 0, i);
            //Employee privileges
            switch ((PrivilegesInDevice)user.Privillege)
            {
                // Device roles fold into two stored levels: Regular, Enroller and any unlisted
                // value become "0", while Recorder, Administrator and Supervisor become "3".
                case PrivilegesInDevice.Regular:
                    privileges = "0";
                    break;
                case PrivilegesInDevice.Enroller:
                    privileges = "0";
                    break;
                case PrivilegesInDevice.Recorder:
                    privileges = "3";
                    break;
                case PrivilegesInDevice.Administrator:
                    privileges = "3";
                    break;
                case PrivilegesInDevice.Supervisor:
                    privileges = "3";
                    break;
                default:
                    privileges = "0";
                    break;
            }
            //Employee card
            // The four bytes are the little-endian number the export writes, so bytes {24, 0, 0, 0}
            // give 24, stored as "0000000024".
            uint cardNumber = BitConverter.ToUInt32(user.Card, 0);
            // A card number of zero means no card and is stored as an empty string.
            if (cardNumber == 0)
            {
                card = string.Empty;
            }
            else
            {
                card = cardNumber.ToString().PadLeft(10, '0');
            }
        }
        #endregion
        #endregion
    }
}
