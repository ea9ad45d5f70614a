/*
 * Base for most reply types here. It holds the message, success flag and code that every server
 * reply shares, bound to those exact JSON keys, and it keeps code as a string.
 */
using Newtonsoft.Json;

namespace Monitor_Mobile.Entities
{
    public class eResponseGeneric
    {
		private string _message;
        private bool _success;
        private string _code;

        [JsonProperty(PropertyName = "message")]
        public string message
        {
            get { return _message; }
            set {  _message = value;}
        }
        [JsonProperty(PropertyName = "success")]
        public bool success
        {
            get { return _success; }
            set { _success = value; }
        }
        [JsonProperty(PropertyName = "code")]
        public string code
        {
            get { return _code; }
            set { _code = value; }
        }
    }
}
