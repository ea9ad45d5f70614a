/*
 * Shows the child alerts for the alert configuration stored locally and loads them from the Alert
 * server whenever the page appears or the save toolbar item is clicked. getAlerts reads that
 * configuration, maps its interval label to a search-type key and hands both to getDataChild,
 * which posts the query and binds the returned rows to alertList. Typing in txtSearch filters the
 * rows by prefix, and tapping a row opens the plugins page with that row and the whole list. When
 * the page unloads, an unblock request is posted for the alert id kept in Preferences. The
 * "enableLoaded" preference decides whether a loading dialog appears before a fetch, and
 * getDataChild sets it back to true after a parsed response.
 */
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.ViewModels;
using Monitor_Mobile.Services;
using Acr.UserDialogs;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Monitor_Mobile.MVVM.Views;

[QueryProperty(nameof(objectToUnBlock), "objectToBlock")]
public partial class alertsDetailView : ContentPage
{
    /// <summary>
    /// Filled by Shell navigation from the query parameter named "objectToBlock".
    /// </summary>
    private eBlockRequest objectToUnBlock { get; set; }
    private ApiService _apiService { get; set; }
    private configTableViewerAlertConfig _tableViewverAlert { get; set; }
    private configTableServerDB _readServer { get; set; }
    private viewerAlertConfig_table _tableAlertConf { get; set; }
    private eDateParams _eDateParams { get; set; }
    /// <summary>
    /// Rows bound to alertList, replaced on each successful fetch and handed on a tap to the next
    /// page along with the chosen row.
    /// </summary>
    private List<Models.dtChilds> myAlertsList { get; set; }

