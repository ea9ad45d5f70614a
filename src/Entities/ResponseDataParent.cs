/*
 * Returns a list of parent rows of the dtParent model type with the shared status fields.
 */
using System.Collections.Generic;
using Monitor_Mobile.MVVM.Models;

namespace Monitor_Mobile.Entities
{
	public class ResponseDataParent : eResponseGeneric
	{
		private List<dtParent> _dtParent;

		public List<dtParent> dtParent
		{
			get { return _dtParent; }
			set { _dtParent = value; }
		}
    }
}
