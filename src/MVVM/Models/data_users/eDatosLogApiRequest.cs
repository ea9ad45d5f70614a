/*
 * Log record for one API call: user and device identifiers, host, a datePlus timestamp, the api
 * name, request and response, and timezone, platform and version details.
 */
namespace Monitor_Mobile.MVVM.Models.data_users
{
    public class eDatosLogApiRequest
    {
        /// <summary>
        /// uuid and request are typed object, so any value can be assigned, while response is a
        /// string.
        /// </summary>
        public object uuid { get; set; }
        public string uuiduser { get; set; }
        public string devicefingerprint { get; set; }
        public string hostname { get; set; }
        public datePlus date { get; set; }
        public string api { get; set; }
        public object request { get; set; }
        public string response { get; set; }
        public string timezone { get; set; }
        public string platform { get; set; }
        public string appversion { get; set; }
        public string osversion { get; set; }
        public string devicetype { get; set; }
    }   
}
