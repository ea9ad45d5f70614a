/*
 * Shows a list of events from the catalog API and lets the user pick one for the locally stored
 * viewer-alert configuration. When the page loads, recordFormat reads that configuration and posts
 * the session token and stored structure and event ids to the server address held in the local
 * server table. It binds the returned events to cvItems and preselects the one whose uuid matches
 * the _uuidEvent query parameter. Tapping an item saves it to the local configuration and
 * navigates back. The loading dialog opened in the constructor is closed by recordFormat on each
 * of its exit paths.
 */
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.ViewModels;
using Monitor_Mobile.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Monitor_Mobile.MVVM.Views;

[QueryProperty(nameof(_uuidEvent), nameof(_uuidEvent))]

public partial class configRecordView : ContentPage
{
    private configTableServerDB readServerInformation;
    private configTableViewerAlertConfig tableViewerAlert;
    private ApiService apiService;
    private List<lGeneric> listItemsRecordFormat;
    private string uuidEvent;

    /// <summary>
    /// Each wrapper property raises OnPropertyChanged only when the new value differs from the
    /// stored one; equal assignments return early.
    /// </summary>
    private configTableServerDB _readServerInformation { get => readServerInformation; set { if (Equals(readServerInformation, value)) return; readServerInformation = value; OnPropertyChanged(); } }
    private configTableViewerAlertConfig _tableViewverAlert { get => tableViewerAlert; set { if (Equals(tableViewerAlert, value)) return; tableViewerAlert = value; OnPropertyChanged(); } }
    private ApiService _apiService { get => apiService; set { if (Equals(apiService, value)) return; apiService = value; OnPropertyChanged(); } }
    private List<lGeneric> _listItemsRecordFormat { get => listItemsRecordFormat; set { if (Equals(listItemsRecordFormat, value)) return; listItemsRecordFormat = value; OnPropertyChanged(); } }
    /// <summary>
    /// Filled from the navigation query parameter of the same name and compared ordinally;
    /// recordFormat uses it to choose which event starts out selected.
    /// </summary>
    public string _uuidEvent { get => uuidEvent; set { if (string.Equals(uuidEvent, value, StringComparison.Ordinal)) return; uuidEvent = value; OnPropertyChanged(); } }

    public configRecordView()
	{
        try
        {
            // The loader is shown before the page is built and stays open until recordFormat hides
            // it after the API call finishes or fails.
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            InitializeComponent();
            _readServerInformation = new configTableServerDB();
            _apiService= new ApiService();
            _tableViewverAlert = new configTableViewerAlertConfig();
            Title = getTranslation.getTag("T_Registro");
        }
        catch (Exception ex) { Console.WriteLine(ex.Message); }
	}
	private async void ContentPage_Loaded(object sender, EventArgs e)
	{
        try
        {
            await recordFormat();
        }
        catch (Exception ex) { Console.WriteLine(ex.Message); }
    }
	private async Task recordFormat()
	{
        try
        {
            //Consultar y obtener la tabla de configuracion 
            viewerAlertConfig_table configViewer = _tableViewverAlert.get();

            //Crear objeto JSON para la API
            var jsonObject = new JObject
            {
                new JProperty("uuidToken", Entities.eUserInformation.uuidToken),
                new JProperty("uuidStructureViewerAlert", configViewer.uuidStructureViewerAlert),
                new JProperty("uuidEvent", configViewer.uuidEvent)
            };
            // The logged copies (this one and the response's jsonRequest) carry the session token
            // masked; the request sent keeps it.
            JObject logRequest = (JObject)jsonObject.DeepClone();
            logRequest["uuidToken"] = "***";

            //Direccion de la API
            string uriAPI = $"{_readServerInformation.get("Config")}/catalogs.svc/visor/getEventsByStructureViewerAlert";

            //Call API
            eResponse response = await _apiService.Post<JObject>(uriAPI, jsonObject);
            response.jsonRequest = JsonConvert.SerializeObject(logRequest);
            
            //Validar respuesta
            if (!response.IsSuccess)
            {
                // There are two failure cases. Here the request itself failed, for example through
                // transport or HTTP status. Further down, the call succeeded but the body reports
                // success == false. Both hide the loader, alert the user and log the masked
                // request with the response.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                serviceMonitorPlus.sendLogApiInformation(uriAPI, JsonConvert.SerializeObject(logRequest), JsonConvert.SerializeObject(response));
                
                return;
            }

            //Deserializar respuesta
            responseRecordFormat result = JsonConvert.DeserializeObject<responseRecordFormat>(response.Result);

            //Validar contenido
            if (result.success == false)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t12"), result.message, "Ok");
                serviceMonitorPlus.sendLogApiInformation(uriAPI, JsonConvert.SerializeObject(logRequest), JsonConvert.SerializeObject(response));
                return;
            }

            //Si todo es correcto
            _listItemsRecordFormat= result.events;
            cvItems.ItemsSource = _listItemsRecordFormat;
            // If no event has a matching uuid, or _uuidEvent is null, getItemSelect returns null
            // and nothing is selected.
            cvItems.SelectedItem = getItemSelect(_uuidEvent, _listItemsRecordFormat);

            await Task.Delay(100);
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }
        catch (Exception ex)
        {
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            Console.WriteLine($"{ex.Message}");
        }
    }
    private lGeneric getItemSelect(string uuidEventSelect, List<lGeneric> listadoEvents)
    {
        try
        {
            // This returns the first event whose uuid matches and null when none does. A null list
            // makes Where throw, and the catch below then returns null.
            return listadoEvents.Where(item => item.uuid == uuidEventSelect).FirstOrDefault();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"{ex.Message}");
            return null; 
        }
    }
    /// <summary>
    /// Marked async but it awaits nothing, so the writes run synchronously before the caller's
    /// await completes.
    /// </summary>
    private async Task updateDbLocalviewerAlertConfig(lGeneric data)
    {
        try
        {
            // The local table is written only when a different event is chosen. Tapping the stored
            // event leaves its filter untouched. A new event clears keyFilterValue and
            // keyFilterName so filters chosen for the old event are not kept. A null data throws
            // here and is only logged.
            if (data.uuid != _tableViewverAlert.get().uuidEvent)
            {
                _tableViewverAlert.put("uuidEvent", data.uuid);
                _tableViewverAlert.put("nameEvent", data.name);
                _tableViewverAlert.put("keyFilterValue", string.Empty);
                _tableViewverAlert.put("keyFilterName", string.Empty);
            }
        }
        catch (Exception ex) { Console.WriteLine($"No se pudo actualizar {ex.Message}"); }
    }
    private async void cvItems_Tap(object sender, DevExpress.Maui.CollectionView.CollectionViewGestureEventArgs e)
    {
        try
        {
            // The selection is saved before navigating so the previous page can read the updated
            // configuration. A tap with nothing selected reaches the method as null.
            await updateDbLocalviewerAlertConfig((lGeneric)cvItems.SelectedItem);
            // ".." goes back one level in the Shell navigation stack, without animation.
            await Shell.Current.GoToAsync("..", false);
        }
        catch (Exception ex) { Console.WriteLine($"{ex.Message}"); }
    }
}
