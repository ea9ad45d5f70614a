/*
 * Shows the list of reports the current user may open, lets the user filter and refresh it, and
 * opens a report's detail page on tap. The constructor creates the server-config reader and API
 * service, sets the translated texts, then starts loading reports without awaiting the load. The
 * load posts the user token to the dashboard server, binds the returned list to the collection
 * view, and shows an alert and logs the exchange when the call or the server reports failure.
 * Refresh runs the same load again.
 */
using DevExpress.Data.Filtering;
using DevExpress.Maui.CollectionView;
using Monitor_Mobile.MVVM.Models;
using Acr.UserDialogs;
using Monitor_Mobile.MVVM.ViewModels;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.Services;
using Monitor_Mobile.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Monitor_Mobile.MVVM.Views;

public partial class reportsView : ContentPage
{
    configTableServerDB _readServerValue;
    ApiService _apiServiceValue;
    configTableServerDB _readServer
    {
        get { return _readServerValue; }
        set
        {
            // Skips the property-change notification when the new value equals the stored one.
            if (Equals(_readServerValue, value)) return;
            _readServerValue = value;
            OnPropertyChanged(nameof(_readServer));
        }
    }
    ApiService _apiService
    {
        get { return _apiServiceValue; }
        set
        {
            if (Equals(_apiServiceValue, value)) return;
            _apiServiceValue = value;
            OnPropertyChanged(nameof(_apiService));
        }
    }
	public reportsView()
	{
		try
        {
            InitializeComponent();
            _readServer = new configTableServerDB();
            _apiService = new ApiService();
            getAllTraslation();
            // The load runs until its first await and then continues after the constructor
            // returns; its errors are caught inside getAllReports.
            getAllReports().ConfigureAwait(false);
        }
        catch (Exception err)
        { 
            Console.WriteLine(err.Message);
        }
        
	}

	private void getAllTraslation()
	{
		try
		{
			txtSearch.PlaceholderText = getTranslation.getTag("T_Buscar");
			Title = getTranslation.getTag("T_ListReports");
		}
		catch (Exception err)
		{ 
			Console.WriteLine(err.Message);
		}
	}

    async Task getAllReports()
    {
        try
        {
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            // The base address comes from the stored "Dashboard" server setting.
            var url = $"{_readServer.get("Dashboard")}/Store.svc/allowedReport/get/all";
            var jsonObject = JObject.FromObject(new { userKey = eUserInformation.uuidToken });
            var apiresult = await _apiService.Post<JObject>(url, jsonObject);
            // On a failed call the request and the whole result are logged, and the method returns
            // before any deserializing.
            if (!apiresult.IsSuccess)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                serviceMonitorPlus.sendLogApiInformation(url, JsonConvert.SerializeObject(jsonObject), JsonConvert.SerializeObject(apiresult));
                return;
            }
            var eListReport = JsonConvert.DeserializeObject<eDatosReport>(apiresult.Result);
            // A server-side failure alerts and logs but, unlike the call failure, does not return,
            // so it still reaches HideLoading below.
            if (!eListReport.success)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("T_NotFoundReports"), "Ok");
                serviceMonitorPlus.sendLogApiInformation(url, JsonConvert.SerializeObject(jsonObject), JsonConvert.SerializeObject(apiresult));
            }
            else
            {
                // An empty list is still bound; the alert only tells the user nothing was found.
                if (eListReport.list.Count == 0) { showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("T_NotFoundReports"), "Ok"); }
                // Clearing the source before assigning makes the view rebind to the new list.
                reportList.ItemsSource = null;
                reportList.ItemsSource = eListReport.list;
                // Keeps the loading indicator up for one more second after binding.
                await Task.Delay(1000);
            }
            UserDialogs.Instance.HideLoading();
        }
        catch (Exception err)
        { 
            // An exception thrown after ShowLoading skips the HideLoading above, so it is hidden
            // here.
            UserDialogs.Instance.HideLoading();
            showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
            Console.WriteLine(err.Message);
        }
    }

    private void txtSearch_TextChanged(object sender, EventArgs e)
    {
        try
        {
            // Each text change replaces the filter with a prefix match on the item's "description"
            // property.
            reportList.FilterExpression = new FunctionOperator(FunctionOperatorType.StartsWith, new OperandProperty("description"), new ConstantValue(txtSearch.Text));
        }
        catch (Exception err)
        {
            Console.WriteLine(err.Message);
        }
    }

    private async void cvReportList(object sender, CollectionViewGestureEventArgs e)
    {
        try
        {
            // A tap that does not resolve to an itemsReport gives null and is ignored.
            var item = e.Item as itemsReport;
            if (item != null)
            {
                var route = "reportsDetailView";
                var dictionaryItem = new Dictionary<string, object> {
                { "report", item } ,
                };
                // The tapped item is passed to the detail route under the "report" key, with
                // navigation animation turned off.
                await Shell.Current.GoToAsync(route, false, dictionaryItem);
            }
        }
        catch (Exception err)
        {
            Console.WriteLine(err.Message);
        }
    }

    private async void refresh_Clicked(object sender, EventArgs e)
    {
        try
        {
            // Repeats the full load, including the loading indicator and any alerts.
            await getAllReports();
        }
        catch (Exception err)
        {
            Console.WriteLine(err.Message);
        }
    }
}
