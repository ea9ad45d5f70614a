/*
 * Date filter parameters: an all flag, a named interval with a numeric value, and an explicit
 * start and end given as DateTimePlus. Every member has EmitDefaultValue = false, so all = false,
 * intervalValue = 0 and null strings or dates are left out entirely. A receiver cannot tell an
 * explicit false or 0 apart from a field that was never set.
 */
using System.Runtime.Serialization;

namespace Monitor_Mobile.Entities
{
    [DataContract]
    public class eDateParams
    {
        private bool _all;
        private string _intervalName;
        private int _intervalValue;
        private DateTimePlus _startDate;
        private DateTimePlus _endDate;

        [DataMember(EmitDefaultValue = false)]
        public bool all
        {
            get { return _all; }
            set { _all = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public string intervalName
        {
            get { return _intervalName; }
            set { _intervalName = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public int intervalValue
        {
            get { return _intervalValue; }
            set { _intervalValue = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public DateTimePlus startDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public DateTimePlus endDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }
    }
}
