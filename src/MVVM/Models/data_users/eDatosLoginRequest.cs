/*
 * User request payload carrying identity, registration date, timezone, host and ip, a validity
 * flag, module names and a nested Device. eDatosUserResponse returns a numeric code, a success
 * flag and a message.
 */
namespace Monitor_Mobile.MVVM.Models.data_users
{
    public class eDatosUserRequest
    {
        public string uuid { get; set; }
        public string userName { get; set; }
        public string fullName { get; set; }
        public datePlus registrationDate { get; set; }
        public string timeZoneId { get; set; }
        public string hostname { get; set; }
        public string ip { get; set; }
        public bool valid { get; set; }
        public string namemodule { get; set; }
        public string nicknamemodule { get; set; }
        /// <summary>
        /// A nested object with no default value, so it stays null unless assigned.
        /// </summary>
        public Device device { get; set; }
    }

    /// <summary>
    /// Hardware and software details of the device, all as strings. virtualDevice, for example, is
    /// a string rather than a bool.
    /// </summary>
    public class Device
    {
        public string deviceFingerprint { get; set; }
        public string platform { get; set; }
        public string deviceType { get; set; }
        public string virtualDevice { get; set; }
        public string manuFacturer { get; set; }
        public string deviceName { get; set; }
        public string osVersion { get; set; }
        public string model { get; set; }
        public string appVersion { get; set; }
    }

    /// <summary>
    /// isSuccess and code are separate fields, and nothing here ties one to the other.
    /// </summary>
    public class eDatosUserResponse
    {
        public int code { get; set; }
        public bool isSuccess { get; set; }
        public string message { get; set; }
    }
}
