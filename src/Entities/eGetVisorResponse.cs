/*
 * Maps the viewer reply that lists qualification types. Each Qualificationtype bundles its actions
 * taken, indicators, pending types and result types with display data such as an icon, a name, an
 * order and header and selected flags. Assigning icon turns four short status words into image
 * names. Configurationwcf groups six members typed object, each taking whatever JSON value
 * arrives.
 */
using System.Collections.Generic;

namespace Monitor_Mobile.Entities
{
    public class eGetVisorResponse
    {
        public List<Qualificationtype> qualificationType { get; set; }
    }

    public class Qualificationtype
    {
        private string _icon;
        public List<Actiontaken> actionTaken { get; set; }
        public bool hasActionTaken { get; set; }
        /// <summary>
        /// Matching is exact and case-sensitive: "good" becomes "icon_100_good", while "Good" or
        /// any other value is kept as given. The getter returns the mapped name, not the assigned
        /// text.
        /// </summary>
        public string icon { 
            get
            {
                return _icon;
            }
            set
            {
                _icon = value;
                if (_icon == "good")
                    _icon = "icon_100_good";
                else if (_icon == "discarded")
                    _icon = "icon_100_discarded";
                else if (_icon == "fraud")
                    _icon = "icon_100_fraud";
                else if (_icon == "pending")
                    _icon = "icon_100_pending";
            } 
        }
        public List<indicators> indicators { get; set; }
        public string name { get; set; }
        public int order { get; set; }
        public List<Pendingtype> pendingType { get; set; }
        public bool qualificationHeader { get; set; }
        public string qualificationName { get; set; }
        public object[] qualificationTranslation { get; set; }
        public List<Resulttype> resultType { get; set; }
        public bool selected { get; set; }
        public string uuid { get; set; }
    }

    public class Actiontaken
    {
        public string actionTakenName { get; set; }
        public string uuid { get; set; }
    }

    public class indicators
    {
        public bool automaticCalculation { get; set; }
        public bool editable { get; set; }
        public string name { get; set; }
        public string nameIndicator { get; set; }
        /// <summary>
        /// nameUnique and uuid are typed object, so they keep whatever JSON value arrives, while
        /// uuidIndicator is a string.
        /// </summary>
        public object nameUnique { get; set; }
        public object uuid { get; set; }
        public string uuidIndicator { get; set; }
        public bool visible { get; set; }
        /// <summary>
        /// value is a double here, whereas eQualificationIndicators keeps its value as a decimal.
        /// </summary>
        public double value { get; set; }
    }

    public class Configurationwcf
    {
        public object methodName { get; set; }
        public object parameters { get; set; }
        public object uriWcfAutomatic { get; set; }
        public object uuidMethod { get; set; }
        public object uuidWcf { get; set; }
        public object wcfName { get; set; }
    }

    public class Pendingtype
    {
        public string description { get; set; }
        public int minutes { get; set; }
        public string name { get; set; }
        public string pendingTypeName { get; set; }
        public bool remember { get; set; }
        public bool specificDate { get; set; }
        public bool times { get; set; }
        public string uuid { get; set; }
    }

    public class Resulttype
    {
        public string resultTypeName { get; set; }
        public string uuid { get; set; }
    }


}
