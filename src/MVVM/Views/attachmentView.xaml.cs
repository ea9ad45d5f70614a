/*
 * Shows the attachment columns of one alert, each with that alert's value for the column, and
 * opens a detail page when a row is tapped. Shell navigation supplies the selected alert and the
 * full alert list as query properties. Each time the page appears, it posts the user token and the
 * viewer-alert structure id to the server's attachment-columns endpoint. It turns each returned
 * column into an lGeneric row whose description comes from the alert's detail transactions. The
 * rows are kept in myStructureList, which is cleared and refilled on every load and bound to
 * cvAttachment.
 */
using Acr.UserDialogs;
using DevExpress.Maui.CollectionView;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.Services;
using Monitor_Mobile.MVVM.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Monitor_Mobile.MVVM.Views;

[QueryProperty(nameof(dtChilds), "dtChilds")]
[QueryProperty(nameof(myAlertsList), "myAlertsList")]
public partial class attachmentView : ContentPage
{
    #region DECLARACIONES 
    /// <summary>
    /// Alert chosen on the previous page, set through the "dtChilds" query; its alertId picks the
    /// matching entry in myAlertsList.
    /// </summary>
    private dtChilds _dtChilds;

    private List<dtChilds> _myAlertsList;

    /// <summary>
    /// Supplies the base URL for the "Alert" server, to which the endpoint path is appended.
    /// </summary>
    private configTableServerDB _readServer;
    /// <summary>
    /// Supplies the uuidStructureViewerAlert sent with the columns request.
    /// </summary>
    private configTableViewerAlertConfig _tableViewverAlert;
    #endregion DECLARACIONES

    #region METODOS-COMPORTAMIENTOS 
    /// <summary>
    /// Constructor de la pagina.
    /// </summary>
    public attachmentView()
	{
		InitializeComponent();

		_readServer = new configTableServerDB();
        _tableViewverAlert = new configTableViewerAlertConfig();

        getAllTranslation();
        // Binding to the page itself lets the XAML reach myStructureList and the query properties
        // directly.
        BindingContext = this;
    }
    /// <summary>
    /// Metodo que se ejecuta cuando se carga la página y nos inicializa la página.
    /// </summary>
    protected async override void OnAppearing()
    {
        try
        {
            // Clearing the selection lets the same row be chosen again after returning from the
            // detail page, since SelectionChanged only fires when the selection changes.
            cvAttachment.SelectedItem = null;

            // Runs on every appearance, so the columns are fetched again each time the user comes
            // back to this page.
            await getAttachmentColumn();
        }
        catch (Exception err)
        { Console.WriteLine(err.Message); }
    }
    #endregion METODOS-COMPORTAMIENTOS

    #region PROPIEDADES-ENLAZABLES 
    public dtChilds dtChilds
    {
        get { return _dtChilds; }
        set
        {
            // Skips the PropertyChanged notification when the same value is assigned again.
            if (object.Equals(_dtChilds, value))
                return;

            _dtChilds = value;
            OnPropertyChanged();
        }
    }

    public List<dtChilds> myAlertsList
    {
        get { return _myAlertsList; }
        set
        {
            if (object.Equals(_myAlertsList, value))
                return;

            _myAlertsList = value;
            OnPropertyChanged();
        }
    }
    #endregion PROPIEDADES

    #region METODOS 
    /// <summary>
    /// Metodo que va a aceder a los datos de traducción, seleccionar los que afecten a esta pagina y mostrarlos.
    /// </summary>
    private void getAllTranslation()
    {
        try
        {
            Title = getTranslation.getTag("T_Adjunto");
        }
        catch (Exception err)
        { Console.WriteLine(err.Message); }
    }
    /// <summary>
    /// Metodo que obtiene del servidor las columnas de adjuntos de la alerta y las muestra con sus valores.
    /// </summary>
    private async Task getAttachmentColumn()
    {
        try
        {
            // The loading indicator is hidden on every exit path: the early return, the normal end
            // and the catch block.
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));

            string nameAzureMonitorAPI = "/investigationCases/vieweralert/attachment/columns";

            ApiService callApi = new ApiService();

            JObject parameters = new JObject();
            parameters.Add(new JProperty("uuidToken", eUserInformation.uuidToken));
            parameters.Add(new JProperty("uuidStructureViewerAlert", _tableViewverAlert.get().uuidStructureViewerAlert));

