/*
 * Page code-behind that only builds its XAML-defined layout when constructed.
 */
namespace Monitor_Mobile.MVVM.Views {
	public partial class configRecordDetailView : ContentPage {
		public configRecordDetailView ()
		{
			// Creates the controls declared in this page's XAML markup.
			InitializeComponent ();
		}
	}
}
