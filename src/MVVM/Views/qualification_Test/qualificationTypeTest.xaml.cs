/*
 * Shows the qualification types from alertsDetailPluginsView's static eGetVisorResponses and, on a
 * tap, opens the options step with the chosen type plus the dtChilds and myAlertsList this page
 * received. The loading dialog spans pages: one left open by the page before is closed here, and
 * the one opened on a tap is closed by the next page.
 */
using Acr.UserDialogs;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;

namespace Monitor_Mobile.MVVM.Views.qualification_Test;

/// <summary>
/// Step 1 of the rating wizard: pick the qualification type from the visor catalogue that
/// alertsDetailPluginsView loaded, then go on to the options step with the alert.
/// </summary>
[QueryProperty(nameof(dtChilds), "dtChilds")]
[QueryProperty(nameof(myAlertsList), "myAlertsList")]
public partial class qualificationTypeTest : ContentPage
{
    public Models.dtChilds dtChilds { get; set; }
    public List<Models.dtChilds> myAlertsList { get; set; }

    public qualificationTypeTest()
    {
        InitializeComponent();
        getAllTranslation();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            // A null eGetVisorResponses binds a null source, so the list is just empty and nothing
            // throws.
            cvQualificationType.ItemsSource = alertsDetailPluginsView.eGetVisorResponses?.qualificationType;
            // The sender leaves its loading dialog open for this page to close.
            await Task.Delay(100);
            UserDialogs.Instance.HideLoading();
        }
        catch (Exception ex)
        {
            UserDialogs.Instance.HideLoading();
            Console.WriteLine(ex.Message);
        }
    }

    private void getAllTranslation()
    {
        try
        {
            Title = getTranslation.getTag("T_Calificacion");
            lbQualificationType.Text = getTranslation.getTag("T_WizardCalificacion");
            lbQualificationOptions.Text = getTranslation.getTag("T_WizardOpciones");
            lbQualificationReview.Text = getTranslation.getTag("T_WizardRevision");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private async void cvQualificationType_Tap(object sender, DevExpress.Maui.CollectionView.CollectionViewGestureEventArgs e)
    {
        try
        {
            // A tap on anything that is not a Qualificationtype is ignored, and no loading dialog
            // is opened for it.
            if (e.Item is not Qualificationtype selectedItem)
                return;
            // qualificationOptionsView hides this dialog once its sections are set.
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            // Shell hands each value to the target page by its key, so renaming a key stops that
            // value from arriving; dtChilds and myAlertsList are passed on as received, even if
            // null.
            var parameter = new Dictionary<string, object>
            {
                { "qualificationType", selectedItem },
                { "dtChilds", dtChilds },
                { "myAlertsList", myAlertsList },
            };
            string route = "alertsDetailView/alertsDetailPluginsView/qualificationTypeTest/qualificationOptionsView";
            await Shell.Current.GoToAsync(route, false, parameter);
        }
        catch (Exception ex)
        {
            // The next page never opened, so the dialog shown above would stay open unless it is
            // closed here.
            UserDialogs.Instance.HideLoading();
            Console.WriteLine(ex.Message);
        }
    }
}
