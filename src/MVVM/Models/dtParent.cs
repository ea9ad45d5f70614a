/*
 * Holds one parent, or grouping, row of alert data for display, identified by grouperColumnHash,
 * grouperColumnValue and uuidColumnGrouper, with a read flag alongside the alert fields. Most
 * members are plain get/set pairs; scoreColor, transactionAmountColumn and iconAlert also compute
 * colorScore, isVisibletransactionAmountColumn and nameImage when set. The icon choice reads the
 * active user's module nickname from the local user table, keyed by the "UserActive" preference,
 * on every assignment. Unlike dtChilds, numberOfAlerts is a string here, and the icon helpers are
 * separate copies, so a change to one class does not reach the other.
 */
namespace Monitor_Mobile.MVVM.Models
{
    using Microsoft.Maui.Graphics;
    using Monitor_Mobile.DBLocal;
    using Monitor_Mobile.DBLocal.Table;
    using Monitor_Mobile.MVVM.ViewModels;
    using System;
    using System.Linq;

    public class dtParent
    {
        #region Variables
        private string _grouperColumnHash;
        private string _grouperColumnValue;
        private string _uuidColumnGrouper;
        private bool _qualified;
        private bool _read;
        private string _alertId;
        private string _identifierColumn;
        private string _identifierDetailColumn;
        private string _descriptorColumn;
        private string _descriptorDetailColumn;
        private double _mainScoreColumn;
        private string _scoreColor;
        private string _availableBalanceColumn;
        private string _transactionAmountColumn;
        private string _urgencyColumn;
        private string _dateColumn;
        private string _iconAlert;
        private string _hourColumn;
        private string _numberOfAlerts;
        private int _numberOfPending;
        private bool _attachment;
        private bool _blocked;
        private bool _pending;
        private string _alertMessage;
        private string _dateField;
        private string _videoColumn;
        private string _operationTypeColumn;

        #endregion


        public string grouperColumnHash
        {
            get => _grouperColumnHash; set
            {
                _grouperColumnHash = value;
            }
        }

        public string grouperColumnValue
        {
            get => _grouperColumnValue; set
            {
                _grouperColumnValue = value;
            }
        }

        /// <summary>
        /// Third grouping key beside the hash and the value; it is stored as given, with no check
        /// against them.
        /// </summary>
        public string uuidColumnGrouper
        {
            get => _uuidColumnGrouper; set
            {
                _uuidColumnGrouper = value;
            }
        }
        public bool qualified
        {
            get => _qualified; set
            {
                _qualified = value;
            }
        }
        public bool read
        {
            get => _read; set
            {
                _read = value;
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
        /// Set through scoreColor; assigning it directly leaves scoreColor unchanged.
        /// </summary>
        public Microsoft.Maui.Graphics.Color colorScore { get; set; }
        public string scoreColor
        {
            get => _scoreColor; set
            {
                _scoreColor = value;
                // Expects a hex color string that Color.FromArgb can read, for example "#00FF00"
                // for green; the parse runs on every assignment.
                colorScore = Color.FromArgb(_scoreColor);
            }
        }
        public string availableBalanceColumn
        {
            get => _availableBalanceColumn; set
            {
                _availableBalanceColumn = value;
            }
        }

        public bool isVisibletransactionAmountColumn { get; set; }

        public string transactionAmountColumn
        {
            get => _transactionAmountColumn; set
            {
                _transactionAmountColumn = value;
                // An amount of "Q0.00" or "$0.00" hides the amount, as do null and empty, while
                // "$5.00" or "0.00" sets the flag to true.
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

        /// <summary>
        /// Written by the iconAlert setter; it holds null until iconAlert has been set at least
        /// once.
        /// </summary>
        public string nameImage { get; set; }

        public string iconAlert
        {
            get => _iconAlert; set
            {
                _iconAlert = value;
                // A new user-table object and lookup on each assignment means that binding many
                // parent rows repeats the user query once per row. If the stored active user
                // changes between rows, those rows can get icons for different modules.
                configTableUserDB _db = new configTableUserDB();
                dGetLoginConfig _dbUserInformation = _db.getByUuid(Microsoft.Maui.Storage.Preferences.Get("UserActive", string.Empty));

                // Null and empty both reach the helper as string.Empty, which its DB branch maps
                // to the app icon and its card branch maps to the generic credit icon.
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
        /// Branch order decides the result when a nickname holds more than one marker: "DB" is
        /// tested first, then "ACF", "PMF" or "BBF", then "ACR", then "IOT". Anything else falls to
        /// "icon_100_pos". A null module throws inside the try and also returns "icon_100_pos".
        /// </summary>
        private string getImageFromModuleAndIconAlert(string module, string iconAlert)
        {
            try
            {
                if (module.Contains("DB"))
                {
                    if (iconAlert != string.Empty)
                    {
                        // The comparison with "APP" and "WEB" is exact and case-sensitive. A
                        // letter-led value such as "Web" or "IOS" drops to the unlabeled block
                        // below and gets the app icon.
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
        /// Only the first character is inspected, so "4" alone and a full 16-digit number starting
        /// with 4 both return "icon_100_visa". A leading 2 or 5 gives mastercard and 3 gives amex;
        /// any other digit, a letter, a space or an empty value gives "icon_100_credit".
        /// </summary>
        private string getIconFronCreditCardNumber(string iconAlert)
        {
            try
            {

                if (!string.IsNullOrEmpty(iconAlert))
                {
                    if (char.IsNumber(iconAlert[0]))
                    {
                        // Subtracting '0' turns an ASCII digit into its value, for example '3'
                        // into 3. Other Unicode numerals accepted by IsNumber give values outside
                        // 0-9 and end at the generic credit icon.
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
        public string hourColumn
        {
            get => _hourColumn; set
            {
                _hourColumn = value;
            }
        }

        /// <summary>
        /// Kept as a string here, so this class applies no numeric formatting or arithmetic to it.
        /// </summary>
        public string numberOfAlerts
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
        public string dateField
        {
            get => _dateField; set
            {
                _dateField = value;
            }
        }
        public string videoColumn
        {
            get => _videoColumn; set
            {
                _videoColumn = value;
            }
        }

        public string operationTypeColumn
        {
            get => _operationTypeColumn; set
            {
                _operationTypeColumn = value;
            }
        }

    }
}
