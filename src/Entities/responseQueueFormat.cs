/*
 * Returns a list of queue formats as lGeneric items, alongside the shared status fields.
 */
using System.Collections.Generic;

namespace Monitor_Mobile.Entities
{
    public class responseQueueFormat : eResponseGeneric
    {

        private List<lGeneric> _list;

        public List<lGeneric> list
        {
            get { return _list; }
            set { _list = value; }
        }


    }
}
