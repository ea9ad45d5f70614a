/*
 * Builds a stable device identifier by reading MAUI DeviceInfo, concatenating platform, idiom, a
 * virtual flag, manufacturer and model, and hashing the result with SHA-256. versionString is
 * recorded but left out of the hashed text, so OS version changes do not change the fingerprint.
 * The method returns 64 lowercase hex characters, and eDeviceInformation is only a temporary
 * holder inside the call.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Monitor_Mobile.MVVM.Models
{
    public class fingerPrintDeviceModel
    {
        public static string getDeviceFingerprint()
        {
            eDeviceInformation deviceInformation = new eDeviceInformation();

            // isVirtual becomes "True" or "False" through ToString below, and that text is part of
            // the hashed input.
            bool isVirtual = Microsoft.Maui.Devices.DeviceInfo.Current.DeviceType == Microsoft.Maui.Devices.DeviceType.Virtual ? true : false;

            deviceInformation.platform = Microsoft.Maui.Devices.DeviceInfo.Current.Platform.ToString();
            deviceInformation.idiom = Microsoft.Maui.Devices.DeviceInfo.Current.Idiom.ToString();
            deviceInformation.isVirtual = isVirtual.ToString();
            deviceInformation.manufacturer = Microsoft.Maui.Devices.DeviceInfo.Current.Manufacturer;
            deviceInformation.model = Microsoft.Maui.Devices.DeviceInfo.Current.Model;
            deviceInformation.versionString = Microsoft.Maui.Devices.DeviceInfo.Current.VersionString;

            // The parts are joined with no separator, so the hash input is a single run of text
            // such as platform followed directly by idiom.
            string fingerprint = $"{deviceInformation.platform}{deviceInformation.idiom}{deviceInformation.isVirtual}{deviceInformation.manufacturer}{deviceInformation.model}";
            deviceInformation.fingerprintDevice = GetSha256Hash(SHA256.Create(), fingerprint);

            return deviceInformation.fingerprintDevice;
        }

        private static string GetSha256Hash(SHA256 shaHash, string input)
        {
            // The text is encoded as UTF-8 before hashing, so the same device values always give
            // the same 32-byte digest.
            byte[] data = shaHash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
            StringBuilder sBuilder = new StringBuilder();

            for (int i = 0; i < data.Length; i++)
            {
                // "x2" writes each byte as two lowercase hex digits with a leading zero, so byte
                // 10 gives "0a" and 32 bytes give 64 characters.
                sBuilder.Append(data[i].ToString("x2"));
            }

            return sBuilder.ToString();
        }
    }

    public class eDeviceInformation
    {
        public string platform { get; set; }
        public string idiom { get; set; }
        public string isVirtual { get; set; }
        public string manufacturer { get; set; }
        public string model { get; set; }
        public string fingerprintDevice { get; set; }
        public string versionString { get; set; }
    }
}
