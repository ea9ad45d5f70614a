/*
 * Reads a success flag and a public key uuid, without the shared status fields.
 */
using Newtonsoft.Json;

namespace Monitor_Mobile.Entities
{
    public class eDatosPublicKey
    {
        public bool success { get; set; }
        public string uuidPublicKey { get; set; }
    }
}
