/*
 * A shared list item with a uuid, name, description, selected flag and a double code.
 */
namespace Monitor_Mobile.Entities
{
    public class lGeneric
    {
        public string uuid { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public bool selected { get; set; }
        public double code { get; set; }
    }
}
