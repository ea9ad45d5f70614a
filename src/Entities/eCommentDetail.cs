/*
 * Data contract for one comment entry: its uuid, text, owner name and avatar, origin, result type,
 * coordinates, a validity window made of two DateTimePlus values, and a list of
 * eCommentDetailAttachment items. String members and the attachment list are left out of the
 * output when null. Coordinates and validity dates are always written, so coordinates of 0 are
 * sent and unset dates go out as null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Monitor_Mobile.Entities
{
    [DataContract]
    public class eCommentDetail 
    {
        private string _uuid;
        private string _text;
        private string _ownerName;
        private string _ownerAvatar;
        private string _origin;
        private string _resultType;
        private double _latitude;
        private double _longitude;
        private DateTimePlus _validityStart;
        private DateTimePlus _validityEnd;
        private List<eCommentDetailAttachment> _attachments;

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
        public string text 
        {
            get { return _text; }
            set 
            { 
                _text = value;
            } 
        }


        [DataMember(EmitDefaultValue = false)]
        public string ownerName 
        {
            get { return _ownerName; }
            set 
            { 
                _ownerName = value;
            } 
        }


        [DataMember(EmitDefaultValue = false)]
        public string ownerAvatar 
        {
            get { return _ownerAvatar; }
            set 
            { 
                _ownerAvatar = value;
            } 
        }


        [DataMember(EmitDefaultValue = false)]
        public string origin 
        {
            get { return _origin; }
            set 
            { 
                _origin = value;
            } 
        }


        /// <summary>
        /// No Name is given on this DataMember, so the wire name is the property name restultType
        /// as spelled. The backing field is _resultType. Renaming the property would change the
        /// serialized key.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string restultType 
        {
            get { return _resultType; }
            set 
            { 
                _resultType = value;
            } 
        }


        /// <summary>
        /// A plain DataMember without EmitDefaultValue, so latitude and longitude are serialized
        /// even when they are 0.0.
        /// </summary>
        [DataMember]
        public double latitude 
        {
            get { return _latitude; }
            set
            {
                _latitude = value;
            }
        }


        [DataMember]
        public double longitude 
        {
            get { return _longitude; }
            set
            {
                _longitude = value;
            }
        }


        /// <summary>
        /// validityStart and validityEnd are emitted even when null, because EmitDefaultValue is
        /// left at its default here.
        /// </summary>
        [DataMember] 
        public DateTimePlus validityStart 
        {
            get { return _validityStart; }
            set 
            { 
                _validityStart = value;
            } 
        }


        [DataMember] 
        public DateTimePlus validityEnd 
        {
            get { return _validityEnd; }
            set 
            { 
                _validityEnd = value;
            } 
        }


        /// <summary>
        /// Only a null list is dropped. An empty list is still serialized as an empty array.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] 
        public List<eCommentDetailAttachment> attachments 
        {
            get { return _attachments; }
            set 
            { 
                _attachments = value;
            } 
        }
    }
}
