/*
 * Groups up to three eCommentDetail payloads by action: new, update and delete. Each member has
 * EmitDefaultValue = false, so a slot left null is left out of the serialized output instead of
 * being sent as null.
 */
using System.Runtime.Serialization;

namespace Monitor_Mobile.Entities
{
    [DataContract]
    public class commentDetailActions
    {
        private eCommentDetail _new;
        private eCommentDetail _update;
        private eCommentDetail _delete;

        /// <summary>
        /// The @ only escapes the C# keyword, so the data member name is plain new.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public eCommentDetail @new
        {
            get { return _new; }
            set { _new = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public eCommentDetail update
        {
            get { return _update; }
            set { _update = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public eCommentDetail delete
        {
            get { return _delete; }
            set { _delete = value; }
        }
    }
}
