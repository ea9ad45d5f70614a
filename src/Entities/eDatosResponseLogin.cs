/*
 * Maps the login reply: status and password flags, the chosen language, the organization node with
 * its modules, each module's global parameters and roles, the session token and basic user info.
 * Rolelist holds the only logic here, because setting a role name also derives a two-letter avatar
 * from it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Monitor_Mobile.Entities
{
    /// <summary>
    /// success hides the one inherited from eResponseGeneric, so a reference typed as the base
    /// class reads the base property instead.
    /// </summary>
    public class eDatosResponseLogin : eResponseGeneric
    {
        public bool success { get; set; }
        public bool enableTOTP { get; set; }
        public bool isForgotPassword { get; set; }
        public Language language { get; set; }
        public Organizationnode organizationNode { get; set; }
        public string token { get; set; }
        public bool useTemporalPassword { get; set; }
        public Userinfo userInfo { get; set; }
    }

    public class Language
    {
        public string description { get; set; }
        public string initials { get; set; }
        public bool isDefault { get; set; }
        public string name { get; set; }
        public string uuid { get; set; }
    }

    public class Organizationnode
    {
        public string description { get; set; }
        public string logo { get; set; }
        public List<Modulelist> moduleList { get; set; }
        public string name { get; set; }
        public string theme { get; set; }
        /// <summary>
        /// The node's uuid is a string array, unlike the single uuid strings on the other classes
        /// here.
        /// </summary>
        public string[] uuid { get; set; }
    }

    /// <summary>
    /// Each module carries its own global parameters and role list, plus a control area number, a
    /// bridge uuid and a mobile flag.
    /// </summary>
    public class Modulelist
    {
        public int controlArea { get; set; }
        public string description { get; set; }
        public List<Globalparameter> globalParameters { get; set; }
        public bool mobile { get; set; }
        public string name { get; set; }
        public string nickName { get; set; }
        public List<Rolelist> roleList { get; set; }
        public bool useWorkflowV4 { get; set; }
        public string uuid { get; set; }
        public string uuidBridge { get; set; }
    }

    public class Globalparameter
    {
        public string dataIndex { get; set; }
        public string path { get; set; }
        public string uuidGlobalParameter { get; set; }
    }

    public class Rolelist
    {
        private string _name;

        public string description { get; set; }
        public string avatar { get; set; }

        /// <summary>
        /// Setting avatar after name replaces the initials derived below, so when a reader fills
        /// properties in JSON order, whichever key comes later wins.
        /// </summary>
        public string name
        {
            get { return _name; }
            set 
            { 
                _name = value;

                // The name is trimmed, then split on runs of whitespace. Leading spaces therefore
                // never produce an empty first word. A null name is read as empty.
                string[] substrings = System.Text.RegularExpressions.Regex.Split((_name ?? string.Empty).Trim(), @"\s+");

                // A single word gives its first two letters ("Ana" gives "An"). A one-letter word
                // is doubled ("A" gives "AA"). An empty or null name leaves avatar unchanged.
                if (substrings.Count() == 1)
                {
                    char[] primeraParte = substrings[0].ToCharArray();

                    if (primeraParte.Count() == 1)
                        avatar = $"{primeraParte[0]}{primeraParte[0]}";
                    else if (primeraParte.Count() >= 2)
                        avatar = $"{primeraParte[0]}{primeraParte[1]}";

                }
                else if (substrings.Count() >= 2)
                {
                    // Two or more words take the first letter of each of the first two words,
                    // keeping case: "ana maria lopez" gives "am", and later words are ignored.
                    char[] primeraParte = substrings[0].ToCharArray();
                    char[] segundaParte = substrings[1].ToCharArray();

                    avatar = $"{primeraParte[0]}{segundaParte[0]}";
                }
            }
        }
        public string uuid { get; set; }
    }

    public class Userinfo
    {
        /// <summary>
        /// Unlike in Rolelist, this avatar is stored as given, with nothing derived from it.
        /// </summary>
        public string avatar { get; set; }
        public string fullName { get; set; }
        public string uuid { get; set; }
        public string uuidLanguage { get; set; }
    }

}
