/*
 * Holds the login configuration reply: the user's name, full name and avatar, name and uuid pairs
 * for language, module, node and role, a bridge uuid, the connection endpoints and a public key
 * string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Monitor_Mobile.Entities
{
    public class eDatosGetLoginConfig : eResponseGeneric
    {
        /// <summary>
        /// This success hides the inherited one, so code that holds the object as eResponseGeneric
        /// reads the base property instead.
        /// </summary>
        public bool success { get; set; }
        public string avatar { get; set; }
        public List<eDatosConnectionEndpoint> connectionEndpoint { get; set; }
        public string nameLanguage { get; set; }
        public string nameModule { get; set; }
        public string nameNode { get; set; }
        public string nameRole { get; set; }
        public string nickNameModule { get; set; }
        public string nickNameNode { get; set; }
        public string userFullName { get; set; }
        public string username { get; set; }
        public string uuidBridge { get; set; }
        public string uuidLanguage { get; set; }
        public string uuidModule { get; set; }
        public string uuidNode { get; set; }
        public string uuidRole { get; set; }
        public string publicKey { get; set; }
    }
}
