/*
 * Chooses the app's next route by fetching the active user's alert viewer configuration from the
 * alert server. When the page's Loaded event fires, viewerAlertConfig posts the session token and
 * a fixed device identifier to the viewerAlert/config endpoint, built from the address that
 * readServerInformation returns for "Alert". A failed request or an unsuccessful reply returns to
 * the login route, shows an alert and logs the exchange. Code "1" stores the returned
 * configuration through saveConfigAlertViewer and opens the alerts route; any other code resets
 * the local viewer table and opens the configuration route.
 */
namespace Monitor_Mobile.MVVM.Views;
using Microsoft.Maui.Storage;
using Acr.UserDialogs;
using System.Text.Json;
using Monitor_Mobile.MVVM.Views;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.Entities;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.MVVM.ViewModels;
using Newtonsoft.Json;
using Monitor_Mobile.Services;
using Newtonsoft.Json.Linq;
using Microsoft.Maui.Controls;
using Monitor_Mobile.DBLocal.Table;
using Microsoft.Maui.Controls.Shapes;

public partial class validateConfigUserView : ContentPage
{
    private configTableUserDB _readUserInformation;
    private configTableUserDB readUserInformation
    {
        get => _readUserInformation;
        set
        {
            // object.Equals compares by the type's own Equals and accepts nulls, so assigning an
            // equal value raises no change notification.
            if (Equals(_readUserInformation, value))
            {
                return;
            }

            _readUserInformation = value;
            OnPropertyChanged(nameof(readUserInformation));
        }
    }

    private configTableServerDB _readServerInformation;
    private configTableServerDB readServerInformation
    {
        get => _readServerInformation;
        set
        {
            if (Equals(_readServerInformation, value))
            {
                return;
            }

            _readServerInformation = value;
            OnPropertyChanged(nameof(readServerInformation));
        }
    }

    private configTableViewerAlertConfig _readViewAlertConfig;
    private configTableViewerAlertConfig readViewAlertConfig
    {
        get => _readViewAlertConfig;
        set
        {
            if (Equals(_readViewAlertConfig, value))
            {
                return;
            }

            _readViewAlertConfig = value;
            OnPropertyChanged(nameof(readViewAlertConfig));
        }
    }

    private ApiService apiService { get; }

    /// <summary>
    /// Starts at 0 from the constructor, and OnAppearing moves it to 1 only on the first
    /// appearance.
    /// </summary>
    private int _count;
    public int count
    {
        get => _count;
        set
        {
            if (_count == value)
            {
                return;
            }
            _count = value;
            OnPropertyChanged(nameof(count));
        }
    }

    public validateConfigUserView()
    {
        InitializeComponent();

        count = 0;

        lb_config.Text = getTranslation.getTag("T_ObteniendoConfiguraciones");
        readUserInformation = new configTableUserDB();
        readServerInformation = new configTableServerDB();
        readViewAlertConfig = new configTableViewerAlertConfig();
        apiService = new ApiService();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Later appearances find count already at 1 and change nothing.
        if (count == 0)
        {
            count = 1;
        }
    }

    /// <summary>
    /// Loaded drives the whole request-and-navigate flow; any exception that escapes
    /// viewerAlertConfig is only written to the console, so the page stays where it is.
    /// </summary>
    private async void ContentPage_Loaded(object sender, EventArgs e)
    {
        try
        {
            await viewerAlertConfig();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
        }
    }

    public async Task viewerAlertConfig()
    {
        try
        {
            configTableUserDB userTable = new configTableUserDB();
            userTable.getByUuid(Preferences.Get("UserActive", string.Empty));

            JObject jsonObject = new JObject(
               new JProperty("uuidToken", eUserInformation.uuidToken),
               new JProperty("uuidDevice", "2CC0D3DB-4620-46E6-9059-71E715F45D13")
           );

            // The endpoint path is appended to the stored "Alert" base address, so that address
            // must have no trailing slash for the path to join cleanly.
            var uri = readServerInformation.get("Alert") + "/investigationCases.svc/viewerAlert/config";
            var result = await this.apiService.Post<JObject>(uri, jsonObject);

            // Transport or HTTP failure: the request and the whole result object are serialized
            // and logged after the user is sent back to login.
            if (!result.IsSuccess)
            {
                await Shell.Current.GoToAsync("//loginView", false);
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                serviceMonitorPlus.sendLogApiInformation(uri, JsonConvert.SerializeObject(jsonObject), JsonConvert.SerializeObject(result));
                return;
            }

            // result.Result holds the raw reply text, which is deserialized into the typed
            // response before its success flag is checked.
            responseViewerAlertConfig configResult = JsonConvert.DeserializeObject<responseViewerAlertConfig>(result.Result);

            // The call succeeded but the server refused the request; its own message is shown as
            // the alert text.
            if (!configResult.success)
            {
                await Shell.Current.GoToAsync("//loginView", false);
                showAlert.Alert(getTranslation.getTag("t12"), configResult.message, "Ok");
                serviceMonitorPlus.sendLogApiInformation(uri, JsonConvert.SerializeObject(jsonObject), JsonConvert.SerializeObject(result));
                return;
            }

            // The code is kept in shared state before branching, so it is available whichever
            // route is taken.
            eAlertInformation.resultCodeViewerAlertConfig = configResult.code;

            //Si el codigo es 1, tiene visor de alerta asociado
            if (configResult.code == "1")
            {
                eViewerAlertConfig myAlertConfig = configResult.viewerAlertConfig;

                // This runs before the preference is set, so if saving throws, isConfigSave is not
                // written and no navigation happens.
                await this.saveConfigAlertViewer(myAlertConfig);

                Preferences.Set("isConfigSave", true);

                await Shell.Current.GoToAsync("//alertsView", false);
            }
            else
            {
                //Si el codigo es 2, no tiene visor de alerta y muestro la vista de configuracion
                this.readViewAlertConfig.delete();
                // delete clears the stored viewer settings and init prepares the table again; any
                // code other than "1" takes this branch, not just "2".
                this.readViewAlertConfig.init();
                await Shell.Current.GoToAsync("//configView", false);
            }
        }
        catch (Exception ex)
        {
            // Any exception in the request, the saving or navigation ends here with an alert. No
            // navigation happens in that case.
            showAlert.Alert(getTranslation.getTag("t13"), "ViewerAlertConfig: " + ex.Message, "Ok");
        }
    }

