/*
 * Describes one alert condition by an integer code, a name, a description, an alert type and a
 * type description, each a plain get/set pair over a private field.
 */
namespace Monitor_Mobile.Entities
{
    public class lConditions
    {
        private int _code;
        private string _description;
        private string _name;
        private string _typeAlert;
        private string _typeDescription;

        /// <summary>
        /// code is an int here, whereas eResponseGeneric stores code as a string and lGeneric
        /// stores it as a double.
        /// </summary>
        public int code
        {
            get { return _code; }
            set { _code = value; }
        }

        public string description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string typeAlert
        {
            get { return _typeAlert; }
            set { _typeAlert = value; }
        }

        public string typeDescription
        {
            get { return _typeDescription; }
            set { _typeDescription = value; }
        }


    }
}
