/*
 * Builds one SSR_TUser record per employee and writes it raw to the user.dat stream that the base
 * class's ExportUserInfo opened. Subclasses fill in access settings through
 * GetAccessSettingsFromDevice before the record is serialized. The constructor creates the
 * fingerprint engine that the base class's template export uses.
 */
using System;
using Utility.Classes.EmployeesUSB;
using System.Windows.Forms;
using xControlZKLauncher.Schema;

namespace Utility.Clases.EmployeesUSB
{
    public abstract class ExportColouredEmployeesUSBBase : ExportEmployeesUSBBase
    {
        protected abstract bool GetAccessSettingsFromDevice(SSR_TUser newUser, string deviceId);

        public ExportColouredEmployeesUSBBase(string companyId)
        {
            m_companyId = companyId;
            m_biokey = new ZKFPEngXControl.ZKFPEngXClass();
        }

        protected override bool WriteEmployeeToFile(string deviceId, EmployeeUSBInfo employee)
        {
            //Estructura para escribir la información del empleado en el archivo
            SSR_TUser newUser = new SSR_TUser();

            string pin2 = Utils.Conversor.StringToInt(employee.Code).ToString();
            newUser.PIN2 = ConvertStringToBytes(pin2, 24);

            // PIN is the employee's 1-based list position, the same value the template exports
            // use, so users and fingerprints match.
            newUser.PIN = (UInt16)(m_employees.IndexOf(employee) + 1);

            // A non-empty card must parse as a decimal UInt32; an empty one becomes all zero
            // bytes.
            if (!string.IsNullOrEmpty(employee.Card))
                newUser.Card = ConvertIntToBytes((UInt32)UInt32.Parse(employee.Card), newUser.Card.Length);
            else
                newUser.Card = ConvertIntToBytes(0, newUser.Card.Length);

            newUser.Name = ConvertStringToBytes(employee.Name, newUser.Name.Length);
            // Privilege 2 gives (2^2 - 1) << 1 = 6, which the 0x0E mask keeps.
            newUser.Privillege = ParsePrivilegeValue(employee.Privileges);
            newUser.Password = ConvertStringToBytes(employee.Password, newUser.Password.Length);

            //Info de timeZones, etc.
            bool exito = GetAccessSettingsFromDevice(newUser, deviceId);

            //Serializo estructura y la escribo en el fichero
            m_exportStream.Write(RawSerialize(newUser, typeof(SSR_TUser)));
            // Returns the access-settings result; the record was written either way.
            return exito;
        }
    }
}
