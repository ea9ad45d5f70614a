/*
 * Data contract for one file attached to a comment detail: uuid, display name, file name, the file
 * content held in the string file64, and the extension.
 */
using System.Runtime.Serialization;

namespace Monitor_Mobile.Entities
{
    [DataContract]
    public class eCommentDetailAttachment
    {
        private string _uuid;
        private string _name;
        private string _fileName;
        private string _file64;
        private string _extension;

        /// <summary>
        /// Every member is a string with EmitDefaultValue = false, so any field left null is
        /// omitted from the output. A new attachment with no uuid therefore serializes without that
        /// key rather than with a null uuid. file64 is stored exactly as assigned, with no encoding
        /// or size check here.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] 
        public string uuid 
        { 
            get { return _uuid; }
            set
            {
                _uuid = value;
            }
        }


        [DataMember(EmitDefaultValue = false)] 
        public string name 
        {
            get { return _name; }
            set 
            { 
                _name = value;
            } 
        }


        [DataMember(EmitDefaultValue = false)] 
        public string fileName 
        {
            get { return _fileName; }
            set 
            { 
                _fileName = value;
            } 
        }


        [DataMember(EmitDefaultValue = false)] 
        public string file64 
        {
            get { return _file64; }
            set 
            { 
                _file64 = value;
            } 
        }


        [DataMember(EmitDefaultValue = false)] 
        public string extension 
        {
            get { return _extension; }
            set 
            { 
                _extension = value;
            } 
        }
    }
}
