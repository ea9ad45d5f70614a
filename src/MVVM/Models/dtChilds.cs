/*
 * Holds one child row of grouped alert data for display, mostly as plain get/set pairs over
 * backing fields. A few setters also derive display values: qualificationIcon normalizes itself to
 * fixed icon names, scoreColor fills colorScore, transactionAmountColumn sets
 * isVisibletransactionAmountColumn, and iconAlert looks up the active user's module nickname in
 * the local user table to choose nameImage. The derived properties are ordinary settable
 * properties, so a value written to them directly is overwritten the next time the matching source
 * property is set. detailTransaction carries the list of lDetailTransaction entries for this row.
 */
namespace Monitor_Mobile.MVVM.Models
{
    using Microsoft.Maui.Graphics;
    using Monitor_Mobile.DBLocal;
    using Monitor_Mobile.DBLocal.Table;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class dtChilds
    {
        private string _hashColumn;
        private string _grouperColumnValue;
        private bool _qualified;
        private string _qualificationIcon;
        /// <summary>
        /// transactionDate is a DateTime, while dateColumn, hourColumn, dateField and dateSeconds
        /// below hold their values as strings, with no parsing and no link to this field.
        /// </summary>
        private DateTime _transactionDate;
        private string _alertId;
        private string _identifierColumn;
        private string _identifierDetailColumn;
        private string _descriptorColumn;
        private string _descriptorDetailColumn;
        private double _mainScoreColumn;
        private string _scoreColor;
        private string _iconAlert;
        private string _availableBalanceColumn;
        private string _transactionAmountColumn;
        private string _urgencyColumn;
        private string _dateColumn;
        private string _hourColumn;
        private string _dateField;
        private string _dateSeconds;
        private int _numberOfAlerts;
        private int _numberOfPending;
        private bool _attachment;
        private bool _blocked;
        private bool _pending;
        private string _alertMessage;
        private string _transactionID;
        private List<lDetailTransaction> _detailTransaction;

        public string hashColumn
        {
            get => _hashColumn; set
            {
                _hashColumn = value;
            }
        }
        public string grouperColumnValue
        {
            get => _grouperColumnValue; set
            {
                _grouperColumnValue = value;
            }
        }
        public bool qualified
        {
            get => _qualified; set
            {
                _qualified = value;
            }
        }
        public string qualificationIcon
        {
            get => _qualificationIcon; set
            {
                _qualificationIcon = value;

                // The first matching substring wins, checked in the order good, discarded, fraud,
                // pending. For example, "q_fraud_pending" becomes "icon_100_fraud". A value that
                // matches none of them keeps its raw text, and a null value throws from Contains.
                if (_qualificationIcon.Contains("good"))
                {
                    _qualificationIcon = "icon_100_good";

                }
                else if (_qualificationIcon.Contains("discarded"))
                {
                    _qualificationIcon = "icon_100_discarded";
                }
                else if (_qualificationIcon.Contains("fraud"))
                {
                    _qualificationIcon = "icon_100_fraud";
                }
                else if (_qualificationIcon.Contains("pending"))
                {
                    _qualificationIcon = "icon_100_pending";
                }
            }
        }
        public DateTime transactionDate
        {
            get => _transactionDate; set
            {
                _transactionDate = value;
            }
        }
        public string alertId
        {
            get => _alertId; set
            {
                _alertId = value;
            }
        }
        public string identifierColumn
        {
            get => _identifierColumn; set
            {
                _identifierColumn = value;
            }
        }

        public string identifierDetailColumn
        {
            get => _identifierDetailColumn; set
            {
                _identifierDetailColumn = value;
            }
        }

        public string descriptorColumn
        {
            get => _descriptorColumn; set
            {
                _descriptorColumn = value;

            }
        }

        /// <summary>
        /// Image name derived by the iconAlert setter; it stays null until iconAlert is assigned.
        /// </summary>
        public string nameImage { get; set; }

        public string descriptorDetailColumn
        {
            get => _descriptorDetailColumn; set
            {
                _descriptorDetailColumn = value;
            }
        }

        public double mainScoreColumn
        {
            get => _mainScoreColumn; set
            {
                _mainScoreColumn = value;
            }
        }

        /// <summary>
        /// Parsed form of scoreColor, written only by the scoreColor setter.
        /// </summary>
        public Microsoft.Maui.Graphics.Color colorScore { get; set; }
        public string scoreColor
        {
            get => _scoreColor; set
            {
                _scoreColor = value;
                // FromArgb parses a hex color string such as "#FF0000" or "#80FF0000", so
                // scoreColor is expected in that form. The string and the parsed color stay paired
                // only when scoreColor is the one being set.
                colorScore = Color.FromArgb(_scoreColor);
            }
        }

        public string iconAlert
        {
            get => _iconAlert; set
            {
                _iconAlert = value;
                // Each assignment creates a new user-table object and looks up the user keyed by
                // the "UserActive" preference, so setting iconAlert on many rows repeats this
                // lookup once per row. The module nickname found there decides how the icon value
                // is read.
                configTableUserDB _db = new configTableUserDB();
                dGetLoginConfig _dbUserInformation = _db.getByUuid(Microsoft.Maui.Storage.Preferences.Get("UserActive", string.Empty));

                // Both branches call the same helper; the split turns a null iconAlert into
                // string.Empty, so the helper's empty check handles null and empty alike.
                if (!string.IsNullOrEmpty(_iconAlert))
                {
                    nameImage = getImageFromModuleAndIconAlert(_dbUserInformation.nickNameModule, _iconAlert);
                }
                else
                {
                    nameImage = getImageFromModuleAndIconAlert(_dbUserInformation.nickNameModule, string.Empty);
                }
            }
        }

        /// <summary>
        /// Chooses an image name from the module nickname first and the icon value second. Module
        /// tests are substring tests in a fixed order, so a nickname containing both "DB" and "ACR"
        /// takes the DB branch. Any exception, such as one from a null module, is logged and yields
        /// "icon_100_pos", the same name an unmatched module gets.
        /// </summary>
        private string getImageFromModuleAndIconAlert(string module, string iconAlert)
        {
            try
            {
                if (module.Contains("DB"))
                {
                    // Within DB modules only the exact, case-sensitive value "WEB" yields the web
                    // icon. "APP", "web", values starting with a digit and empty values all yield
                    // "icon_100_app".
                    if (iconAlert != string.Empty)
                    {
                        if (char.IsLetter(iconAlert[0]))
                        {
                            if (iconAlert == "APP")
                            {
                                return "icon_100_app";
                            }
                            else if (iconAlert == "WEB")
                            {
                                return "icon_100_web";
                            }
                            {
                                return "icon_100_app";
                            }
                        }
                        else
                        {
                            return "icon_100_app";
                        }
                    }
                    else
                    {
                        return "icon_100_app";
                    }
                }
                else if (module.Contains("ACF") || module.Contains("PMF") || module.Contains("BBF"))
                {
                    // These modules read iconAlert as a card number and pick a card-brand icon
                    // from its first digit.
                    return getIconFronCreditCardNumber(iconAlert);
                }
                else if (module.Contains("ACR"))
                {
                    return "icon_100_bank";
                }
                else if (module.Contains("IOT"))
                {
                    return "icon_100_iot";
                }
                else
                {
                    return "icon_100_pos";
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return "icon_100_pos";
            }
        }

        /// <summary>
        /// Maps the leading digit of a card number to a brand icon: 4 gives visa, 5 or 2 gives
        /// mastercard and 3 gives amex. Any other digit, a non-digit first character, or an empty
        /// or null value gives "icon_100_credit". For example, a value starting with 5 returns
        /// "icon_100_mastercard".
        /// </summary>
        private string getIconFronCreditCardNumber(string iconAlert)
        {
            try
            {

                if (!string.IsNullOrEmpty(iconAlert))
                {
                    // char.IsNumber also accepts non-ASCII numerals such as fractions or digits
                    // from other scripts. For those, subtracting '0' gives a value outside 0-9, so
                    // they fall to the generic credit icon.
                    if (char.IsNumber(iconAlert[0]))
                    {
                        int firstDigit = iconAlert.ToCharArray()[0] - '0';

                        if (firstDigit == 4)
                        {
                            return "icon_100_visa";
                        }
                        else if (firstDigit == 5 || firstDigit == 2)
                        {
                            return "icon_100_mastercard";
                        }
                        else if (firstDigit == 3)
                        {
                            return "icon_100_amex";
                        }
                        else
                        {
                            return "icon_100_credit";
                        }

                    }
                    else
                    {
                        return "icon_100_credit";
                    }
                }
                else
                {
                    return "icon_100_credit";
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return "icon_100_credit";
            }
        }
        public string availableBalanceColumn
        {
            get => _availableBalanceColumn; set
            {
                _availableBalanceColumn = value;
            }
        }

        /// <summary>
        /// Derived by the transactionAmountColumn setter; it is false until that property is first
        /// set.
        /// </summary>
        public bool isVisibletransactionAmountColumn { get; set; }

        public string transactionAmountColumn
        {
            get => _transactionAmountColumn; set
            {
                _transactionAmountColumn = value;
                // Hides the amount only for null, empty, or the exact texts "$0.00" and "Q0.00".
                // Other zero forms such as "0.00" or "$0" still show, as does any nonzero amount
                // like "$12.50".
                if (string.IsNullOrEmpty(_transactionAmountColumn) || _transactionAmountColumn == "$0.00" || _transactionAmountColumn == "Q0.00")
                {
                    isVisibletransactionAmountColumn = false;
                }
                else
                {
                    isVisibletransactionAmountColumn = true;
                }
            }
        }
        public string urgencyColumn
        {
            get => _urgencyColumn; set
            {
                _urgencyColumn = value;
            }
        }
        public string dateColumn
        {
            get => _dateColumn; set
            {
                _dateColumn = value;
            }
        }
        public string hourColumn
        {
            get => _hourColumn; set
            {
                _hourColumn = value;
            }
        }
        public string dateField
        {
            get => _dateField; set
            {
                _dateField = value;
            }
        }
        public string dateSeconds
        {
            get => _dateSeconds; set
            {
                _dateSeconds = value;
            }
        }
        public int numberOfAlerts
        {
            get => _numberOfAlerts; set
            {
                _numberOfAlerts = value;
            }
        }
        public int numberOfPending
        {
            get => _numberOfPending; set
            {
                _numberOfPending = value;
            }
        }
        public bool attachment
        {
            get => _attachment; set
            {
                _attachment = value;
            }
        }
        public bool blocked
        {
            get => _blocked; set
            {
                _blocked = value;
            }
        }
        public bool pending
        {
            get => _pending; set
            {
                _pending = value;
            }
        }
        public string alertMessage
        {
            get => _alertMessage; set
            {
                _alertMessage = value;
            }
        }

        public string transactionID
        {
            get => _transactionID; set
            {
                _transactionID = value;
            }
        }

        /// <summary>
        /// Stores the list reference as given, so the caller's list and this property share one
        /// instance.
        /// </summary>
        public List<lDetailTransaction> detailTransaction
        {
            get => _detailTransaction; set
            {
                _detailTransaction = value;
            }
        }


    }
}
