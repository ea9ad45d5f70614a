/*
 * Reads a failure reply carrying a message, a success flag and the forgot-password and
 * temporary-password flags.
 */
using Newtonsoft.Json;

namespace Monitor_Mobile.Entities
{
    public class eDatosSuccesFalse
    {
        public string message { get; set; }
        public bool success { get; set; }
        public bool isForgotPassword { get; set; }
        public bool useTemporalPassword { get; set; }
    }
}
