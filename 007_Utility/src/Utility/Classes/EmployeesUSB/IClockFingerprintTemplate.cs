/*
 * Maps a fingerprint record header with no padding: a 16-bit size and PIN, finger and valid bytes,
 * then a template array marshalled as one byte.
 */
using System;
using System.Runtime.InteropServices;

namespace Utility.Classes.EmployeesUSB
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IClockFingerprintTemplate
    {
        public UInt16 Size;
        public UInt16 PIN;
        public byte FingerID;
        public byte Valid;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[] Template;
    }
}
