/*
 * Lets the user pick a viewer-alert structure and saves the choice to local storage. When the page
 * loads, it posts the user token and the stored structure uuid to the config server and binds the
 * returned list to cvItems. The item whose uuid matches the `_uuidFormatSelect` query value is
 * preselected. Tapping an item writes its uuid and name into the local viewer-alert table, then
 * pops back to the previous page.
 */
using Acr.UserDialogs;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.ViewModels;
using Monitor_Mobile.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Monitor_Mobile.MVVM.Views;

[QueryProperty(nameof(_uuidFormatSelect), nameof(_uuidFormatSelect))]
public partial class configFormatView : ContentPage
{
    #region Data source
    /// <summary>
    /// Local server table; its "Config" entry is used as the base of the request URL.
    /// </summary>
    private configTableServerDB _readServerInformation;
    private configTableViewerAlertConfig _tableViewverAlert;
    private ApiService _apiService;
    private List<lGeneric> _listItemsStructureViewerAlert;
    /// <summary>
    /// Backing store for `_uuidFormatSelect`, which Shell fills from the navigation query parameter
    /// of the same name.
    /// </summary>
    private string _formatSelect;
    #endregion
    #region Structure DataBase Local
    private configTableServerDB readServerInformation
    {
        set
        {
            if (object.Equals(_readServerInformation, value)) return;
            _readServerInformation = value;
            OnPropertyChanged(nameof(_readServerInformation));
        }
        get => _readServerInformation;
    }
    private configTableViewerAlertConfig tableViewverAlert
    {
        set
        {
            if (object.Equals(_tableViewverAlert, value)) return;
            _tableViewverAlert = value;
            OnPropertyChanged(nameof(_tableViewverAlert));
        }
        get => _tableViewverAlert;
    }
    #endregion
    #region Structure send Api
    private ApiService apiService
    {
        set
        {
            if (object.Equals(_apiService, value)) return;
            _apiService = value;
            OnPropertyChanged(nameof(_apiService));
        }
        get => _apiService;
    }
    private List<lGeneric> listItemsStructureViewerAlert
    {
        set
        {
            if (object.Equals(_listItemsStructureViewerAlert, value)) return;
            _listItemsStructureViewerAlert = value;
            OnPropertyChanged(nameof(_listItemsStructureViewerAlert));
        }
        get => _listItemsStructureViewerAlert;
    }
    public string _uuidFormatSelect
    {
        set
        {
            // Ordinal comparison, so setting the same string again raises no change notification.
            if (string.Equals(_formatSelect, value, StringComparison.Ordinal)) return;
            _formatSelect = value;
            OnPropertyChanged(nameof(_uuidFormatSelect));
        }
        get => _formatSelect;
    }
    #endregion

    public configFormatView()
    {
        try
        {
            // The loading dialog opened here is closed by `structureViewerAlert`, which hides it
            // on each of its exit paths, including its catch.
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            InitializeComponent();
            readServerInformation = new();
            apiService = new();
            tableViewverAlert = new();
            Title = getTranslation.getTag("T_Buzon");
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
            // structura del dropdown
            await structureViewerAlert();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    #region structureViewerAlert
    private async Task structureViewerAlert()
    {
        try
        {

            // Request body holds the session token and the structure uuid currently stored in the
            // local table.
            var jsonObject = new JObject(
            new JProperty("uuidToken", eUserInformation.uuidToken ),
            new JProperty("uuidStructureViewerAlert", tableViewverAlert.get().uuidStructureViewerAlert)
            );
            string uri = readServerInformation.get("Config") + "/catalogs.svc/visor/getAllStructureViewerAlert";
            var response = await apiService.Post(uri, jsonObject);

            // A failed call (IsSuccess false) shows the t21 message. A server reply with success
            // false shows the server's own message instead. Both paths log the request and the
            // whole response before returning.
            if (!response.IsSuccess)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                serviceMonitorPlus.sendLogApiInformation(apiRoute: uri, request: JsonConvert.SerializeObject(jsonObject), response: JsonConvert.SerializeObject(response));
                return;
            }

            // If deserialization yields null, the next line throws and the catch below still hides
            // the loading dialog.
            var result = JsonConvert.DeserializeObject<responseStructureViewerAlert>(response.Result); //Convertir un json en string a clases
            if (!result.success)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t12"), result.message, "Ok");
                serviceMonitorPlus.sendLogApiInformation(apiRoute: uri, request: JsonConvert.SerializeObject(jsonObject), response: JsonConvert.SerializeObject(response));
                return;
            }
            listItemsStructureViewerAlert = result.structureViewerAlert;
            cvItems.ItemsSource = listItemsStructureViewerAlert;
            // Preselection uses the query value, not the stored uuid. With no match, getItemSelect
            // returns null and nothing is selected.
            cvItems.SelectedItem = getItemSelect(_uuidFormatSelect, listItemsStructureViewerAlert);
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
    /// Returns the first item whose uuid equals the given one, or null. A null list makes Where
    /// throw, which is caught and also gives null.
    /// </summary>
    private lGeneric getItemSelect(string uuidStructureViewerAlert, List<lGeneric> listadoStructureViewerAlert)
    {
        try
        {
            return listadoStructureViewerAlert.Where(item => item.uuid == uuidStructureViewerAlert).FirstOrDefault();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return default;
        }
    }

    #endregion
    #region updateDbLocalviewerAlertConfig
    private async Task updateDbLocalviewerAlertConfig(lGeneric data)
    {
        try
        {
            // actualiza  uuidStructureViewerAlert , nameStructureViewerAlert
            if (data.uuid != tableViewverAlert.get().uuidStructureViewerAlert)
            {
                // Runs only when the tapped structure differs from the stored one. Event and
                // key-filter fields are then reset to empty. Tapping the already-stored structure
                // leaves them unchanged.
                tableViewverAlert.put("uuidStructureViewerAlert", data.uuid);
                tableViewverAlert.put("nameStructureViewerAlert", data.name);
                tableViewverAlert.put("uuidEvent", string.Empty);
                tableViewverAlert.put("nameEvent", string.Empty);
                tableViewverAlert.put("keyFilterValue", string.Empty);
                tableViewverAlert.put("keyFilterName", string.Empty);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("No se pudo actualizar " + ex.Message);
        }
    }
    #endregion
    #region cvItems_Tap
    private async void cvItems_Tap(object sender, DevExpress.Maui.CollectionView.CollectionViewGestureEventArgs e)
    {
        try
        {
            // actualiza sqlite
            await updateDbLocalviewerAlertConfig((lGeneric)cvItems.SelectedItem);
            // ".." pops this page off the Shell stack; false disables the transition animation.
            await Shell.Current.GoToAsync("..", false);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    #endregion

}
