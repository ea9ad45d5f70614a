/*
 * Request payload carrying alert, structure-viewer, queue, grouper and token identifiers plus a
 * blocked flag. It has no serialization attributes, so a serializer sees the property names
 * exactly as written.
 */
namespace Monitor_Mobile.Entities
{
    public class eBlockRequest
    {
        public string alertId { get; set; }
        public string uuidStructureViewerAlert { get; set; }
        public string uuidQueue { get; set; }
        public string grouperValue { get; set; }
        public string uuidToken { get; set; }
        public bool blocked { get; set; }
    }
}
