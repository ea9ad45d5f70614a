/*
 * Returns the comment details as eCommentDetail items in valid, alongside the shared status
 * fields.
 */
using System.Collections.Generic;

namespace Monitor_Mobile.Entities
{
    public class responseGetComments : eResponseGeneric
    {
        private List<eCommentDetail> _valid;

        public List<eCommentDetail> valid
        {
            get { return _valid; }
            set { _valid = value; }
        }
    }
}
