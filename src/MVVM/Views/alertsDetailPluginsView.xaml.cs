/*
 * Shows the detail of one alert that Shell navigation hands over as dtChilds, together with the
 * surrounding myAlertsList. The first time the page appears, eGetVisor posts to the "Config"
 * server and keeps the visor response in a static property. It then calls getAlertMessage, which
 * fills LBMensajeAlerta from the "Alert" server. Taps open bottom sheets for detail columns or for
 * conditions fetched on demand, or navigate to the attachment or qualification pages with the same
 * two parameters. The loading dialog is shown in one method and often hidden in another, so the
 * order of these calls matters.
 */
using DevExpress.Maui.Charts;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.ViewModels;
using Monitor_Mobile.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Monitor_Mobile.MVVM.Views;

[QueryProperty(nameof(dtChilds), nameof(dtChilds))]
[QueryProperty(nameof(myAlertsList), nameof(myAlertsList))]
public partial class alertsDetailPluginsView : ContentPage
{
    private Models.dtChilds _dtChilds;
    /// <summary>
    /// Filled from the "dtChilds" query parameter. Its alertId goes into every alert request, and
    /// its detailTransaction feeds the "see more" sheet.
    /// </summary>
    public Models.dtChilds dtChilds
    {
        get => _dtChilds;
        set
        {
            if (Equals(_dtChilds, value))
                return;

            _dtChilds = value;
            OnPropertyChanged(nameof(dtChilds));
        }
    }


    private List<Models.dtChilds> _myAlertsList;
    /// <summary>
    /// Filled from the "myAlertsList" query parameter and only forwarded unchanged to the next
    /// pages. While it is null, the qualification route is not taken.
    /// </summary>
    public List<Models.dtChilds> myAlertsList
    {
        get => _myAlertsList;
        set
        {
            if (Equals(_myAlertsList, value))
                return;

            _myAlertsList = value;
            OnPropertyChanged(nameof(myAlertsList));
        }
    }

    configTableServerDB __readServer;
    /// <summary>
    /// Resolves base URLs by key: "Alert" for the conditions and message endpoints, "Config" for
    /// the visor endpoint.
    /// </summary>
    private configTableServerDB _readServer
    {
        get => __readServer;
        set
        {
            if (Equals(__readServer, value))
                return;

            __readServer = value;
            OnPropertyChanged(nameof(_readServer));
        }
    }

    configTableViewerAlertConfig __tableViewverAlert;
    /// <summary>
    /// get() on this object supplies uuidEvent and uuidStructureViewerAlert; each request calls
    /// get() again rather than caching its result.
    /// </summary>
    private configTableViewerAlertConfig _tableViewverAlert
    {
        get => __tableViewverAlert;
        set
        {
            if (Equals(__tableViewverAlert, value))
                return;

            __tableViewverAlert = value;
            OnPropertyChanged(nameof(_tableViewverAlert));
        }
    }




    /// <summary>
    /// Starts empty and is replaced as a whole by getConditions. Assigning a new list is what
    /// raises the change notification that refreshes bindings.
    /// </summary>
    private List<lConditions> _myStructureList = new List<lConditions>();
    public List<lConditions> myStructureList
    {
        get => _myStructureList;
        set
        {
            if (Equals(_myStructureList, value))
                return;

            _myStructureList = value;
            OnPropertyChanged(nameof(myStructureList));
        }
    }


    /// <summary>
    /// Static, so it is shared by every instance of this page and survives between visits. It is
    /// only assigned on a successful visor call, so a failed call leaves any earlier value in
    /// place.
    /// </summary>
    public static eGetVisorResponse? eGetVisorResponses { get; set; } = null;
    private bool _isLoadApi;
    /// <summary>
    /// Keeps OnAppearing from calling eGetVisor more than once per page instance. It becomes true
    /// even when the calls failed, because eGetVisor catches its own errors and returns normally.
    /// </summary>
    public bool isLoadApi
    {
        get => _isLoadApi;
        set
        {
            if (_isLoadApi == value)
                return;

            _isLoadApi = value;
            OnPropertyChanged(nameof(isLoadApi));
        }
    }

    /// <summary>
    /// InitializeComponent must run before getAllTranslation, which writes to named controls. Both
    /// helper objects exist before OnAppearing can use them, and the "isBlockBackButton" preference
    /// is reset to false.
    /// </summary>
    public alertsDetailPluginsView()
    {
        InitializeComponent();
        _readServer = new configTableServerDB();
        _tableViewverAlert = new configTableViewerAlertConfig();
        Preferences.Set("isBlockBackButton", false);
        isLoadApi = false;
        getAllTranslation();
        // Bindings resolve against the page's own properties, such as myStructureList and
        // isLoadApi.
        BindingContext = this;


    }

    /// <summary>
    /// async void, so any exception must be caught here; nothing else would observe it.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            if (!isLoadApi)
            {
                await eGetVisor();
                isLoadApi = true;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }


