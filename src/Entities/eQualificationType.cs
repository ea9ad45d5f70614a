/*
 * Holds one qualification type as display data: a uuid, names, an icon, header and selected flags,
 * a display order and a list of eQualificationIndicators. Two setters add rules: uuid refuses
 * empty values, and icon maps short status words to image names.
 */
using System;
using System.Collections.Generic;

namespace Monitor_Mobile.Entities
{
    public class eQualificationType
    {
        private string _uuid;
        private string _name;
        private string _qualificationName;
        private string _icon;
        private bool _qualificationHeader;
        private bool _selected;
        private List<eQualificationIndicators> _indicators;
        private int _order;
        public string uuid
        {
            get { return _uuid; }
            // Assigning null or empty throws a plain Exception before anything is stored, so
            // anything filling this object must give a uuid; an object that is never assigned one
            // still reads null.
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new Exception("uuidUser must have a value.");

                _uuid = value;
            }
        }

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string qualificationName
        {
            get { return _qualificationName; }
            set { _qualificationName = value; }
        }

        public string icon
        {
            get { return _icon; }
            // Only "good", "discarded" and "fraud" are mapped here, case-sensitively; "pending" is
            // stored unchanged, unlike in Qualificationtype.
            set {
                _icon = value;
                if (_icon == "good")
                    _icon = "icon_100_good";
                else if (_icon == "discarded")
                    _icon = "icon_100_discarded";
                else if (_icon == "fraud")
                    _icon = "icon_100_fraud";
            }
        }
        public bool qualificationHeader
        {
            get { return _qualificationHeader; }
            set { _qualificationHeader = value; }
        }

        public bool selected
        {
            get { return _selected; }
            set { _selected = value; }
        }
        public List<eQualificationIndicators> indicators
        {
            get { return _indicators; }
            set { _indicators = value; }
        }
        public int order
        {
            get { return _order; }
            set { _order = value; }
        }
    }
}
