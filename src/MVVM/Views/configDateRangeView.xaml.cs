/*
 * Lets the user edit the date filter kept in the table-viewer alert configuration: either a named
 * interval with a positive count, or a custom start and end date. The constructor shows a loading
 * dialog and sets defaults. The Loaded handler then reads the stored parameters and shows either
 * the interval field or the two date pickers. Saving checks the count, rebuilds the parameters
 * from the controls, writes them as JSON under the "dateParams" key and goes back. The two
 * DateChanged handlers keep the start date no later than the end date.
 */
using Acr.UserDialogs;
using DevExpress.Maui.Editors;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics.Platform;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Color = Microsoft.Maui.Graphics.Color;

namespace Monitor_Mobile.MVVM.Views;


public partial class configDateRangeView : ContentPage
{

    /// <summary>
    /// Backing fields for the two notifying properties below.
    /// </summary>
    private eDateParams _eDateParamsValue;
    private configTableViewerAlertConfig _tableViewverAlertValue;

    /// <summary>
    /// The setter raises a change notification only when the new value is not Equals to the current
    /// one, so assigning an equal value again raises nothing.
    /// </summary>
    private eDateParams _eDateParams { 
        get => _eDateParamsValue;
        set {
            if (Equals(_eDateParamsValue, value))
            {
                return;
            }
            _eDateParamsValue = value;
            OnPropertyChanged(nameof(_eDateParams));
        }
    }

    private configTableViewerAlertConfig _tableViewverAlert {
        get => _tableViewverAlertValue;
        set { 
            if (Equals(_tableViewverAlertValue, value))
            {
                return;
            }
            _tableViewverAlertValue = value;
            OnPropertyChanged(nameof(_tableViewverAlert));
        }
    }

