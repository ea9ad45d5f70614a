/*
 * Code-behind for a content page that only builds its XAML-defined layout.
 */
namespace Monitor_Mobile.MVVM.Views;

public partial class configFormatDetailView : ContentPage
{
	public configFormatDetailView()
	{
		InitializeComponent();
	}
}
