/*
 * Carries a user uuid string alongside the shared reply status fields.
 */
using Monitor_Mobile.Entities;

namespace Monitor_Mobile.Entities
{
    public class ResponseLoginTree : eResponseGeneric
    {
        public string uuidUser { get; set; }
    }
}