    /// <summary>
    /// Sets the page title and the label texts from translation tags. An exception stops the
    /// remaining assignments, and the labels after the failing one keep their XAML text.
    /// </summary>
    private void getAllTranslation()
    {
        try
        {
            this.Title = getTranslation.getTag("T_DetalleAlerta");
            BRlbVerMasTitle.Text = getTranslation.getTag("T_VerMas");
            BRlbVerMasDescription.Text = getTranslation.getTag("T_DetalleColumnas");
            BRlbCondicionesTitle.Text = getTranslation.getTag("T_Condiciones");
            BRlbCondicionesDescription.Text = getTranslation.getTag("T_VerCondiciones");
            BRlbAdjuntoTitle.Text = getTranslation.getTag("T_Adjunto");
            BRlbAdjuntoDescription.Text = getTranslation.getTag("T_VerAdjunto");
            BRlbCalificarTitle.Text = getTranslation.getTag("T_Calificacion");
            BRlbCalificarDescription.Text = getTranslation.getTag("T_VerCalificacion");
            HSTlbTitleAlert.Text = getTranslation.getTag("T_MensajeDeAlerta");
            BTMLbVerMas.Text = getTranslation.getTag("T_DetalleColumnas");
            BTMLCondiciones.Text = getTranslation.getTag("T_Condiciones");


        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Shared close handler that hides both bottom sheets, whichever one is open.
    /// </summary>
    private void bntcerrarBtm_App(object sender, EventArgs e)
    {
        try
        {
            BTMverMas.State = DevExpress.Maui.Controls.BottomSheetState.Hidden;
            BTMcondiciones.State = DevExpress.Maui.Controls.BottomSheetState.Hidden;

        }
        catch (Exception ex)
        {

            Console.WriteLine(ex.Message);
        }
    }

    private async void BRtapVerMas_Tapped(object sender, TappedEventArgs e)
    {
        try
        {

            BTMverMas.State = DevExpress.Maui.Controls.BottomSheetState.FullExpanded;
            // The sheet is expanded first and then filled. If dtChilds is null this throws, and
            // the catch below only logs the error.
            BTMcvVerMas.ItemsSource = dtChilds.detailTransaction;
            // The loading dialog runs on a thread-pool thread; the 100 ms delay keeps it visible
            // briefly.
            await Task.Run(async () =>
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading($"{getTranslation.getTag("t1")}");
                await Task.Delay(100);
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            });
        }
        catch (Exception ex)
        {

            Console.WriteLine(ex.Message);
        }
    }

    private async void BRtapCondiciones_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            // The sheet opens at once and its content arrives after getConditions finishes.
            // Conditions are fetched again on every tap.
            BTMcondiciones.State = DevExpress.Maui.Controls.BottomSheetState.FullExpanded;

            await getConditions();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Posts the token, alert id and event uuid. It handles two failure levels: transport failure
    /// (IsSuccess false) and an API reply with success false. Each failure shows an alert and logs
    /// the request and the raw response. Every path, including exceptions, ends with HideLoading.
    /// </summary>
    private async Task getConditions()
    {
        try
        {
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading($"{getTranslation.getTag("t1")}");
            var serviceApi = new ApiService();

            var jsonObject = new JObject(
                                       new JProperty("uuidToken", eUserInformation.uuidToken),
                                       new JProperty("uuidAlert", dtChilds.alertId),
                                       new JProperty("uuidEvent", _tableViewverAlert.get().uuidEvent)
                                  );
            var url = $"{_readServer.get("Alert")}/investigationCases.svc/get/alertConditions";
            var response = await serviceApi.Post<JObject>(url, jsonObject);
            // Transport failure returns early, so the "success" field is never parsed from a
            // failed response.
            if (!response.IsSuccess)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                showAlert.Alert($"{getTranslation.getTag("t13")}", $"{getTranslation.getTag("t21")}", "Ok");
                serviceMonitorPlus.sendLogApiInformation(url, JsonConvert.SerializeObject(jsonObject), JsonConvert.SerializeObject(response));
                return;
            }

            var responseConditions = JsonConvert.DeserializeObject<ResponseConditions>(response.Result);
            // Here the server's own message is shown. This branch then falls through to the common
            // HideLoading below.
            if (!responseConditions.success)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                showAlert.Alert($"{getTranslation.getTag("t12")}", responseConditions.message, "Ok");
                serviceMonitorPlus.sendLogApiInformation(url, JsonConvert.SerializeObject(jsonObject), JsonConvert.SerializeObject(response));
            }
            else
            {
                // Replaces the whole list; myStructureList keeps its previous contents on any
                // failure path.
                myStructureList = responseConditions.alertConditions;
                await Task.Delay(100);
            }
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }
    }

    private async void BRtapAdjunto_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            // Forwards the same two query parameters that this page received, so the attachment
            // page gets the same alert context.
            Dictionary<string, object> parameter = new Dictionary<string, object>
            {
                { "dtChilds", dtChilds },
                { "myAlertsList", myAlertsList }
            };

            var route = $"alertsDetailView/{nameof(alertsDetailPluginsView)}/{nameof(attachmentView)}";
            await Shell.Current.GoToAsync(route, false, parameter);

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private async void BRtapCalificar_Tapped(object sender, TappedEventArgs e)
    {
        try
        {

            // Qualification needs both the alert list and the visor response. If either is
            // missing, eGetVisor is tried once and the check repeated. If it still fails, nothing
            // navigates, and the only feedback is whatever alert eGetVisor itself showed.
            if (myAlertsList != null && eGetVisorResponses != null)
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading($"{getTranslation.getTag("t1")}");

                Dictionary<string, object> parameter = new Dictionary<string, object>
                {
                    { "dtChilds", dtChilds },
                    { "myAlertsList", myAlertsList }
                };

                // Relative route built from type names; qualificationTypeTest is a literal
                // segment.
                var route = $"alertsDetailView/{nameof(alertsDetailPluginsView)}/qualificationTypeTest";

                await Task.Delay(100);
                await Shell.Current.GoToAsync(route, false, parameter);
            }
            else
            {
                // Retries loading the visor, which also reloads the alert message label.
                await eGetVisor();
                if (myAlertsList != null && eGetVisorResponses != null)
                {
                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading($"{getTranslation.getTag("t1")}");

                    Dictionary<string, object> parameter = new Dictionary<string, object>
                {
                    { "dtChilds", dtChilds },
                    { "myAlertsList", myAlertsList }
                };

                    var route = $"alertsDetailView/{nameof(alertsDetailPluginsView)}/qualificationTypeTest";

                    await Task.Delay(100);
                    await Shell.Current.GoToAsync(route, false, parameter);

                }
            }

        }
        catch (Exception ex)
        {
            // Hides the loading dialog only here in this handler, so the exception path does not
            // leave it on screen.
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            Console.WriteLine(ex.Message);
        }
    }


    /// <summary>
    /// Posts the token and alert id with textOnly set to true. On either failure level the label is
    /// cleared and an alert is shown; on success the label gets alertMessage. Each path that
    /// returns without an exception then waits one second before hiding the loading dialog.
    /// </summary>
    private async Task getAlertMessage()
    {
        try
        {
            var serviceApi = new ApiService();
            var jsonObject = new JObject(
                                     new JProperty("uuidToken", eUserInformation.uuidToken),
                                     new JProperty("alertID", dtChilds.alertId),
                                     new JProperty("textOnly", true)
                                );
            var url = $"{_readServer.get("Alert")}/investigationCases/alert/message";
            var response = await serviceApi.Post<JObject>(url, jsonObject);
            // Unlike getConditions, failure does not return early, so the one-second delay and
            // HideLoading below still run.
            if (!response.IsSuccess)
            {
                LBMensajeAlerta.Text = string.Empty;
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                showAlert.Alert($"{getTranslation.getTag("t13")}", $"{getTranslation.getTag("t21")}", "Ok");
                serviceMonitorPlus.sendLogApiInformation(url, JsonConvert.SerializeObject(jsonObject), JsonConvert.SerializeObject(response));
            }
            else
            {
                var responseAlertMessage = JsonConvert.DeserializeObject<ResponseAlertMessage>(response.Result);
                if (!responseAlertMessage.success)
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    LBMensajeAlerta.Text = string.Empty;
                    showAlert.Alert($"{getTranslation.getTag("t13")}", responseAlertMessage.message, "Ok");
                    serviceMonitorPlus.sendLogApiInformation(url, JsonConvert.SerializeObject(jsonObject), JsonConvert.SerializeObject(response));
                }
                else
                {
                    LBMensajeAlerta.Text = responseAlertMessage.alertMessage;
                }
            }
            // Runs for success and failure alike, so a caller's loading dialog stays up at least
            // one second.
            await Task.Delay(1000);
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }
    }

    /// <summary>
    /// Builds a typed request from the token and the viewer alert's structure and event uuids, and
    /// posts it to the "Config" server. On success the static eGetVisorResponses is replaced.
    /// getAlertMessage is then called whether or not the visor call succeeded, so the message label
    /// is loaded either way.
    /// </summary>
    private async Task eGetVisor()
    {
        try
        {
            var serviceApi = new ApiService();
            var visorRequest = new eGetVisorRequest
            {
                uuidToken = eUserInformation.uuidToken,
                uuid = _tableViewverAlert.get().uuidStructureViewerAlert,
                uuidEvent = _tableViewverAlert.get().uuidEvent
            };

            var url = $"{_readServer.get("Config")}/visor.svc/getVisor";
            var response = await serviceApi.Post<eGetVisorRequest>(url, visorRequest);
            if (!response.IsSuccess)
            {
                showAlert.Alert($"{getTranslation.getTag("t13")}", $"{getTranslation.getTag("t21")}", "Ok");
                serviceMonitorPlus.sendLogApiInformation(url, JsonConvert.SerializeObject(visorRequest), JsonConvert.SerializeObject(response));

            }
            else
            {
                eGetVisorResponses = JsonConvert.DeserializeObject<eGetVisorResponse>(response.Result);
                Console.WriteLine($"termino de consumir el get visor");
            }
            // Only skipped when an exception is thrown earlier in this method.
            await getAlertMessage();

        }
        catch (Exception ex)
        {
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            Console.WriteLine(ex.Message);
        }
    }
}
