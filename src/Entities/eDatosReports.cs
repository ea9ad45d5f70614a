/*
 * Returns a list of reports inside a standard reply, each itemsReport giving a uuid, name and
 * description as plain strings.
 */
using System.Collections.Generic;

namespace Monitor_Mobile.Entities
{
    public class eDatosReport : eResponseGeneric
    {
        private List<itemsReport> _list;

        public List<itemsReport> list
        {
            get { return _list; }
            set { _list = value; }
        }
    }

    public class itemsReport
    {
        public string description { get; set; }
        public string name { get; set; }
        public string uuid { get; set; }
    }
}