    public alertsDetailView()
    {
        try
        {
            // Must run before getAllTraslation, because the named controls it sets text on are
            // only created here.
            InitializeComponent();
            getAllTraslation();
            _apiService = new ApiService();
            _tableViewverAlert = new configTableViewerAlertConfig();
            _readServer= new configTableServerDB();
            myAlertsList = new List<Models.dtChilds>();
            // Falls back to an empty title when the grouper value preference was never stored.
            Title = Preferences.Get("grouperColumnValue", string.Empty);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private void getAllTraslation()
    {
        try
        {
            lb_totalAlertasTitle.Text = getTranslation.getTag("T_TotaldeAlertas");
            txtSearch.PlaceholderText = getTranslation.getTag("T_Buscar");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    protected async override void OnAppearing()
    {
        try
        {
            // The key defaults to true when it is missing, so a first visit shows the loader;
            // getDataChild hides it on its exit paths.
            if (Preferences.Get("enableLoaded", true))
            {
                UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            }
            await getAlerts();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private async Task getAlerts()
    {
        try
        {
            _tableAlertConf = _tableViewverAlert.get();
            // dateParams is stored as JSON text; a null or malformed value makes this or the next
            // line throw, and the catch then hides the loader.
            _eDateParams = JsonConvert.DeserializeObject<eDateParams>(_tableAlertConf.dateParams);
            
            // The stored interval is a translated label, so it is compared with tags in the
            // current language; any label other than day, month or year, custom included, becomes
            // the custom search key.
            if (_eDateParams.intervalName == getTranslation.getTag("T_perDay"))
                _eDateParams.intervalName = "dayOptionSearchDataType";
            else if (_eDateParams.intervalName == getTranslation.getTag("T_perMonth"))
                _eDateParams.intervalName = "monthOptionSearchDataType";
            else if (_eDateParams.intervalName == getTranslation.getTag("T_perYear"))
                _eDateParams.intervalName = "yearOptionSearchDataType";
            else
                _eDateParams.intervalName = "customOptionSearchDataType";

            await getDataChild(_tableAlertConf, _eDateParams);
        }
        catch (Exception ex)
        {
            UserDialogs.Instance.HideLoading();
            Console.WriteLine(ex.Message);
        }
    }

    private async Task getDataChild(viewerAlertConfig_table configTableAlert, eDateParams dateParams)
    {
        try
        {
            List<string> idEvent = new List<string>();
            idEvent.Clear();
            // Exactly one event uuid is sent, wrapped as the uuidEvents array; the query below
            // asks only for the first page (offset 0, fetch 50).
            idEvent.Add(configTableAlert.uuidEvent);

            //objects
            var jsonObject = JObject.FromObject(new
            {
                uuidToken = eUserInformation.uuidToken,
                uuidStructureViewerAlert = configTableAlert.uuidStructureViewerAlert,
                uuidEvents = new JArray(idEvent.Select(c => new JValue(c))),
                keyFilter = configTableAlert.keyFilter,
                keyFilterValue = configTableAlert.keyFilterValue,
                grouperColumnHash = Preferences.Get("grouperColumnHash", string.Empty),
                uuidGrouperColumn = Preferences.Get("uuidColumnGrouper", string.Empty),
                grouperColumnValue = Preferences.Get("grouperColumnValue", string.Empty),
                filterEnum = 1,
                offset = 0,
                fetch = 50
            });

            //Uri
            var uri = _readServer.get("Alert") + "/investigationCases.svc/dataChild/mobileViewer";

            // The JObject copy constructor makes a separate copy, so removing the token here keeps
            // it out of the console and log output while the posted jsonObject still carries it.
            var logRequest = new JObject(jsonObject);
            logRequest.Remove("uuidToken");
            Console.WriteLine(logRequest);

            var responseAlert = await _apiService.Post(uri, jsonObject);
            // On a transport failure the method returns early, so enableLoaded is not reset on
            // this path.
            if (!responseAlert.IsSuccess)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                serviceMonitorPlus.sendLogApiInformation(uri, JsonConvert.SerializeObject(logRequest), JsonConvert.SerializeObject(responseAlert));
                return;
            }

            var dataResponse = JsonConvert.DeserializeObject<ResponseDataChild>(responseAlert.Result);
            // A parsed reply with success false is reported as "no alerts"; the list and the count
            // keep their previous contents.
            if (!dataResponse.success)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("T_NoHayAlertas"), "Ok");
                serviceMonitorPlus.sendLogApiInformation(uri, JsonConvert.SerializeObject(logRequest), JsonConvert.SerializeObject(responseAlert));
            }
            else
            {
                myAlertsList = dataResponse.dtChilds;
                alertList.ItemsSource = myAlertsList;
                lbTotalAlerts.Text = myAlertsList.Count().ToString();
                // Keeps the loader visible for one more second after binding, before it is hidden
                // below.
                await Task.Delay(1000);
            }

            UserDialogs.Instance.HideLoading();
            Preferences.Set("enableLoaded", true);
        }
        catch (Exception ex)
        {
            UserDialogs.Instance.HideLoading();
            showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
            Console.WriteLine(ex.Message);
        }
    }

    private void txtSearch_TextChanged(object sender, EventArgs e)
    {
        // Rebuilt on each text change: only rows whose identifierDetailColumn starts with the
        // current search text are kept.
        alertList.FilterExpression = new DevExpress.Data.Filtering.FunctionOperator(DevExpress.Data.Filtering.FunctionOperatorType.StartsWith,
                new DevExpress.Data.Filtering.OperandProperty(nameof(Models.dtChilds.identifierDetailColumn)),
                new DevExpress.Data.Filtering.ConstantValue(txtSearch.Text));
    }

    private async void ContentPage_Unloaded(object sender, EventArgs e)
    {
        try
        {
            // Fires when the page leaves the visual tree, so the alert is unblocked on every exit
            // from this page.
            await unBlockAlert();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private async Task unBlockAlert()
    {
        try
        {
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            var apiService = new ApiService();

            // blocked = false releases the alert; the queue is identified by the configuration's
            // keyFilterValue.
            var request = new eBlockRequest
            {
                alertId = Preferences.Get("alertId", string.Empty),
                uuidStructureViewerAlert = _tableViewverAlert.get().uuidStructureViewerAlert,
                uuidQueue = _tableViewverAlert.get().keyFilterValue,
                grouperValue = Preferences.Get("grouperColumnValue", string.Empty),
                uuidToken = Entities.eUserInformation.uuidToken,
                blocked = false
            };

            var uri = _readServer.get("Alert") + "/investigationCases.svc/alert/block";
            var responseApi = await apiService.Post<eBlockRequest>(uri, request);
            // A failure shows the error dialog, while success is only written to the console;
            // HideLoading runs again after the 100 ms pause in both cases.
            if (!responseApi.IsSuccess)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
            }else
            {
                Console.WriteLine("Alerta desbloqueada");
            }
            await Task.Delay(100);
            UserDialogs.Instance.HideLoading();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private async void alertList_Tap(object sender, DevExpress.Maui.CollectionView.CollectionViewGestureEventArgs e)
    {
        try
        {
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));

            // Only a dtChilds row navigates; the loader is left showing across navigation and is
            // hidden here only when nothing is opened.
            if (e.Item is Models.dtChilds selectedChild)
            {
                var parametro = new Dictionary<string, object>
                {
                    { "dtChilds", selectedChild},
                    { "myAlertsList", myAlertsList }
                };

                string route = $"alertsDetailView/alertsDetailPluginsView";
                await Task.Delay(100);
                // The route is relative to this page, the push is not animated, and the dictionary
                // passes both objects by reference as query parameters.
                await Shell.Current.GoToAsync(route, false, parametro);
            }
            else
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        catch (Exception ex)
        {
            UserDialogs.Instance.HideLoading();
            Console.WriteLine(ex.Message);
        }
    }

    private async void itemGuardar_Clicked(object sender, EventArgs e)
    {
        try
        {
            // The save toolbar item reloads the list the same way OnAppearing does, with the
            // loader gated by the same preference.
            if (Preferences.Get("enableLoaded", true))
            {
                UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            }
            await getAlerts();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
}
