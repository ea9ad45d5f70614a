/*
 * Second onboarding page, which fills its title and description labels with translated text when
 * constructed.
 */
namespace Monitor_Mobile.MVVM.Views;

public partial class onboarding2View : ContentView {
	public onboarding2View() {
		// Creates the named labels from XAML, which must exist before getAllTraslation assigns
		// them.
		InitializeComponent();

		getAllTraslation();
	}

	private void getAllTraslation() {
		try {
			LBtitle.Text = Models.getTranslation.getTag("T_Onboarding2_title");
			LBdescription.Text = Models.getTranslation.getTag("T_Onboarding2_desc");

		} catch (Exception ex) {
			Console.WriteLine(ex.Message);
		}
	}
}
