/*
 * Wraps one eViewerAlertConfig in a standard reply, and the config is left out of serialized
 * output when it is null.
 */
using Microsoft.Maui.Controls;
using System.Runtime.Serialization;
using Monitor_Mobile.Entities;

namespace Monitor_Mobile.Entities
{
    [DataContract]
	public class responseViewerAlertConfig : eResponseGeneric
	{
		private eViewerAlertConfig _viewerAlertConfig;

		[DataMember(EmitDefaultValue = false)]
		public eViewerAlertConfig viewerAlertConfig
		{
			get { return _viewerAlertConfig; }
			set { _viewerAlertConfig = value; }
		}
	}
}
