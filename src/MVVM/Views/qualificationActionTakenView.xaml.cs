/*
 * Lists the possible "action taken" entries for a qualification type received through Shell
 * navigation, and sends the user's choice back to the previous page. Each time the page appears,
 * it posts the user token, the stored viewer-alert structure uuid and the qualification type's
 * uuid to the server's action-taken structure endpoint. It then fills the collection view with the
 * result. An empty list shows an alert and navigates back. If an actionTaken value was also
 * received, the matching entry is preselected.
 */
using Acr.UserDialogs;
using DevExpress.Maui.CollectionView;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Monitor_Mobile.MVVM.Views;

[QueryProperty(nameof(qualificationType), "qualificationType")]
[QueryProperty(nameof(actionTaken), "actionTaken")]
public partial class qualificationActionTakenView : ContentPage
{
    configTableServerDB readServerValue;
    configTableViewerAlertConfig tableViewverAlertValue;
    Qualificationtype qualificationTypeValue;
    lGeneric actionTakenValue;

    /// <summary>
    /// These setters return early when the new value Equals the current one, so OnPropertyChanged
    /// fires only on a real change.
    /// </summary>
    configTableServerDB _readServer { get => readServerValue; set { if (Equals(readServerValue, value)) return; readServerValue = value; OnPropertyChanged(); } }
    configTableViewerAlertConfig _tableViewverAlert { get => tableViewverAlertValue; set { if (Equals(tableViewverAlertValue, value)) return; tableViewverAlertValue = value; OnPropertyChanged(); } }
    /// <summary>
    /// Must be set by navigation before the page appears, because getActiontaken reads
    /// qualificationType.uuid; if it is null, the resulting exception is caught and only logged.
    /// </summary>
    public Qualificationtype qualificationType { get => qualificationTypeValue; set { if (Equals(qualificationTypeValue, value)) { return; } qualificationTypeValue = value; OnPropertyChanged(); } }
    public lGeneric actionTaken { get => actionTakenValue; set { if (Equals(actionTakenValue, value)) { return; } actionTakenValue = value; OnPropertyChanged(); } }
    List<lGeneric> myStructureList = [];

    public qualificationActionTakenView()
    {
        try
        {
            InitializeComponent();
            getAllTranslation();
            _readServer = new configTableServerDB();
            _tableViewverAlert = new configTableViewerAlertConfig();
        }
        catch (Exception ex) { Console.WriteLine(ex.Message); }
    }
    private void getAllTranslation() { try { Title = getTranslation.getTag("T_AccionTomada"); } catch (Exception ex) { Console.WriteLine(ex.Message); } }
    /// <summary>
    /// Runs on every appearance, so the list is fetched again whenever the user returns to this
    /// page.
    /// </summary>
    protected override async void OnAppearing() { try { await getActiontaken(); } catch (Exception ex) { Console.WriteLine(ex.Message); } }
    /// <summary>
    /// Only the success path waits 100 ms before hiding the loading overlay; each failure branch
    /// hides it straight away.
    /// </summary>
    async Task getActiontaken()
    {
        try
        {
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            ApiService conexion = new();
            JObject objectJson = new
                (
                    new JProperty("uuidToken", eUserInformation.uuidToken),
                    new JProperty("uuidStructureViewerAlert", _tableViewverAlert.get().uuidStructureViewerAlert),
                    new JProperty("uuidQualificationType", qualificationType.uuid),
                    new JProperty("uuidActionTaken", string.Empty)
                );

            string getActionTakenStructureURL = _readServer.get("Config") + "/catalogs/visor/action/taken/structure/uuidUser";
            eResponse response = await conexion.Post<JObject>(getActionTakenStructureURL, objectJson);
            // A transport failure clears the list, shows a generic error and returns.
            if (!response.IsSuccess)
            {
                cvQualificationActionTaken.ItemsSource = null;
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");

                return;
            }
            ResponseActionTaken result = JsonConvert.DeserializeObject<ResponseActionTaken>(response.Result);

            // When the server reports failure, its own message is shown and whatever list was
            // already bound stays on screen.
            if (!result.success)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t12"), result.message, "Ok");
            }
            else
            {
                myStructureList = result.ActionsTaken;
                // With no entries to choose from, the page waits for the alert to be dismissed and
                // then pops itself without animation.
                if (myStructureList.Count == 0)
                {
                    await showAlert.AlertAsync(getTranslation.getTag("t12"), getTranslation.getTag("T_ListaVacia"), "Ok");
                    await Shell.Current.GoToAsync($"..", false);
                }
                else
                {
                    // The source is set to null before the new list is assigned, and the selection
                    // is likewise cleared before it is set.
                    cvQualificationActionTaken.ItemsSource = null;
                    cvQualificationActionTaken.ItemsSource = myStructureList;

                    if (actionTaken != null)
                    {
                        // If the earlier choice's uuid is not in the new list, FirstOrDefault
                        // returns null and nothing ends up selected.
                        var itemSelected = myStructureList.Where(item => actionTaken.uuid == item.uuid).FirstOrDefault();
                        cvQualificationActionTaken.SelectedItem = null;
                        cvQualificationActionTaken.SelectedItem = itemSelected;
                    }
                }
            }
            await Task.Delay(100);
            UserDialogs.Instance.HideLoading();
        }
        catch (Exception ex) { UserDialogs.Instance.HideLoading(); Console.WriteLine(ex.Message); }
    }

    private async void cvQualificationActionTaken_Tap(object sender, CollectionViewGestureEventArgs e)
    {
        try
        {
            // Only taps on lGeneric items trigger navigation; any other tapped item is ignored.
            if (e.Item is lGeneric tappedAction)
            {
                // The tapped entry is handed to the previous page under the "actionTaken" query
                // key when navigating back with "..".
                Dictionary<string, object> parametro = new() { { "actionTaken", tappedAction } };
                string route = "..";
                await Task.Delay(10);
                await Shell.Current.GoToAsync(route, false, parametro);
            }
        }
        catch (Exception ex) { Console.WriteLine(ex.Message); }
    }
}
