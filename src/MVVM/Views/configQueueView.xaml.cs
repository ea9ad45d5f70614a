/*
 * Shows a list of queues fetched from the server, preselects the one passed in by navigation, and
 * saves the tapped queue to the local viewer-alert configuration before going back. The
 * constructor opens a loading dialog and creates the local-table and API helpers. The page's
 * Loaded event then runs QueueFormat, which builds the request from the stored configuration and
 * the user token, posts it, binds the result and closes the dialog on every exit path. A tap
 * writes the selected queue's uuid and name through the same local table and pops the page.
 */
using Acr.UserDialogs;
using DevExpress.Maui.CollectionView;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.ViewModels;
using Monitor_Mobile.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;

namespace Monitor_Mobile.MVVM.Views;

[QueryProperty("_keyFilterValue", "_keyFilterValue")]
public partial class configQueueView : ContentPage
{
    configTableServerDB readServerInformation;
    /// <summary>
    /// The setter skips the change notification when Equals matches; this and the following wrapped
    /// fields follow the same pattern.
    /// </summary>
    private configTableServerDB _readServerInformation
    {
        get => readServerInformation;
        set
        {
            if (Equals(readServerInformation, value))
                return;

            readServerInformation = value;
            OnPropertyChanged();
        }
    }
    configTableViewerAlertConfig tableViewverAlert;
    private configTableViewerAlertConfig _tableViewverAlert
    {
        get => tableViewverAlert;
        set
        {
            if (Equals(tableViewverAlert, value))
                return;

            tableViewverAlert = value;
            OnPropertyChanged();
        }
    }

    ApiService apiService;
    private ApiService _apiService
    {
        get => apiService;
        set
        {
            if (Equals(apiService, value))
                return;

            apiService = value;
            OnPropertyChanged();
        }
    }

    List<lGeneric> listItemsqueues;
    private List<lGeneric> _listItemsqueues
    {
        get => listItemsqueues;
        set
        {
            if (Equals(listItemsqueues, value))
                return;

            listItemsqueues = value;
            OnPropertyChanged();
        }
    }
    string keyFilterValue;
    /// <summary>
    /// Filled by Shell from the "_keyFilterValue" query parameter and used only to preselect a row.
    /// It compares ordinally, so assigning the same string raises no notification.
    /// </summary>
    public string _keyFilterValue
    {
        get => keyFilterValue;
        set
        {
            if (string.Equals(keyFilterValue, value, StringComparison.Ordinal))
                return;

            keyFilterValue = value;
            OnPropertyChanged();
        }
    }

    public configQueueView()
    {
        try
        {
            // The loading dialog opened here is closed inside QueueFormat, not in the constructor.
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            InitializeComponent();
            _readServerInformation = new configTableServerDB();
            _apiService = new ApiService();
            _tableViewverAlert = new configTableViewerAlertConfig();
            Title = getTranslation.getTag("T_Cola");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private async void ContentPage_Loaded(object sender, EventArgs e)
    {
        try
        {
            await QueueFormat();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private async Task QueueFormat()
    {
        try
        {
            // The request's uuidQueue comes from this stored record's keyFilterValue, not from the
            // _keyFilterValue query property. If the record is null, the reads below throw and the
            // catch hides the dialog.
            viewerAlertConfig_table dataItem = _tableViewverAlert.get();
            JObject jsonObject = new JObject(new JProperty("uuidToken", eUserInformation.uuidToken),
                                             new JProperty("uuidStructureViewerAlert", dataItem.uuidStructureViewerAlert),
                                             new JProperty("uuidEvent", dataItem.uuidEvent),
                                             new JProperty("uuidQueue", dataItem.keyFilterValue)
                                             );
            string url = _readServerInformation.get("Config") + "/catalogs.svc/configuration/monitor/queue";
            eResponse response = await _apiService.Post<Newtonsoft.Json.Linq.JObject>(url, jsonObject);

            // There are two failure levels: a transport failure (IsSuccess false) and a
            // server-reported failure (success false). Each closes the dialog, alerts the user,
            // and logs the request with the token masked.
            if (!response.IsSuccess)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                serviceMonitorPlus.sendLogApiInformation(url, getLogRequest(jsonObject), JsonConvert.SerializeObject(response));
                return;
            }

            responseQueueFormat result = JsonConvert.DeserializeObject<responseQueueFormat>(response.Result);

            if (!result.success)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t12"), result.message, "Ok");
                serviceMonitorPlus.sendLogApiInformation(url, getLogRequest(jsonObject), JsonConvert.SerializeObject(response));
                return;
            }
            _listItemsqueues = result.list;
            cvItems.ItemsSource = _listItemsqueues;
            // This is null when no queue uuid matches, so nothing is selected.
            cvItems.SelectedItem = getItemSelect(_keyFilterValue, _listItemsqueues);
            await Task.Delay(100);
            UserDialogs.Instance.HideLoading();
        }
        catch (Exception ex)
        {
            UserDialogs.Instance.HideLoading();
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Works on a deep clone so that masking never changes the request object. For example,
    /// {"uuidToken":"abc","uuidEvent":"e1"} is logged as {"uuidToken":"***","uuidEvent":"e1"}.
    /// </summary>
    private static string getLogRequest(JObject request)
    {
        JObject copy = (JObject)request.DeepClone();
        if (copy["uuidToken"] != null)
            copy["uuidToken"] = "***";
        return JsonConvert.SerializeObject(copy);
    }

    /// <summary>
    /// Returns the first item whose uuid equals the key, or null when there is no match. A null
    /// list makes Where throw, which is caught here and also yields null.
    /// </summary>
    private lGeneric getItemSelect(string uuidQueue, List<lGeneric> listadoQueues)
    {
        try
        {
            return listadoQueues.Where(item => item.uuid == uuidQueue).FirstOrDefault();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Contains no await, so both writes finish before the caller continues. Failures are logged
    /// and not rethrown.
    /// </summary>
    async Task updateDbLocalviewerAlertConfig(lGeneric data)
    {
        try
        {
            _tableViewverAlert.put("keyFilterValue", data.uuid);
            _tableViewverAlert.put("keyFilterName", data.name);
        }
        catch (Exception ex)
        {
            Console.WriteLine("No se pudo actualizar " + ex.Message);
        }
    }

    private async void cvItems_Tap(object sender, CollectionViewGestureEventArgs e)
    {
        try
        {
            // If SelectedItem is null, the NullReferenceException is caught inside the update
            // method, and navigation below still runs.
            await updateDbLocalviewerAlertConfig((lGeneric)cvItems.SelectedItem);
            // The ".." route pops back to the previous page with animation turned off.
            await Shell.Current.GoToAsync("..", false);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
}
