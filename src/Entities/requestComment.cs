/*
 * Extends eComment with a token uuid and a commentDetailActions detail, giving the body of a
 * comment request.
 */
namespace Monitor_Mobile.Entities
{
    public class requestComment : eComment
    {
        public string uuidToken
        {
            get { return _uuidToken; }
            set { _uuidToken = value; }
        }
        public commentDetailActions detail
        {
            get { return _detail; }
            set { _detail = value; }
        }

        private string _uuidToken;
        private commentDetailActions _detail;
    }
}
