/*
 * Returns the qualification types as eQualificationType items, each needing a non-empty uuid; the
 * list is left out of output when null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Monitor_Mobile.Entities
{
    [DataContract]
	public class ResponseQualificationType : eResponseGeneric
	{
		private List<eQualificationType> _qualificationTypeVisor;

		[DataMember(EmitDefaultValue = false)]
		public List<eQualificationType> qualificationTypeVisor
		{
			get { return _qualificationTypeVisor; }
			set { _qualificationTypeVisor = value; }
		}
	}
}
