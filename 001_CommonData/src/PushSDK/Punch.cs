/*
 * One attendance punch with every field kept as a string, plus the reporting device's serial
 * number and IP address.
 */
using System.Net;

namespace CommonData.PushSDK
{
    public struct Punch
    {
        public string EmployeeId;
        public string AttState;
        public string VerifyMode;
        public string Date;
        public string Workcode;
        public string DeviceSN;
        public IPAddress DeviceIP;

    }
}
