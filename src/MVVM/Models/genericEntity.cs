/*
 * Minimal entity with uuid, name and description. Each member carries both a Newtonsoft
 * JsonProperty and a DataContract DataMember, so the key names depend on which serializer is used.
 */
using Newtonsoft.Json;

namespace Monitor_Mobile.MVVM.Models
{
    [System.Runtime.Serialization.DataContract]
    public class genericEntity
    {
        private string _uuid;
        private string _name;
        private string _description;

        /// <summary>
        /// With Newtonsoft this member reads and writes the key "uuidUser", while DataContract
        /// serialization uses "uuid". The two serializers do not produce the same key for this
        /// member.
        /// </summary>
        [JsonProperty(PropertyName = "uuidUser")]
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        public string uuid
        {
            get { return _uuid; }
            set
            {
                _uuid = value;
            }
        }

        /// <summary>
        /// EmitDefaultValue = false affects only the DataContract serializer. Newtonsoft still
        /// writes nulls unless its own settings say otherwise.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        public string name
        {
            get { return _name; }
            set
            {
                _name = value;
            }
        }

        [JsonProperty(PropertyName = "description")]
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        public string description
        {
            get { return _description; }
            set
            {
                _description = value;
            }
        }

    }
}
