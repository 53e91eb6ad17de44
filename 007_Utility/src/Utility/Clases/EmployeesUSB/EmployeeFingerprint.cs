/*
 * Holds one fingerprint as a plain value: a finger number, the template text and a biokey number,
 * all set together by the constructor.
 */
using System;

namespace Utility.Clases.EmployeesUSB
{
    public struct EmployeeFingerprint
    {
        public Int32 FingerId;
        public string Template;
        public Int32 Biokey;

        public EmployeeFingerprint(Int32 fingerId, String template, Int32 biokey)
        {
            FingerId = fingerId;
            Template = template;
            Biokey = biokey;
        }
    }
}
