/*
 * Carries a renewed token string alongside the shared message, success and code fields.
 */
namespace Monitor_Mobile.Entities
{
    public class RenewalTokenResponse : eResponseGeneric
    {
        public string token { get; set; }
    }

}
