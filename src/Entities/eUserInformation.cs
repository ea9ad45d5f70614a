/*
 * Keeps the username, user uuid and token in static properties, so one set is shared across the
 * whole process.
 */
namespace Monitor_Mobile.Entities
{
    public static class eUserInformation
    {
        public static string username { get; set; }
        public static string uuidUser { get; set; }
        public static string uuidToken { get; set; }
        public static string uuidDevice { get; }
    }
}
