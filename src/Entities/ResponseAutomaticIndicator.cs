/*
 * Returns the allowed indicators list together with an amount criteria configuration and the
 * shared status fields. Under the data contract, each of the two members is left out of serialized
 * output while it is null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Monitor_Mobile.Entities
{
	[DataContract]
	public class ResponseAutomaticIndicator : eResponseGeneric
	{
		private List<eAllowedIndicators> _allowedIndicatorsArray;
		private eAmountCriteria _amountConfig;

		[DataMember(EmitDefaultValue = false)]
		public List<eAllowedIndicators> allowedIndicatorsArray
		{
			get { return _allowedIndicatorsArray; }
			set { _allowedIndicatorsArray = value; }
		}
		[DataMember(EmitDefaultValue = false)]
		public eAmountCriteria amountConfig
		{
			get { return _amountConfig; }
			set { _amountConfig = value; }
		}
	}
}
