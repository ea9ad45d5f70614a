/*
 * Six integer date and time parts with no attributes or range checks. Unset parts stay 0.
 */
namespace Monitor_Mobile.MVVM.Models.data_users
{
    public class datePlus
    {
        public int year { get; set; }
        public int month { get; set; }
        public int day { get; set; }
        public int hour { get; set; }
        public int minute { get; set; }
        public int second { get; set; }
    }
}
