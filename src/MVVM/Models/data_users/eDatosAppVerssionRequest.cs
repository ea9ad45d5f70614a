/*
 * The request sends the OS name and manufacturer, and the response extends eResponseGeneric with
 * the device OS, current and latest version strings, release and support dates, and a url.
 */
using Monitor_Mobile.Entities;

namespace Monitor_Mobile.MVVM.Models.data_users
{
    public class eDatosAppVersionResponse : eResponseGeneric
    {
        public string uuid { get; set; }
        public string osDevice { get; set; }
        public string currentVersion { get; set; }
        public string latestVersion { get; set; }
        /// <summary>
        /// These dates use datePlus, not DateTimePlus, and no conversion between the two exists
        /// here.
        /// </summary>
        public datePlus releaseVersionDate { get; set; }
        public datePlus supportVersionDate { get; set; }
        public string url { get; set; }
    }

    public class eDatosAppVerssionRequest
    {
        public string osName { get; set; }
        public string ManuFacturer { get; set; }
    }
}
