/*
 * Plain data holder pairing a title and description with a selection flag.
 */
namespace Monitor_Mobile.MVVM.Models
{
    public class configFormatModel
    {
        public string title { get; set; }
        public string description { get; set; }

        public bool isSelected { get; set; }
    }
}