    private async Task saveConfigAlertViewer(eViewerAlertConfig myAlertConfig)
    {
        try
        {
            //Seteo valores por defecto de filtro de fecha a la vista de calculo de alertas
            DateTime thisDay = DateTime.Now;

            // Maps the server's interval keys to translated labels, and any unknown key becomes
            // the custom-date label; the label replaces the key in the saved JSON.
            if (myAlertConfig.dateParams.intervalName == "dayOptionSearchDataType")
            {
                myAlertConfig.dateParams.intervalName = getTranslation.getTag("T_perDay");
            }
            else if (myAlertConfig.dateParams.intervalName == "monthOptionSearchDataType")
            {
                myAlertConfig.dateParams.intervalName = getTranslation.getTag("T_perMonth");
            }
            else if (myAlertConfig.dateParams.intervalName == "yearOptionSearchDataType")
            {
                myAlertConfig.dateParams.intervalName = getTranslation.getTag("T_perYear");
            }
            else
            {
                myAlertConfig.dateParams.intervalName = getTranslation.getTag("T_CustomDate");
            }

            // The range always covers the current local day in full. For example, when run at
            // 14:30 on 5 March, start is 5 March 00:00:00 and end is 5 March 23:59:59.
            myAlertConfig.dateParams.startDate = new DateTimePlus()
            {
                year = thisDay.Year,
                month = thisDay.Month,
                day = thisDay.Day,
                hour = 00,
                minute = 00,
                second = 00
            };

            myAlertConfig.dateParams.endDate = new DateTimePlus()
            {
                year = thisDay.Year,
                month = thisDay.Month,
                day = thisDay.Day,
                hour = 23,
                minute = 59,
                second = 59
            };

            // dateParams is stored as a JSON string, serialized after the label and dates above
            // have been overwritten. uuidEvent takes the first entry of recordList, or the default
            // when it is empty.
            viewerAlertConfig_table myConfigTableViewerAlert = new viewerAlertConfig_table()
            {
                uuidStructureViewerAlert = myAlertConfig.uuidStructureViewerAlert,
                nameStructureViewerAlert = myAlertConfig.nameStructureViewerAlert,
                nameEvent = myAlertConfig.nameEvent,
                uuidEvent = myAlertConfig.recordList.FirstOrDefault(),
                keyFilter = myAlertConfig.keyFilter,
                signalStatus = getTranslation.getTag("T_Desconectado"),
                dateParams = JsonConvert.SerializeObject(myAlertConfig.dateParams)
            };

            // Only queue filters carry a value and a name; for any other filter, keyFilterValue
            // and keyFilterName are left at their defaults.
            if (myConfigTableViewerAlert.keyFilter == "queue")
            {
                myConfigTableViewerAlert.keyFilterValue = myAlertConfig.keyFilterValue;
                myConfigTableViewerAlert.keyFilterDescription = getTranslation.getTag("T_PorCola");
                myConfigTableViewerAlert.keyFilterName = myAlertConfig.keyFilterName;
            }
            else
            {
                myConfigTableViewerAlert.keyFilterDescription = getTranslation.getTag("T_PorUsuario");
            }

            // Ties the row to the same user id that the request step read from preferences.
            myConfigTableViewerAlert.uuidUser = Preferences.Get("UserActive", string.Empty);

            this.readViewAlertConfig.post(myConfigTableViewerAlert);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            // Rethrowing sends the failure to viewerAlertConfig's catch, which shows the alert and
            // skips navigation.
            throw;
        }
    }
}
