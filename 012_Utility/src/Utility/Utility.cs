/*
 * Declares three plain enums: kind of access, privilege level on a device, and what content an
 * export includes.
 */
using System.Windows.Forms;

namespace Utility
{
  #region "ENUM"

  namespace Clases.EmployeesUSB
  {
    public enum AccessType
    {
      Groups,
      TimeSlots
    }

    /// <summary>
    /// Values skip numbers (0, 1, 2, 6, 14), so any other integer cast here has no name.
    /// </summary>
    public enum PrivilegesInDevice
    {
      Regular       = 0,
      Enroller      = 1,
      Recorder      = 2,
      Administrator = 6,
      Supervisor    = 14
    }

    public enum ExportationType
    {
      UserInfoOnly,
      FingerprintTemplatesOnly,
      UserInfoAndFingerprintTemplates
    }
  }
  #endregion
}
