/*
 * Loads alert groups for the configured alert viewer from a server, lists them with a running
 * count and a prefix search, and, on tap, marks the chosen alert as blocked on the server before
 * opening its detail page. Appearing, pull-to-refresh and the toolbar button all run getAlerts.
 * getAlerts reads the locally stored viewer configuration, turns its stored date interval label
 * into a fixed key, validates the configuration, and then getDataParent posts the query and binds
 * the returned rows. A tap goes through goToDtChild, which stores the row's keys in Preferences,
 * and then through blockAlert, which posts the block request and navigates. Preferences
 * "isConfigSave" is set to true when a load fails and to false when data arrives.
 */
using Acr.UserDialogs;
using Camera.MAUI;
using DevExpress.Data.Filtering;
using DevExpress.Maui.CollectionView;
using DevExpress.Maui.Controls;
using DevExpress.Maui.Core;
using Microsoft.AspNet.SignalR.Client;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.ViewModels;
using Monitor_Mobile.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.LocalNotification;


namespace Monitor_Mobile.MVVM.Views;

public partial class alertsView : ContentPage
{
    /// <summary>
    /// Backing fields for the properties below. Each setter returns early when Equals reports the
    /// same value, and otherwise raises OnPropertyChanged with that property's name.
    /// </summary>
    private ApiService apiServiceValue;
    private configTableViewerAlertConfig tableViewverAlertValue;
    private configTableServerDB readServerValue;
    private viewerAlertConfig_table tableAlertConfValue;
    private eDateParams eDateParamsValue;
    private List<Models.dtParent> myAlertsListValue;

    ApiService _apiService
    {
        get => apiServiceValue;
        set
        {
            if (Equals(apiServiceValue, value)) return;
            apiServiceValue = value;
            OnPropertyChanged();
        }
    }

