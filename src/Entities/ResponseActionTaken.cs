/*
 * Returns a list of actions taken as lGeneric items with the shared status fields; the list is
 * left out of serialized output when null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Monitor_Mobile.Entities
{
	[DataContract]
	public class ResponseActionTaken : eResponseGeneric
	{
		private List<lGeneric> _ActionsTaken;

		[DataMember(EmitDefaultValue = false)]
		public List<lGeneric> ActionsTaken
		{
			get { return _ActionsTaken; }
			set { _ActionsTaken = value; }
		}
	}
}
