/*
 * Returns the uuid of a comment detail and an integer count of new comments, alongside the shared
 * status fields.
 */
namespace Monitor_Mobile.Entities
{
    public class responseNewComment : eResponseGeneric
    {
        private string _uuidDetail;
        private int _newComments;
        public string uuidDetail
        {
            get { return _uuidDetail; }
            set { _uuidDetail = value; }
        }
        public int newComments
        {
            get { return _newComments; }
            set { _newComments = value; }
        }
    }
}
