/*
 * Holds display data for one attachment entry: a name, its derived initials, a description, photo
 * and icon strings, a file extension, transaction date and hour strings, coordinates, and two MAUI
 * ImageSource values. Setting name recomputes avatarName as two initials. avatarName also has its
 * own setter, so whichever of the two was assigned last decides the value. The other fields are
 * stored as given, with no parsing.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Monitor_Mobile.Entities
{
    public class dtAttachment
    {
        private string _name;
        private string _avatarName;
        private string _description;
        private string _userPhoto;
        private string _iconAlert;
        private string _extension;
        private string _dateTransaction;
        private string _hourTransaction;
        private double _latitude;
        private double _longitude;

        /// <summary>
        /// The setter derives avatarName from the raw value, and the case of the letters is kept as
        /// written.
        /// </summary>
        public string name
        {
            get { return _name; }
            set
            {
                _name = value;

                // A null or empty name clears avatarName rather than leaving the previous initials
                // in place.
                if (string.IsNullOrEmpty(_name))
                {
                    _avatarName = string.Empty;

                    return;
                }

                // Trimming first stops Split from producing an empty leading word, and \s+ treats
                // any run of spaces, tabs or newlines as one separator. A name made only of
                // whitespace trims to a single empty word with no characters, so neither branch
                // below assigns and avatarName keeps its prior value.
                string[] splitNames = System.Text.RegularExpressions.Regex.Split(_name.Trim(), @"\s+");

                int count = splitNames.Count();

                // With a single word, the first two letters are used: "Ana" gives "An". A
                // one-letter word is doubled, so "J" gives "JJ".
                if (count == 1)
                {
                    char[] chars = splitNames[0].ToCharArray();
                    int countChars = chars.Count();

                    if (countChars == 1)
                    {
                        _avatarName = $"{chars[0]}{chars[0]}";
                    }
                    else if (countChars >= 2)
                    {
                        _avatarName = $"{chars[0]}{chars[1]}";
                    }
                }
                else if (count >= 2)
                {
                    // With two or more words, the first letter of each of the first two words is
                    // used, so "Ana Maria Lopez" gives "AM" and later words are ignored.
                    char[] firstWordChars = splitNames[0].ToCharArray();
                    char[] secondWordChars = splitNames[1].ToCharArray();

                    _avatarName = $"{firstWordChars[0]}{secondWordChars[0]}";
                }
            }
        }

        public string avatarName
        {
            get { return _avatarName; }
            set { _avatarName = value; }
        }

        public string description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string userPhoto
        {
            get { return _userPhoto; }
            set { _userPhoto = value; }
        }

        public string iconAlert
        {
            get { return _iconAlert; }
            set { _iconAlert = value; }
        }

        public string extension
        {
            get { return _extension; }
            set { _extension = value; }
        }

        public string dateTransaction
        {
            get { return _dateTransaction; }
            set { _dateTransaction = value; }
        }

        public string hourTransaction
        {
            get { return _hourTransaction; }
            set { _hourTransaction = value; }
        }

        public double latitude
        { 
            get { return _latitude; }
            set { _latitude = value; }
        }

        public double longitude
        {
            get { return _longitude; }
            set { _longitude = value; }
        }

        /// <summary>
        /// These image sources are plain auto-properties and are not derived from name or
        /// userPhoto.
        /// </summary>
        public Microsoft.Maui.Controls.ImageSource avatar { get; set; }
        public Microsoft.Maui.Controls.ImageSource attachmentFile { get; set; }
    }
}
