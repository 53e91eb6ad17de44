using System.Collections.Generic;
using Utility.Clases.EmployeesUSB;

namespace xControlZKLauncher.Schema
{
    /// <summary>
    /// An employee as the USB export writes him to the terminal's files.
    /// </summary>
    public class EmployeeUSBInfo
    {
        public string Code;
        public string Card;
        public string Name;
        public int Privileges;
        public string Password;
        public List<EmployeeFingerprint> Fingerprints = new List<EmployeeFingerprint>();
    }
}
