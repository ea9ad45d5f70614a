/*
 * Returns the result types as lGeneric items with the shared status fields; the list is left out
 * of output when null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Monitor_Mobile.Entities
{
	[DataContract]
	public class ResponseTypeResult : eResponseGeneric
	{
		private List<lGeneric> _resultType;

		[DataMember(EmitDefaultValue = false)]
		public List<lGeneric> resultType
		{
			get { return _resultType; }
			set { _resultType = value; }
		}
	}
}
