/*
 * Holds a date and time as six separate integer parts, with each part serialized as its own data
 * member. Nothing here validates or converts the values, so a month of 13 or an hour of 25 passes
 * through unchanged, and any part never set stays 0.
 */
using System.Runtime.Serialization;

namespace Monitor_Mobile.Entities
{
    [DataContract]
    public class DateTimePlus
    {
        private int _day;
        private int _month;
        private int _year;
        private int _hour;
        private int _minute;
        private int _second;

        /// <summary>
        /// These members have no EmitDefaultValue = false, so zero values are still written out,
        /// unlike the optional members in the other contracts.
        /// </summary>
        [DataMember]
        public int day
        {
            get { return _day; }
            set { _day = value; }
        }

        [DataMember]
        public int month
        {
            get { return _month; }
            set { _month = value; }
        }

        [DataMember]
        public int year
        {
            get { return _year; }
            set { _year = value; }
        }

        [DataMember]
        public int hour
        {
            get { return _hour; }
            set { _hour = value; }
        }

        [DataMember]
        public int minute
        {
            get { return _minute; }
            set { _minute = value; }
        }

        [DataMember]
        public int second
        {
            get { return _second; }
            set { _second = value; }
        }
    }
}
