/*
 * Data contract that identifies a comment by its own uuid, the structure-viewer alert it belongs
 * to, a data-index hash column and a key value.
 */
using System.Runtime.Serialization;

namespace Monitor_Mobile.Entities
{
    [DataContract]
    public class eComment 
    {
        private string _uuid;
        private string _uuidStructureViewerAlert;
        private string _dataIndexHashColumn;
        private string _keyValueComment;

        /// <summary>
        /// All four members are strings marked EmitDefaultValue = false, so any field left null is
        /// omitted from the serialized form instead of being sent as null. A receiver therefore
        /// sees a missing key, not a null value, for every unset field.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string uuid 
        {
            get { return _uuid; }
            set 
            {
                _uuid = value;
            } 
        }


        [DataMember(EmitDefaultValue = false)]
        public string uuidStructureViewerAlert 
        { 
            get { return _uuidStructureViewerAlert; }
            set 
            { 
                _uuidStructureViewerAlert = value;
            } 
        }


        [DataMember(EmitDefaultValue = false)]
        public string dataIndexHashColumn 
        { 
            get { return _dataIndexHashColumn; }
            set 
            {
                _dataIndexHashColumn = value;
            } 
        }


        [DataMember(EmitDefaultValue = false)]
        public string keyValueComment 
        { 
            get { return _keyValueComment; }
            set 
            { 
                _keyValueComment = value;
            } 
        }
    }
}
