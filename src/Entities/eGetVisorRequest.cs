/*
 * Holds a token uuid, a uuid and an event uuid as three plain strings.
 */
namespace Monitor_Mobile.Entities
{
    public class eGetVisorRequest
    {
        public string uuidToken { get; set; }
        public string uuid { get; set; }
        public string uuidEvent { get; set; }
    }
}
