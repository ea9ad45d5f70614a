/*
 * Holds two plain strings, a token uuid and srv, with no checks on either.
 */
namespace Monitor_Mobile.Entities
{
    public class eDatosQr
    {
        public string uuidToken { get; set; }
        public string srv { get; set; }
    }
}
