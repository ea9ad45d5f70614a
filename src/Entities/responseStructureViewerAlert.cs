/*
 * Returns the structure viewer alerts as lGeneric items, each holding a uuid, name, description,
 * selected flag and code.
 */
using System.Collections.Generic;

namespace Monitor_Mobile.Entities
{
    public class responseStructureViewerAlert : eResponseGeneric
    {

        private List<lGeneric> _structureViewerAlert;

        public List<lGeneric> structureViewerAlert
        {
            get { return _structureViewerAlert; }
            set { _structureViewerAlert = value; }
        }
    }
}
