using System.Net;

namespace CommonData.PushSDK
{
    /// <summary>
    /// Photo record parsed from a push upload.
    /// </summary>
    public struct Photo
    {
        /// <summary>
        /// This is the Year-Month-Day Hour:Minute:Second format
        /// </summary>
        public string Datetime;
        /// <summary>
        /// Can be empty when the photo comes from a failed verification.
        /// </summary>
        public string EmployeeId;
        /// <summary>
        /// this is a zkteco proprietary conversion for a boolean
        /// </summary>
        public bool AuthenticationFailed;
        /// <summary>
        /// Format should description be Width * Height
        /// </summary>
        public string Size;
        /// <summary>
        /// Timestamp (different of timestamp to 1990, specify the exact number of seconds)
        /// </summary>
        public long Stamp;
        /// <summary>
        /// Base64 image
        /// </summary>
        public byte[] Value;
        public string DeviceSN;
        /// <summary>
        /// Is the IP from the device the photo came from
        /// </summary>
        public IPAddress DeviceIP;
    }
}
