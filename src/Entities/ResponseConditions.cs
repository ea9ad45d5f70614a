/*
 * Returns a list of alert conditions as lConditions items alongside the shared status fields.
 */
using System.Collections.Generic;

namespace Monitor_Mobile.Entities
{
	public class ResponseConditions : eResponseGeneric
	{
		private List<lConditions> _alertConditions;

		public List<lConditions> alertConditions
		{
			get { return _alertConditions; }
			set { _alertConditions = value; }
		}
	}


}
