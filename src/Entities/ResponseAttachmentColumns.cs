/*
 * Returns a list of attachment column entries together with the shared reply status fields.
 */
using System.Collections.Generic;

namespace Monitor_Mobile.Entities
{
	public class ResponseAttachmentColumns : eResponseGeneric
	{
		private List<eAttachmentColumn> _attachments;

		public List<eAttachmentColumn> attachments
		{
			get { return _attachments; }
			set { _attachments = value; }
		}
	}
}