    /// <summary>
    /// Taken once when the page is built; both pickers show this moment until stored custom dates
    /// replace it.
    /// </summary>
    readonly DateTime now = DateTime.Now;
    public configDateRangeView()
	{
        // The loading dialog is hidden at the end of getEdateParams, or in its catch if loading
        // throws.
        UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));

        InitializeComponent();
         
        // This config object is the one getEdateParams reads from and
        // updateDbLocalviewerAlertConfig writes to.
        _tableViewverAlert = new configTableViewerAlertConfig();

        dateStart.Date = now;
        dateEnd.Date = now;

        lbTitleDate.Text = getTranslation.getTag("T_intervalName");
        txtInterval.PlaceholderText = getTranslation.getTag("T_intervalValue");
        txtInterval.LabelText = getTranslation.getTag("T_intervalValue");

    }

    /// <summary>
    /// Runs after construction, so the controls already exist when stored values are applied.
    /// </summary>
    void ContentPage_Loaded(System.Object sender, System.EventArgs e)
    {
        try
        {
            getEdateParams();

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
     
    /// <summary>
    /// Copies the stored parameters into the controls. The pickers get the stored hour, minute and
    /// second, but saving keeps only the day of each.
    /// </summary>
    void getEdateParams() {
        try
        {
            _eDateParams = _tableViewverAlert.getDateParams();
             
            // The stored name is the translated label, as validateConfigUserView stores it and
            // alertsView reads it; the save and picker handlers compare against the same label.
            if (_eDateParams.intervalName == getTranslation.getTag("T_CustomDate"))
            {
                DateTime sDate = new(_eDateParams.startDate.year, _eDateParams.startDate.month, _eDateParams.startDate.day, _eDateParams.startDate.hour, _eDateParams.startDate.minute, _eDateParams.startDate.second);
                dateStart.Date = sDate;
                // Start may not pass the stored start, and end may not go before it, matching the
                // limits the DateChanged handlers set.
                dateStart.MaxDate = sDate;
                DateTime eDate = new(_eDateParams.endDate.year, _eDateParams.endDate.month, _eDateParams.endDate.day, _eDateParams.endDate.hour, _eDateParams.endDate.minute, _eDateParams.endDate.second);
                dateEnd.Date = eDate;
                dateEnd.MinDate = sDate;

                txtInterval.IsVisible = false;
                dateStart.IsVisible = true;
                dateEnd.IsVisible = true;
            }
            else
            {
                txtInterval.IsVisible = true;
                txtInterval.Value = _eDateParams.intervalValue;

                dateStart.IsVisible = false;
                dateEnd.IsVisible = false;
            }

            lbDate.Text = _eDateParams.intervalName;
            // This runs in both branches. In custom mode it copies the stored interval, which
            // saving stores as 0.
            txtInterval.Value = _eDateParams.intervalValue;

            // Closes the loading dialog the constructor opened.
            UserDialogs.Instance.HideLoading();
        }
        catch (Exception ex)
        {
            UserDialogs.Instance.HideLoading();
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Save handler. It builds a new parameter set from the controls, stores it, then leaves the
    /// page.
    /// </summary>
    async void itemGuardar_Clicked(System.Object sender, System.EventArgs e)
    {
        try
        {
            // Only named intervals need a count. A custom range skips this check, so its hidden
            // interval field may hold any value.
            if (lbDate.Text != getTranslation.getTag("T_CustomDate"))
            {
                // A count of zero or less shows an error alert and returns before anything is
                // stored.
                if ((int)txtInterval.Value <= 0)
                {
                    showAlert.Alert(
                        getTranslation.getTag("t12"),
                        getTranslation.getTag("T_intervalValueError"),
                        "Ok"
                    );
                    return;
                }
            }

            await Task.Run(() => {

                DateTime sDate = (DateTime)dateStart.Date;
                DateTime eDate = (DateTime)dateEnd.Date;

                int interval = (int)txtInterval.Value;
                 
                if (lbDate.Text == getTranslation.getTag("T_CustomDate"))
                {
                    interval = 0;
                }
                // Start is set to 00:00:00 and end to 23:59:59 of the chosen days, so picking the
                // same day for both covers that whole day. In named-interval mode the hidden
                // pickers' days are still stored.
                _eDateParams = new eDateParams
                {
                    intervalName = lbDate.Text,
                    intervalValue = interval,
                    startDate = new() {
                        year = sDate.Year,
                        month = sDate.Month,
                        day = sDate.Day,
                        hour = 0,
                        minute = 0,
                        second = 0
                    },
                    endDate = new() {
                        year = eDate.Year,
                        month = eDate.Month,
                        day = eDate.Day,
                        hour = 23,
                        minute = 59,
                        second = 59
                    },
                };

                
            });

            // The store finishes before the page goes back one level in the Shell stack, without
            // animation.
            await updateDbLocalviewerAlertConfig(_eDateParams);
             
            await Shell.Current.GoToAsync("..", false);

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }

    }

    /// <summary>
    /// Serializes the parameters with Json.NET and puts the string under the "dateParams" key of
    /// the config object. Any failure is only logged, so the save handler still navigates back.
    /// </summary>
    async Task updateDbLocalviewerAlertConfig(eDateParams eDateParams) {
        try
        {
            _tableViewverAlert.put("dateParams", JsonConvert.SerializeObject(eDateParams));
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
     
    /// <summary>
    /// Offers the four translated interval names. The chosen label goes into lbDate.Text, and the
    /// load and save code compare that text with the custom-date label to pick the mode.
    /// </summary>
    async void brDate_Tapped(System.Object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    {
        try
        {

            string resultad = await UserDialogs.Instance.ActionSheetAsync(getTranslation.getTag("T_intervalName"), "cancel", "", null, new string[] { getTranslation.getTag("T_perDay"), getTranslation.getTag("T_perMonth"), getTranslation.getTag("T_perYear"), getTranslation.getTag("T_CustomDate") });
            // The sheet's cancel text is the literal "cancel", so that choice leaves the label and
            // the visible controls unchanged.
            if (resultad != "cancel")
            {
                lbDate.Text = resultad;

                if (resultad == getTranslation.getTag("T_CustomDate"))
                {
                    txtInterval.IsVisible = false;
                    dateStart.IsVisible = true;
                    dateEnd.IsVisible = true;
                }
                else
                {
                    txtInterval.IsVisible = true;
                    dateStart.IsVisible = false;
                    dateEnd.IsVisible = false;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    void dateStart_DateChanged(System.Object sender, System.EventArgs e)
    {
        try
        {
            // Each picker bounds the other: changing start moves the earliest end to it.
            DateTime sDate = (DateTime)dateStart.Date;
            //Validar el rango de la fecha final respecto a la inicial
            dateEnd.MinDate = sDate;
        }
        catch (Exception ex)
        {
            Console.WriteLine("FALLO EL CAMBIO DE FECHA INICIAL " + ex.Message);
        }
    }

    /// <summary>
    /// Counterpart of dateStart_DateChanged: the latest allowed start follows the chosen end.
    /// </summary>
    void dateEnd_DateChanged(System.Object sender, System.EventArgs e)
    {
        try
        {
            DateTime eDate = (DateTime)dateEnd.Date;
            //Validar el rango de la fecha inicial respecto a la final
            dateStart.MaxDate = eDate;
        }
        catch (Exception ex)
        {

            Console.WriteLine("FALLO EL CAMBIO DE FECHA FINAL " + ex.Message);
        }
    }

}
