/*
 * Plain name and value string pair, with no attributes or validation.
 */
namespace Monitor_Mobile.Entities
{
    public class eDatosConnectionEndpoint
    {
        public string name { get; set; }
        public string value { get; set; }
    }
}
