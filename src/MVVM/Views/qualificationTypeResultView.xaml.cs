/*
 * Loads the result types available for a qualification type and lets the user pick one, returning
 * it to the page that opened this one. Shell navigation supplies qualificationType and may supply
 * a previously chosen typeResult. Each time the page appears, getTypeResult posts the user token,
 * the viewer alert's structure uuid and the qualification type uuid to the result-type catalog
 * endpoint. It then fills the collection view and reselects the entry whose uuid matches
 * typeResult. Tapping an entry navigates back and passes it along.
 */
namespace Monitor_Mobile.MVVM.Views;
using System.Net.Http;
using CommunityToolkit.Maui;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.Services;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[QueryProperty(nameof(qualificationType), nameof(qualificationType))]
[QueryProperty(nameof(typeResult), nameof(typeResult))]
public partial class qualificationTypeResultView : ContentPage
{
    /// <summary>
    /// Read on each load; its "Config" value is used as the prefix of the request URL.
    /// </summary>
    private configTableServerDB readServer;
    private configTableServerDB _readServer
    {
        get { return readServer; }
        set
        {
            if (object.Equals(readServer, value))
                return;
            readServer = value;
            OnPropertyChanged("_readServer");
        }
    }
    /// <summary>
    /// Its get() supplies the uuidStructureViewerAlert sent with every request.
    /// </summary>
    private configTableViewerAlertConfig tableViewerAlert;
    private configTableViewerAlertConfig _tableViewverAlert
    {
        get { return tableViewerAlert; }
        set
        {
            if (object.Equals(tableViewerAlert, value))
                return;
            tableViewerAlert = value;
            OnPropertyChanged("_tableViewverAlert");
        }
    }
    /// <summary>
    /// Set by Shell from the qualificationType query parameter; getTypeResult dereferences it, so a
    /// missing value ends in the catch block with no list shown.
    /// </summary>
    private Qualificationtype selectedQualificationType;
    public Qualificationtype qualificationType
    {
        get { return selectedQualificationType; }
        set
        {
            if (object.Equals(selectedQualificationType, value))
                return;
            selectedQualificationType = value;
            OnPropertyChanged("qualificationType");
        }
    }
    /// <summary>
    /// Used only to preselect the matching entry after loading; the tap handler sends the new
    /// choice back under the same key.
    /// </summary>
    private lGeneric selectedTypeResult;
    public lGeneric typeResult
    {
        get { return selectedTypeResult; }
        set
        {
            if (object.Equals(selectedTypeResult, value))
                return;
            selectedTypeResult = value;
            OnPropertyChanged("typeResult");
        }
    }
    /// <summary>
    /// Holds the list from the last successful response and serves as the collection view's
    /// ItemsSource.
    /// </summary>
    private List<lGeneric> myStructureList = new();

    /// <summary>
    /// Failures here are only written to the console, so the page still opens even if the title or
    /// config objects are not set.
    /// </summary>
    public qualificationTypeResultView()
    {
        try
        {
            InitializeComponent();
            this.getAllTranslation();
            _readServer = new();
            _tableViewverAlert = new();

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Runs on every appearance, so the list is fetched again each time the page is shown.
    /// </summary>
    protected override async void OnAppearing()
    {
        try
        {
            await getTypeResult();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private void getAllTranslation()
    {
        try
        {
            Title = getTranslation.getTag("T_SelectTipoResult");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private async Task getTypeResult()
    {
        try
        {
            // The loading dialog is hidden on every exit path, including the failure branches and
            // the catch block.
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            ApiService _apiService = new ApiService();
            var postData = new JObject(
                new JProperty("uuidToken", eUserInformation.uuidToken),
                new JProperty("uuidStructureViewerAlert", _tableViewverAlert.get().uuidStructureViewerAlert),
                new JProperty("uuidQualificationType", qualificationType.uuid),
                new JProperty("uuidResultType", string.Empty));

            var url =
                $"{_readServer.get("Config")}/catalogs/visor/result/type/structure/uuidUser";

            var response = await _apiService.Post<JObject>(url, postData);

            if (!response.IsSuccess)
            {
                // On a failed HTTP call the list is cleared before the alert, so stale entries are
                // not left on screen.
                cvQualificationTypeResult.ItemsSource = null;
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(
                    getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                return;
            }

            var result = JsonConvert.DeserializeObject<ResponseTypeResult>(response.Result);

            if (!result.success)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(
                    getTranslation.getTag("t12"), result.message, "Ok");
            }
            else
            {
                myStructureList =
                    result.resultType;
                cvQualificationTypeResult.ItemsSource = null;
                cvQualificationTypeResult.ItemsSource = myStructureList;

                if (typeResult != null)
                {
                    // Matching is by uuid, not by reference; if no entry matches, FirstOrDefault
                    // gives null and nothing is selected.
                    var _selectedResult =
                        myStructureList.Where(item => typeResult.uuid == item.uuid).FirstOrDefault();

                    cvQualificationTypeResult.SelectedItem = null;
                    cvQualificationTypeResult.SelectedItem = _selectedResult;
                }
            }

            await Task.Delay(100);
            UserDialogs.Instance.HideLoading();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            UserDialogs.Instance.HideLoading();
        }
    }

    private async void cvQualificationTypeResult_Tap(object sender, DevExpress.Maui.CollectionView.CollectionViewGestureEventArgs e)
    {
        try
        {
            // Taps on anything that is not an lGeneric are ignored.
            var item = e.Item as lGeneric;

            if (item != null)
            {
                Dictionary<string, object> parametro = new Dictionary<string, object>();
                parametro.Add("typeResult", item);

                // ".." pops back one page, and Shell hands the dictionary entry to that page as
                // its typeResult query parameter.
                var route = $"..";

                await Task.Delay(10);
                await Shell.Current.GoToAsync(route, false, parametro);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

}
