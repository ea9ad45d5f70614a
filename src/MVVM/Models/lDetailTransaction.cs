/*
 * One row of a transaction detail view: icon, column name and value, data-index hash, field uuid
 * and field value. Only columnIcon transforms its input.
 */
namespace Monitor_Mobile.MVVM.Models
{
    public class lDetailTransaction
    {
        private string _columnIcon;
        private string _columnName;
        private string _columnValue;
        private string _dataIndexHash;
        private string _uuidField;
        private string _valueField;

        /// <summary>
        /// The setter maps four exact file names to icon resource names: "numerico.png" becomes
        /// "icon_100_numbers", "texto.png" becomes "icon_100_text", "fecha.png" becomes
        /// "icon_100_date", and "monto.png" becomes "icon_100_money". Any other value, including
        /// null, is stored unchanged.
        /// </summary>
        public string columnIcon
        {
            get { return _columnIcon; }
            set
            {
                _columnIcon = value;

                // The comparison is case-sensitive, so "Monto.png" is not mapped. Because the
                // getter returns the mapped value, setting "fecha.png" and then reading gives
                // "icon_100_date".
                if (_columnIcon == "numerico.png")
                {
                    _columnIcon = "icon_100_numbers";
                }
                else if (_columnIcon == "texto.png")
                {
                    _columnIcon = "icon_100_text";
                }
                else if (_columnIcon == "fecha.png")
                {
                    _columnIcon = "icon_100_date";
                }
                else if (_columnIcon == "monto.png")
                {
                    _columnIcon = "icon_100_money";
                }
            }
        }
        /// <summary>
        /// The remaining members store values exactly as given.
        /// </summary>
        public string columnName
        {
            get { return _columnName; }
            set
            {
                _columnName = value;
            }
        }

        public string columnValue
        {
            get { return _columnValue; }
            set
            {
                _columnValue = value;
            }
        }

        public string dataIndexHash
        {
            get { return _dataIndexHash; }
            set
            {
                _dataIndexHash = value;
            }
        }

        public string uuidField
        {
            get { return _uuidField; }
            set
            {
                _uuidField = value;
            }
        }

        public string valueField
        {
            get { return _valueField; }
            set
            {
                _valueField = value;
            }
        }
    }
}