            eResponse response = await callApi.Post<JObject>(_readServer.get("Alert") + nameAzureMonitorAPI, parameters);
            // Transport-level failure: hide loading, warn the user, log the URL with the
            // serialized request and response, and stop.
            if (response.IsSuccess == false)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                serviceMonitorPlus.sendLogApiInformation(_readServer.get("Alert") + nameAzureMonitorAPI, JsonConvert.SerializeObject(parameters), JsonConvert.SerializeObject(response));
                return;
            }

            ResponseAttachmentColumns attachmentList = JsonConvert.DeserializeObject<ResponseAttachmentColumns>(response.Result);
            // The server answered but reported failure; the list is emptied and the server's own
            // message is shown. Loading is hidden further down.
            if (attachmentList.success == false)
            {
                cvAttachment.ItemsSource = null;
                showAlert.Alert(getTranslation.getTag("t12"), attachmentList.message, "Ok");
                serviceMonitorPlus.sendLogApiInformation(_readServer.get("Alert") + nameAzureMonitorAPI, JsonConvert.SerializeObject(parameters), JsonConvert.SerializeObject(response));
            }
            else
            {
                // The same list instance is reused, so clearing it keeps results from earlier
                // visits from piling up.
                myStructureList.Clear();

                if (attachmentList.attachments.Count > 0)
                {
                    // Takes the detail transactions of the first alert in myAlertsList whose
                    // alertId matches the current alert.
                    List<lDetailTransaction> currentDetailTransactions = myAlertsList.Where(objAlert => objAlert.alertId == dtChilds.alertId).Select(objAlert => objAlert.detailTransaction).FirstOrDefault();
                    foreach (var item in attachmentList.attachments)
                    {
                        lGeneric newColumn = new lGeneric();
                        newColumn.name = item.nameColumn;
                        newColumn.uuid = item.hashColumn;

                        // Values are keyed with a "COL-" prefix; for a column hash "a1", the first
                        // transaction with dataIndexHash "COL-a1" gives the value. With no match,
                        // description keeps its default.
                        string dataValue = currentDetailTransactions.Where(detailTransaction => detailTransaction.dataIndexHash == "COL-" + item.hashColumn).Select(detailTransaction => detailTransaction.columnValue).FirstOrDefault();
                        if (dataValue != null)
                            newColumn.description = dataValue;

                        myStructureList.Add(newColumn);
                    }

                    cvAttachment.ItemsSource = myStructureList;
                }
                else
                {
                    // An empty column list is not an error; the view is cleared and an
                    // informational alert is shown.
                    cvAttachment.ItemsSource = null;
                    showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("T_noColumnaAdjunto"), "Ok");
                }

                await Task.Delay(100);
            }

            UserDialogs.Instance.HideLoading();
        }
        catch (Exception err)
        {
            // Any exception leaves the view empty and closes the loading indicator.
            cvAttachment.ItemsSource = null;
            Console.WriteLine(err.Message);
            UserDialogs.Instance.HideLoading();
        }
    }
    #endregion 

    #region METODOS-EVENTOS 

    /// <summary>
    /// Metodo que ocurrirá cuando dentro de la lista de elmentos de de adjuntos se seleccione una fila.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void cvAttachment_SelectionChanged(object sender, CollectionViewSelectionChangedEventArgs e)
    {
        try
        {
            // Only navigates when the first newly selected item is an lGeneric row.
            if (e.AddedItems[0] is lGeneric fieldSelected)
            {
                // The selected row is handed to the detail page under the key "attachment".
                var navigationParameter = new Dictionary<string, object>
                {
                    { "attachment", fieldSelected },
                };

                string screen = "alertsDetailView/alertsDetailPluginsView/attachmentView/attachmentDetailView";
                // The false argument turns off the navigation animation.
                await Shell.Current.GoToAsync(screen, false, navigationParameter);
            }
        }
        catch (Exception err)
        { Console.WriteLine(err.Message); }
    }
    #endregion

    #region ENLAZABLES proiedades 

    /// <summary>
    /// Rows shown by cvAttachment. The setter notifies only when a different list is assigned, so
    /// in-place Clear/Add does not raise a notification.
    /// </summary>
    public List<lGeneric> myStructureList
    {
        get { return _myStructureList; }
        set
        {
            if (object.Equals(_myStructureList, value))
                return;

            _myStructureList = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Created up front so the first Clear and Add calls work on an existing list.
    /// </summary>
    private List<lGeneric> _myStructureList = new List<lGeneric>();
    #endregion 
}
