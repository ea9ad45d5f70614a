using Monitor_Mobile.DBLocal;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Acr.UserDialogs;

namespace Monitor_Mobile.MVVM.Views;

[QueryProperty(nameof(report), "report")]

public partial class reportsDetailView : ContentPage
{
    public itemsReport report
    {
        get => _report;
        set
        {
            if (Equals(_report, value))
                return;

            _report = value;
            OnPropertyChanged();
        }
    }

    private itemsReport _report;

    private configTableServerDB _readServer
    {
        get=> _localServer;
        set
        {
            if (Equals(_localServer,value))
                return;
            _localServer = value;
            OnPropertyChanged();
        }
    }
    private configTableServerDB _localServer;


    public reportsDetailView()
	{
        try
        {
            // The loading overlay is shown before InitializeComponent, and only getReport hides
            // it.
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            InitializeComponent();
            getAllTraslation();
            _readServer = new configTableServerDB();
        }
        catch (Exception ex){ Console.WriteLine(ex.Message); }
	}

    /// <summary>
    /// getReport runs on every appearance, so returning to the page reloads the report.
    /// </summary>
    protected override void OnAppearing()
    {
       try{ getReport(); }
       catch(Exception ex){ Console.WriteLine(ex.Message); }


    }


    /// <summary>
    /// funcion para realizar traducción de los elementos de la pagina
    /// </summary>
    private void getAllTraslation()
    {
        try
        {
            Title = getTranslation.getTag("T_ReportsPreview");
        }
        catch (Exception ex) { Console.WriteLine(ex.Message); }
    }



    private async void getReport()
    {
        try
        {
            string deviceType = "mobile";
            // The token and report uuid go straight into the path, so report must already be set
            // by Shell navigation before OnAppearing runs; a null report throws here, the overlay is
            // hidden and the error only gets logged.
            string url = $"{_readServer.get("Reports")}/Home/Viewer/{eUserInformation.uuidToken}/{report.uuid}/{deviceType}";
            webViewReport.Source = url;
            // The loading overlay stays up for a fixed five seconds rather than until the web view
            // finishes, so a slower report appears after the overlay is gone and a faster one
            // stays hidden behind it.
            await Task.Delay(5000);
            UserDialogs.Instance.HideLoading();

        }
        catch (Exception ex){UserDialogs.Instance.HideLoading(); Console.WriteLine(ex.Message);}
    }
}
