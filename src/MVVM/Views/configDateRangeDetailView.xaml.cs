/*
 * Code-behind for a content page that only builds its XAML-defined layout.
 */
namespace Monitor_Mobile.MVVM.Views;

public partial class configDateRangeDetailView : ContentPage
{
	public configDateRangeDetailView()
	{
		InitializeComponent();
	}
}
