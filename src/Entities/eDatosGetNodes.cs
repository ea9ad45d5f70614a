/*
 * Lists organization nodes inside a standard reply. Each Node has uuid, text, nickname and domain
 * strings, and a description typed object that takes any JSON value.
 */
using System.Collections.Generic;

namespace Monitor_Mobile.Entities
{
    public class Node
    {
        public object description { get; set; }
        public string nickName { get; set; }
        public string text { get; set; }
        public string uuid { get; set; }
        public string domain { get; set; }
    }

    public class eDatosGetNodes : eResponseGeneric
    {
        public List<Node> OrganizationNodeList { get; set; }
    }
}
