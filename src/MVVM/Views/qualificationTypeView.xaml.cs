/*
 * A MAUI Shell page that lists qualification types and passes the user's pick on to an options
 * page. Shell query parameters fill the bound properties before the page shows. OnAppearing then
 * binds listQualificationType to the collection view and reselects the row whose uuid matches
 * qualificationType. getQualificationType fetches the same kind of list from the server into
 * myStructureList. A tap sends the chosen type, plus typeResult, actionTaken and pendingtype, to
 * the options route, clearing those three first when the type changed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.ViewModels;
using Monitor_Mobile.Services;
using Acr.UserDialogs;
using Monitor_Mobile.DBLocal;

namespace Monitor_Mobile.MVVM.Views;

[QueryProperty(nameof(qualificationType), nameof(qualificationType))]
[QueryProperty(nameof(typeResult), nameof(typeResult))]
[QueryProperty(nameof(actionTaken), nameof(actionTaken))]
[QueryProperty(nameof(pendingtype), nameof(pendingtype))]
[QueryProperty(nameof(listQualificationType), nameof(listQualificationType))]
public partial class qualificationTypeView : ContentPage
{
    /// <summary>
    /// Filled from the "qualificationType" query parameter; OnAppearing uses its uuid to preselect
    /// a row, and the tap handler compares against it to decide whether dependent selections still
    /// apply.
    /// </summary>
    Qualificationtype _qualificationType;
    public Qualificationtype qualificationType
    {
        get => _qualificationType;
        set
        {
            // The equality check skips change notifications when the same value is assigned again.
            if (object.Equals(_qualificationType, value))
                return;
            _qualificationType = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// typeResult, actionTaken and pendingtype travel on unchanged to the next page unless the user
    /// picks a different qualification type.
    /// </summary>
    lGeneric _typeResult;
    public lGeneric typeResult
    {
        get => _typeResult;
        set
        {
            if (object.Equals(_typeResult, value))
                return;
            _typeResult = value;
            OnPropertyChanged();
        }
    }
    lGeneric _actionTaken;
    public lGeneric actionTaken
    {
        get => _actionTaken;
        set
        {
            if (object.Equals(_actionTaken, value))
                return;
            _actionTaken = value;
            OnPropertyChanged();
        }
    }
    Pendingtype _pendingtype;
    public Pendingtype pendingtype
    {
        get => _pendingtype;
        set
        {
            if (object.Equals(_pendingtype, value))
                return;
            _pendingtype = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Filled only by getQualificationType from the server response; kept apart from
    /// listQualificationType, which arrives through navigation.
    /// </summary>
    List<eQualificationType> myStructureList = new  List<eQualificationType>();

    List<Qualificationtype> _listQualificationType;
    public List<Qualificationtype> listQualificationType
    {
        get => _listQualificationType;
        set
        {
            if (object.Equals(_listQualificationType, value))
                return;
            _listQualificationType = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Local configuration readers: this one supplies the server base address, the next one the
    /// current viewer alert structure.
    /// </summary>
    configTableServerDB _readServerDB;
    private configTableServerDB _readServer
    {
        get => _readServerDB;
        set
        {
            if (object.Equals(_readServerDB, value))
                return;
            _readServerDB = value;
            OnPropertyChanged();
        }
    }
    configTableViewerAlertConfig _tableViewverAlertConfig;
    private configTableViewerAlertConfig _tableViewverAlert
    {
        get => _tableViewverAlertConfig;
        set
        {
            if (object.Equals(_tableViewverAlertConfig, value))
                return;
            _tableViewverAlertConfig = value;
            OnPropertyChanged();
        }
    }
    public qualificationTypeView()
    {
        try
        {
            InitializeComponent();
            // Both readers are created before any call that reads them.
            _readServer = new configTableServerDB();
            _tableViewverAlert = new configTableViewerAlertConfig();
            getAllTranslation();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    protected override async void OnAppearing()
    {
        try
        {
            // The catch block also hides this overlay, so an exception does not leave it on
            // screen.
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            // Clearing ItemsSource before assigning means that reassigning the same list instance
            // still counts as a change.
            cvQualificationType.ItemsSource = null;
            cvQualificationType.ItemsSource = listQualificationType;
            if(qualificationType != null)
            {
                // Matching is by uuid, not reference. If qualificationType.uuid is "A" and a row
                // has uuid "A", that row is selected. If none matches, FirstOrDefault yields null
                // and nothing is selected.
                var itemToSelect = listQualificationType.Where(qualificatin => qualificationType.uuid == qualificatin.uuid).FirstOrDefault();
                // Clearing first makes a repeat assignment of the same item register as a new
                // selection.
                cvQualificationType.SelectedItem = null;
                cvQualificationType.SelectedItem = itemToSelect;
            }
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
            // The page title comes from a translated tag.
            this.Title = getTranslation.getTag("T_SeleccioneCalificacion");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    private async Task getQualificationType()
    {
        try
        {
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            ApiService _apiService = new();
            // The body carries the user token, the structure uuid from local viewer alert config
            // and an empty uuidQualificationType.
            JObject postData = new JObject { new JProperty("uuidToken", eUserInformation.uuidToken), new JProperty("uuidStructureViewerAlert", _tableViewverAlert.get().uuidStructureViewerAlert), new JProperty("uuidQualificationType", string.Empty) };
            // The endpoint is the configured "Config" server address plus the catalog path.
            string URL = _readServer.get("Config") + "/catalogs/qualification/type/structure";

            var response = await _apiService.Post<JObject>(URL, postData);
            // On a transport failure the list is emptied and the overlay is hidden before the
            // alert appears.
            if (!response.IsSuccess)
            {
                cvQualificationType.ItemsSource = null;
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                return;
            }

            var data = JsonConvert.DeserializeObject<ResponseQualificationType>(response.Result);

            // If the server answers but reports failure, its own message is shown; the overlay is
            // hidden after the delay below.
            if (data.success == false)
            {
                cvQualificationType.ItemsSource = null;
                showAlert.Alert(getTranslation.getTag("t12"), data.message, "Ok");
            }
            else
            {
                // On success the server list replaces myStructureList, and the same uuid
                // reselection as in OnAppearing runs against it.
                myStructureList = data.qualificationTypeVisor;
                cvQualificationType.ItemsSource = null;
                cvQualificationType.ItemsSource = myStructureList;
                if (qualificationType != null)
                {
                    var itemToSelect = myStructureList.Where(qualificatin => qualificationType.uuid == qualificatin.uuid).FirstOrDefault();
                    cvQualificationType.SelectedItem = null;
                    cvQualificationType.SelectedItem = itemToSelect;
                }
            }
            await Task.Delay(100);
            UserDialogs.Instance.HideLoading();
        }
        catch (Exception ex)
        {
            cvQualificationType.ItemsSource = null;
            Console.WriteLine(ex.Message);
            UserDialogs.Instance.HideLoading();
        }
    }

    private async void cvQualificationType_Tap(object sender, DevExpress.Maui.CollectionView.CollectionViewGestureEventArgs e)
    {
        try
        {
            // Items that are not Qualificationtype cast to null, so such taps are ignored.
            var selectedItem = e.Item as Qualificationtype;
            if (selectedItem != null)
            {
                // With "A" chosen earlier, tapping "B" clears the three dependent selections so
                // the next page starts empty. Tapping "A" again, or tapping with no earlier
                // choice, keeps them.
                if (qualificationType != null)
                {
                    if (selectedItem.uuid != qualificationType.uuid)
                    {
                        typeResult = null;
                        actionTaken = null;
                        pendingtype = null;
                    }
                }
                var Paramentro = new Dictionary<string, object>
            {
                { "qualificationType", selectedItem},
                { "typeResult", typeResult},
                { "actionTaken", actionTaken},
                { "pendingType", pendingtype},
            };
                string Route = "alertsDetailView/alertsDetailPluginsView/qualificationTypeTest/qualificationOptionsView";
                await Task.Delay(10);
                // Navigation runs without animation (false) and hands the dictionary to the target
                // page's query properties.
                await Shell.Current.GoToAsync(Route, false, Paramentro);
            }
        }
        catch (Exception ex)
        {
        
            // Errors are only logged, so a failed tap leaves the page as it was.
            Console.WriteLine(ex.Message);
        }
    }
}
