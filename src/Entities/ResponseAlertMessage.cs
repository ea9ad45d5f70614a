/*
 * Wraps one alert message text in a reply that also carries the inherited message, success and
 * code fields.
 */
using System.Runtime.Serialization;

namespace Monitor_Mobile.Entities
{
    [DataContract]
	public class ResponseAlertMessage : eResponseGeneric
	{
        private string _alertMessage;

        [DataMember]
        public string alertMessage
        {
            get  { return _alertMessage; } 
            set { _alertMessage = value; } 
        }
    }
}
