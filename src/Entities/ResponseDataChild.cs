/*
 * Returns a list of child rows of the dtChilds model type with the shared status fields; the list
 * is marked to be left out of output when null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Monitor_Mobile.MVVM.Models;

namespace Monitor_Mobile.Entities
{
	public class ResponseDataChild : eResponseGeneric
	{
		private List<Monitor_Mobile.MVVM.Models.dtChilds> _dtChilds;

		[DataMember(EmitDefaultValue = false)]
		public List<dtChilds> dtChilds
		{
			get { return _dtChilds; }
			set { _dtChilds = value; }
		}
	}
}
