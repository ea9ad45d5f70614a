/*
 * Requests the automatic-indicator configuration for one qualification type each time the page
 * appears. The type arrives as the "qualificationType" navigation query value, and the
 * viewer-alert structure uuid and base URL come from local config tables. Both tables are created
 * in the constructor, so they exist before the request runs. A loading dialog covers the request,
 * and failures are logged to the console or shown as translated alerts.
 */
using Acr.UserDialogs;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;

namespace Monitor_Mobile.MVVM.Views;

[QueryProperty(nameof(qualificationType), "qualificationType")]
public partial class qualificationIndicatorsView : ContentPage
{
    eQualificationType _qualificationType;
    /// <summary>
    /// Set by Shell navigation through the QueryProperty attribute; an equal value returns early
    /// and raises no change notification.
    /// </summary>
    public eQualificationType qualificationType
    {
        get => _qualificationType;
        set
        {
            if (Equals(_qualificationType, value))
                return;

            _qualificationType = value;
            OnPropertyChanged();
        }
    }
    configTableServerDB _serverDB;
    /// <summary>
    /// Local config table; get("Config") supplies the server base URL that the request path is
    /// appended to.
    /// </summary>
    private configTableServerDB _readServer
    {
        get => _serverDB;
        set
        {
            if (Equals(_serverDB, value))
                return;

            _serverDB = value;
            OnPropertyChanged();
        }
    }

    configTableViewerAlertConfig _viewerAlert;
    /// <summary>
    /// Local config table whose get() result provides uuidStructureViewerAlert for the request
    /// body.
    /// </summary>
    private configTableViewerAlertConfig _tableViewverAlert
    {
        get => _viewerAlert;
        set
        {
            if (Equals(_viewerAlert, value))
                return;

            _viewerAlert = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Any exception here is only logged, so the page can still open without a title or config
    /// tables.
    /// </summary>
    public qualificationIndicatorsView()
	{
		try
		{
            InitializeComponent();

            _readServer = new configTableServerDB();
            _tableViewverAlert = new configTableViewerAlertConfig();

            getAllTranslation();
        }catch(Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Runs on every appearance, so the request is sent again each time the page is shown; the
    /// catch is needed because an async void override cannot pass exceptions to a caller.
    /// </summary>
    protected override async void OnAppearing()
    {
        try
        {
            await getIndicators();
        }catch(Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    void getAllTranslation()
    {
        try
        {
            //Indicadores
            Title = getTranslation.getTag("T_Indicadores");
        }catch(Exception ex)
        {
            Console.WriteLine( ex.Message);
        }
    }

    /// <summary>
    /// Two failure paths: a transport failure (IsSuccess false) clears the list and shows a generic
    /// alert, while a success flag of false in the body shows the server's own message.
    /// </summary>
    private async Task getIndicators()
    {
        try
        {
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            ApiService _api = new ApiService();

            var postData = new JObject
            {
                new JProperty("uuidToken",eUserInformation.uuidToken),
                new JProperty("uuidStructureViewerAlert",_tableViewverAlert.get().uuidStructureViewerAlert),
                new JProperty("uuidQualificationType",qualificationType.uuid),
            };

            string url = _readServer.get("Config")+"/visor/automatic/indicators/config";
            
            var response = await _api.Post<JObject>(url,postData);
            if(!response.IsSuccess)
            {
                cvQualificationIndication.ItemsSource = null;
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t13"),getTranslation.getTag("t21"),"Ok");
                UserDialogs.Instance.HideLoading();
                return;
            }

            var dataObject = JsonConvert.DeserializeObject<ResponseAutomaticIndicator>(response.Result);
            if(!dataObject.success)
            {
                showAlert.Alert(getTranslation.getTag("t12"),dataObject.message,"Ok");
                UserDialogs.Instance.HideLoading();
                return;
            }

            cvQualificationIndication.ItemsSource = null;

            UserDialogs.Instance.HideLoading();
        }catch(Exception ex)
        {
            // Hides the loading dialog here too, so an exception does not leave it on screen.
            Console.WriteLine(ex.Message);
            UserDialogs.Instance.HideLoading();
        }
    }

    private void cvQualificationIndication_Tap(object sender, DevExpress.Maui.CollectionView.CollectionViewGestureEventArgs e)
    {

    }
}
