/*
 * Lays out a fingerprint template record byte for byte with no padding: two 16-bit fields, two
 * single bytes, then 602 template bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Utility.Clases.EmployeesUSB
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TTemplate
    {
        public UInt16 Size = 0;
        public UInt16 PIN = 0;
        public Byte FingerID = 0;
        public Byte Valid = 0;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 602)]
        public byte[] Template = new byte[602];
    }
}
