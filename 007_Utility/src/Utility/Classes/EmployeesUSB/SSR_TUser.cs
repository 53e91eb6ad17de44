using System;
using System.Runtime.InteropServices;

namespace Utility.Classes.EmployeesUSB
{
    /// <summary>
    /// User record of the colour-screen terminals' user.dat: 72 packed bytes. A class, so the access
    /// settings the caller fills in reach the serialised record; arrays sized for the record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class SSR_TUser
    {
        public UInt16 PIN;
        public byte Privillege;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Password = new byte[8];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] Name = new byte[24];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Card = new byte[4];
        public byte Group;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public UInt16[] TimeZones = new UInt16[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] PIN2 = new byte[24];
    }
}