    configTableViewerAlertConfig _tableViewverAlert // Tabla de configuración de vistas de alertas
    {
        get => tableViewverAlertValue;
        set
        {
            if (Equals(tableViewverAlertValue, value)) return;
            tableViewverAlertValue = value;
            OnPropertyChanged();
        }
    }
    configTableServerDB _readServer // Tabla de configuración de servidor de datos
    {
        get => readServerValue;
        set
        {
            if (Equals(readServerValue, value)) return;
            readServerValue = value;
            OnPropertyChanged();
        }
    }
    viewerAlertConfig_table _tableAlertConf // Tabla de configuración de vista de alertas
    {
        get => tableAlertConfValue;
        set
        {
            if (Equals(tableAlertConfValue, value)) return;
            tableAlertConfValue = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Holds the date parameters deserialized on every load. getAlerts rewrites intervalName in
    /// place before the object is sent.
    /// </summary>
    eDateParams _eDateParams
    {
        get => eDateParamsValue;
        set
        {
            if (Equals(eDateParamsValue, value)) return;
            eDateParamsValue = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Equals on a List compares references, so a new list from the server always raises the
    /// notification, even when its contents are unchanged.
    /// </summary>
    List<Models.dtParent> myAlertsList
    {
        get => myAlertsListValue;
        set
        {
            if (Equals(myAlertsListValue, value)) return;
            myAlertsListValue = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Translations run right after InitializeComponent because they write to controls it creates.
    /// An exception from InitializeComponent is only logged, and the fields below then stay
    /// unassigned.
    /// </summary>
    public alertsView()
    {
        try
        {
            InitializeComponent();
            getAllTraslation();
            _apiService = new ApiService();
            _tableViewverAlert = new configTableViewerAlertConfig();
            _readServer = new configTableServerDB();
            myAlertsList = new List<Models.dtParent>();

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Fills the total label, the search placeholder and the page title from translation tags. Its
    /// own catch means a missing tag does not stop the constructor.
    /// </summary>
    private void getAllTraslation()
    {
        try
        {
            lb_totalAlertasTitle.Text = Models.getTranslation.getTag("T_TotaldeAlertas");
            txtSearch.PlaceholderText = Models.getTranslation.getTag("T_Buscar");
            Title = Models.getTranslation.getTag("T_Alertas");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Setting ItemsSource to null first makes the old rows disappear even if the reload fails, or
    /// if the new list is the same instance.
    /// </summary>
    protected override async void OnAppearing()
    {
        try
        {
            // Forzar refresh limpiando el ItemsSource
            this.alertList.ItemsSource = null;
            await getAlerts();
        }
        catch (Exception er)
        {
            Console.WriteLine(er.Message);

        }

    }

    private async void ContentPage_Loaded(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Shows the loading dialog and builds the query from local configuration. Every exit path
    /// hides the dialog, here or in getDataParent.
    /// </summary>
    private async Task getAlerts()
    {
        // Obtener la información de la base de datos local
        try
        {
            UserDialogs.Instance.ShowLoading(Models.getTranslation.getTag("t1"));
            _tableAlertConf = _tableViewverAlert.get();

            // A missing or malformed dateParams string throws, and the catch below then only hides
            // the loading dialog.
            _eDateParams = JsonConvert.DeserializeObject<eDateParams>(_tableAlertConf.dateParams);

            // The stored interval is a translated label, so it is compared with the current
            // language's day, month and year labels and replaced with a fixed key. Example: if the
            // stored text equals getTag("T_perMonth"), it becomes monthOptionSearchDataType. Any
            // other text, including a label saved in another language, becomes
            // customOptionSearchDataType.
            if (_eDateParams.intervalName == Models.getTranslation.getTag("T_perDay"))
            {

                _eDateParams.intervalName = "dayOptionSearchDataType";
            }
            else if (_eDateParams.intervalName == Models.getTranslation.getTag("T_perMonth"))
            {
                _eDateParams.intervalName = "monthOptionSearchDataType";
            }
            else if (_eDateParams.intervalName == Models.getTranslation.getTag("T_perYear"))
            {
                _eDateParams.intervalName = "yearOptionSearchDataType";
            }
            else
            {
                _eDateParams.intervalName = "customOptionSearchDataType";
            }

            // On success, getDataParent hides the loading dialog itself. Only the failure branch
            // hides it here.
            if (await validateInformation(_tableAlertConf)) // Validación de los datos
            {
                await getDataParent(_tableAlertConf, _eDateParams); // Obtener los datos
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                Models.showAlert.Alert(Models.getTranslation.getTag("t12"), Models.getTranslation.getTag("t16"), "Ok"); // Mensaje de error
            }
        }
        catch (Exception er)
        {
            UserDialogs.Instance.HideLoading();
            Console.WriteLine(er.Message);
        }

    }
    /// <summary>
    /// A "queue" filter needs four non-empty fields: structure, event, filter value and filter. Any
    /// other filter needs only the structure and event. Example: keyFilter "queue" with an empty
    /// keyFilterValue returns false. A null configuration throws, hides the loading dialog and
    /// returns false, so the caller then shows its error alert.
    /// </summary>
    private async Task<bool> validateInformation(viewerAlertConfig_table viewerAlertConfig) // Validación de los datos
    {
        try
        {
            if (viewerAlertConfig.keyFilter == "queue") // Si el filtro es de cola
            {
                if (String.IsNullOrEmpty(viewerAlertConfig.uuidStructureViewerAlert) || String.IsNullOrEmpty(viewerAlertConfig.uuidEvent) || String.IsNullOrEmpty(viewerAlertConfig.keyFilterValue) || String.IsNullOrEmpty(viewerAlertConfig.keyFilter)) // Si los datos son nulos o vacíos
                {
                    return false;
                }
                return true;
            }
            else
            {
                if (String.IsNullOrEmpty(viewerAlertConfig.uuidStructureViewerAlert) || String.IsNullOrEmpty(viewerAlertConfig.uuidEvent)) // Si los datos son nulos o vacíos
                {
                    return false;
                }
                return true;
            }

        }
        catch (Exception er)
        {
            UserDialogs.Instance.HideLoading();
            Console.WriteLine(er.Message);
            return false;
        }
    }

    /// <summary>
    /// Posts one query for the configured structure and event and binds the result. Transport
    /// failures and server-reported failures both clear the list, show zero, set "isConfigSave" to
    /// true, show an alert and log the request and response.
    /// </summary>
    private async Task getDataParent(viewerAlertConfig_table viewerAlertConfig, eDateParams eDateParams) // Obtener los datos
    {

        try
        {
            // The request takes an array of events, but only the single configured uuidEvent is
            // sent.
            List<string> uuidEventList = new List<string>();
            uuidEventList.Clear();
            uuidEventList.Add(viewerAlertConfig.uuidEvent);
            // Setting all to false before serialization means the date range in eDateParams always
            // applies to the query.
            eDateParams.all = false;

            // Asks for 50 rows starting at row 0. No later pages are requested from this page.
            var jsonObject = JObject.FromObject(new // Objeto para la petición
            {
                uuidToken = eUserInformation.uuidToken,
                uuidStructureViewerAlert = viewerAlertConfig.uuidStructureViewerAlert,
                uuidEvents = new JArray(uuidEventList.Select(x => new JValue(x))),
                filter = viewerAlertConfig.keyFilter,
                filterValue = viewerAlertConfig.keyFilterValue,
                dateParams = eDateParams,
                pm_nu_tipo = 1,
                firstRow = 0,
                rowNumber = 50
            });

            Console.WriteLine(jsonObject);
            // The base address comes from the server configuration entry "Alert", with a fixed
            // service path appended.
            String uriGetData = _readServer.get("Alert") + "/investigationCases.svc/dataParent/mobileViewer";
            var response = await _apiService.Post(uriGetData, jsonObject); // Petición al servidor para obtener los NombresColumnasPadre
            // IsSuccess covers the HTTP call itself. A call that succeeds but carries success
            // false is handled separately below.
            if (!response.IsSuccess)
            {
                Preferences.Set("isConfigSave", true);
                this.alertList.ItemsSource = null;
                lbTotalAlerts.Text = $"{0}";
                UserDialogs.Instance.HideLoading();
                Models.showAlert.Alert(Models.getTranslation.getTag("t13"), Models.getTranslation.getTag("t21"), "Ok"); // Mensaje de error
                serviceMonitorPlus.sendLogApiInformation(uriGetData, JsonConvert.SerializeObject(jsonObject), JsonConvert.SerializeObject(response));
                return;
            }

            // Deserializes the payload into the success flag and the dtParent rows.
            ResponseDataParent _ResponseDataParent = JsonConvert.DeserializeObject<ResponseDataParent>(response.Result); // Deserialización de la respuesta

            if (!_ResponseDataParent.success) // Si no viene data del servidor
            {
                Preferences.Set("isConfigSave", true);
                this.alertList.ItemsSource = null;
                lbTotalAlerts.Text = $"{0}";
                UserDialogs.Instance.HideLoading();
                Models.showAlert.Alert(Models.getTranslation.getTag("t12"), Models.getTranslation.getTag("T_NoHayAlertas"), "Ok"); // Mensaje de error
                serviceMonitorPlus.sendLogApiInformation(uriGetData, JsonConvert.SerializeObject(jsonObject), JsonConvert.SerializeObject(response));
                return;
            }
            else // Si viene data del servidor
            {
                // "isConfigSave" is false only on this path, where the server returned data.
                Preferences.Set("isConfigSave", false);

                Models.dtParent dtParent = new Models.dtParent();
                // If the server sends no dtParent array, Count() throws after binding, and the
                // catch hides the loading dialog.
                myAlertsList = _ResponseDataParent.dtParent;

                this.alertList.ItemsSource = myAlertsList; // Asignar los datos al list view             
                lbTotalAlerts.Text = myAlertsList.Count().ToString();
                // Keeps the loading dialog up for one more second after the rows and the count are
                // shown.
                await Task.Delay(1000);
            }
            UserDialogs.Instance.HideLoading();
        }
        catch (Exception ex) // Si ocurre un error
        {
            UserDialogs.Instance.HideLoading();
            Console.WriteLine(ex.Message);
        }

    }

    /// <summary>
    /// Stores the selected row's grouping keys, identifier and alert id in Preferences and sets
    /// "enableLoaded" to false, then blocks the alert. Being async void, it is not awaited by the
    /// tap handler.
    /// </summary>
    async void goToDtChild(Models.dtParent dtParent)
    {
        try
        {
            Preferences.Set("grouperColumnHash", dtParent.grouperColumnHash);
            Preferences.Set("uuidColumnGrouper", dtParent.uuidColumnGrouper);
            Preferences.Set("grouperColumnValue", dtParent.grouperColumnValue);
            Preferences.Set("identifierColumn", dtParent.identifierColumn);
            Preferences.Set("alertId", dtParent.alertId);
            Preferences.Set("enableLoaded", false);

            await blockAlert(dtParent);
        }
        catch (Exception er)
        {
            Console.WriteLine(er.Message);
        }
    }

    /// <summary>
    /// Runs on every keystroke. It keeps only rows whose identifierColumn starts with the current
    /// text, so typing "AB" keeps identifiers beginning with "AB".
    /// </summary>
    private void txtSearch_TextChanged(object sender, EventArgs e)
    {
        alertList.FilterExpression = new FunctionOperator(FunctionOperatorType.StartsWith,
              new OperandProperty("identifierColumn"),
              new ConstantValue(txtSearch.Text)
              );
    }

    /// <summary>
    /// getAlerts catches its own errors, so IsRefreshing is always reset after it returns.
    /// </summary>
    private async void alertList_PullToRefresh(object sender, EventArgs e)
    {
        try
        {
            alertList.IsRefreshing = true;
            await getAlerts();
            alertList.IsRefreshing = false;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);

        }
    }

    /// <summary>
    /// Only dtParent items respond. A row already flagged as blocked shows a toast and stops there,
    /// so it never reaches the block request or navigation.
    /// </summary>
    private void cvAlerts_Tap(object sender, CollectionViewGestureEventArgs e)
    {
        try
        {
            if (e.Item is Models.dtParent value)
            {
                if (value.blocked == true)
                {
                    Models.showAlert.messageToast("alerta bloqueada");
                    Console.WriteLine("alerta bloqueada");
                }
                else
                {
                    goToDtChild(value);
                }
            }
        }
        catch (Exception er)
        {
            Console.WriteLine(er.Message);
        }
    }

    /// <summary>
    /// Same reload sequence as pull-to-refresh, started from the toolbar item.
    /// </summary>
    private async void itemGuardar_Clicked(object sender, EventArgs e)
    {
        try
        {
            alertList.IsRefreshing = true;
            await getAlerts();
            alertList.IsRefreshing = false;
        }
        catch (Exception er)
        {
            Console.WriteLine(er.Message);
        }

    }

    /// <summary>
    /// Asks for notification permission when notifications are off, then schedules a fixed
    /// notification with id 100, shown 30 seconds after the call.
    /// </summary>
    public async Task showLocalNotification(DateTime time)
    {
        try
        {
            if (!await LocalNotificationCenter.Current.AreNotificationsEnabled()) // Si las notificaciones no están habilitadas
            {
                await LocalNotificationCenter.Current.RequestNotificationPermission(); // Solicitar permiso para notificaciones
            }
            var notification = new NotificationRequest // Creación de la notificación
            {
                NotificationId = 100,
                Title = "Consumo por $250",
                Description = "Hotel para perros",
                ReturningData = "Dummy data",
                Schedule =
                {
                    NotifyTime = DateTime.Now.AddSeconds(30)
                }
            };
            await LocalNotificationCenter.Current.Show(notification); // Mostrar la notificación
        }
        catch (Exception ex)
        {
            Console.WriteLine("No se pudo enviar la notificacion" + ex.Message);
        }
    }

    /// <summary>
    /// Sends a block request with blocked set to true for the tapped alert. It reads the structure
    /// and the queue (keyFilterValue) from the stored viewer configuration. On failure it hides the
    /// dialog, alerts and stays on this page.
    /// </summary>
    private async Task blockAlert(Models.dtParent dtParent)
    {
        try
        {
            UserDialogs.Instance.ShowLoading(Models.getTranslation.getTag("t1"));
            // A new local ApiService is created here and hides the page's _apiService property
            // inside this method.
            ApiService _apiService = new ApiService();
            eBlockRequest blockRequest = new eBlockRequest
            {
                alertId = dtParent.alertId,
                uuidStructureViewerAlert = _tableViewverAlert.get().uuidStructureViewerAlert,
                uuidQueue = _tableViewverAlert.get().keyFilterValue,
                grouperValue = dtParent.grouperColumnValue,
                uuidToken = eUserInformation.uuidToken,
                blocked = true
            };
            string uriRestApi = _readServer.get("Alert") + "/investigationCases.svc/alert/block";
            var response = await _apiService.Post(uriRestApi, blockRequest);
            if(!response.IsSuccess)
            {
                UserDialogs.Instance.HideLoading();
                Models.showAlert.Alert(Models.getTranslation.getTag("t13"), Models.getTranslation.getTag("t21"), "Ok"); // Mensaje de error
                return;
            }
            // The detail route gets the same request object under the key "objectToBlock".
            var parameters = new Dictionary<string, object?>
            {
                { "objectToBlock", blockRequest }
            };
            Console.WriteLine($"ALERTA BLOQUEADA");
            string navigationRoute = "alertsDetailView"; // Ruta de navegación
            // Navigation is not animated and happens only after the server accepted the block.
            await Shell.Current.GoToAsync
                        (state: navigationRoute,
                        animate: false,
                        parameters: parameters);

        }
        catch (Exception ex)
        {
            UserDialogs.Instance.HideLoading();
            Console.WriteLine(ex.Message);
        }
    }
}
