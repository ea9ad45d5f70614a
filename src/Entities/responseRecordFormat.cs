/*
 * Returns a list of events as lGeneric items, alongside the shared status fields.
 */
using System.Collections.Generic;

namespace Monitor_Mobile.Entities
{
    public class responseRecordFormat : eResponseGeneric
    {

        private List<lGeneric> _events;

        public List<lGeneric> events
        {
            get { return _events; }
            set { _events = value; }
        }
    }
}
