/*
 * Builds an onboarding page and sets its title and description labels from translation tags when
 * it is constructed.
 */
namespace Monitor_Mobile.MVVM.Views;

public partial class onboarding1View : ContentView {
	public onboarding1View() {
		InitializeComponent();

		getAllTraslation();
	}

	private void getAllTraslation() {
		// A failed lookup is only logged, so construction still completes and any label after the
		// failing one keeps its XAML text.
		try {
			LBtitle.Text = Models.getTranslation.getTag("T_Onboarding1_title");
			LBdescription.Text = Models.getTranslation.getTag("T_Onboarding1_desc");

			
		} catch(Exception ex) {
			Console.WriteLine(ex.Message);
		}
	}
}
