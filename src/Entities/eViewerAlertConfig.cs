/*
 * Carries the viewer alert configuration: the structure viewer alert uuid and name, a list of
 * record strings, an event name, a key filter with its value and name, date parameters and a
 * remind flag. The data contract leaves every member out of serialized output while it is null.
 * remind is the one exception and is always written.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Monitor_Mobile.Entities
{
	[DataContract]
	public class eViewerAlertConfig
	{
        [DataMember(EmitDefaultValue = false)]
        public string uuidStructureViewerAlert
        {
            get { return _uuidStructureViewerAlert; }
            set { _uuidStructureViewerAlert = value; }
        }
        [DataMember(EmitDefaultValue = false)]
        public string nameStructureViewerAlert
        {
            get { return _nameStructureViewerAlert; }
            set { _nameStructureViewerAlert = value; }
        }
        [DataMember(EmitDefaultValue = false)]
        public List<string> recordList
        {
            get { return _recordList; }
            set { _recordList = value; }
        }
        [DataMember(EmitDefaultValue = false)]
        public string nameEvent
        {
            get { return _nameEvent; }
            set { _nameEvent = value; }
        }
        [DataMember(EmitDefaultValue = false)]
        public string keyFilter
        {
            get { return _keyFilter; }
            set { _keyFilter = value; }
        }
        [DataMember(EmitDefaultValue = false)]
        public string keyFilterValue
        {
            get { return _keyFilterValue; }
            set { _keyFilterValue = value; }
        }
        [DataMember(EmitDefaultValue = false)]
        public string keyFilterName
        {
            get { return _keyFilterName; }
            set { _keyFilterName = value; }
        }
        [DataMember(EmitDefaultValue = false)]
        public eDateParams dateParams
        {
            get { return _dateParams; }
            set { _dateParams = value; }
        }
        /// <summary>
        /// EmitDefaultValue is true, so remind is written even when it is false, and the receiver
        /// always gets an explicit value.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        public bool remind
        {
            get { return _remind; }
            set { _remind = value; }
        }

        /// <summary>
        /// The backing fields sit below the properties. They all start as null or false, because no
        /// constructor or initializer sets them.
        /// </summary>
        private string _uuidStructureViewerAlert;
        private string _nameStructureViewerAlert;
        private List<string> _recordList;
        private string _nameEvent;
        private string _keyFilter;
        private string _keyFilterValue;
        private string _keyFilterName;
        private eDateParams _dateParams;
        private bool _remind;
    }
}
