/*
 * Shows the alert viewer's filters and opens a picker page for each one. Each time the page
 * appears, it fills its titles with translated tags and its labels with the format, record, queue
 * and date values read from configTableViewerAlertConfig. Tapping a filter row navigates through
 * Shell and passes the value stored for that filter. The user list and the nodes button hand off
 * to configViewModel, which holds the account popup commands and fetches the nodes. Every handler
 * writes its exceptions to the console and goes on, so a failed read or navigation leaves the page
 * as it was.
 */
using DevExpress.Maui.CollectionView;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.ViewModels;

namespace Monitor_Mobile.MVVM.Views;

/// <summary>
/// The viewer filters stored in viewerAlertConfig_table, each opening its picker, and the account
/// popup and node switch of configViewModel.
/// </summary>
public partial class configView : ContentPage
{
    configViewModel _viewModel;
    configTableViewerAlertConfig _tableViewverAlert;

    public configView()
    {
        InitializeComponent();
        // One configViewModel instance is both the binding source and the target of the commands
        // and the GetNodes call in the handlers below.
        BindingContext = _viewModel = new configViewModel();
        _tableViewverAlert = new configTableViewerAlertConfig();
    }

    void ContentPage_Appearing(object sender, EventArgs e)
    {
        try
        {
            // The pickers write to the local store and go back, so every appearance reads it again.
            Title = getTranslation.getTag("T_ConfigQR");
            lbTitleBuzon.Text = getTranslation.getTag("T_Buzon");
            lbTitleRegistro.Text = getTranslation.getTag("T_Registro");
            lbTitleCola.Text = getTranslation.getTag("T_Cola");
            lbTitleFecha.Text = getTranslation.getTag("T_intervalName");
            btnUsuarios.Text = getTranslation.getTag("T_ListadoDeUsuarios");
            btnNodos.Text = getTranslation.getTag("T_ListadoDeNodos");

            var conf = _tableViewverAlert.get();
            var dateParams = _tableViewverAlert.getDateParams();
            lbBuzon.Text = conf.nameStructureViewerAlert;
            lbRegistro.Text = conf.nameEvent;
            lbCola.Text = conf.keyFilterName;
            // The interval name is compared with the custom-date tag in the current language, so a
            // name stored in another language falls to the second form. A custom range prints
            // zero-padded days and months, e.g. day 3 of month 7 shows as 03/07 before the year.
            // Any other interval prints as name and value, e.g. name N with value 7 gives "N: 7".
            lbFecha.Text = dateParams.intervalName == getTranslation.getTag("T_CustomDate")
                ? $"{dateParams.startDate.day:00}/{dateParams.startDate.month:00}/{dateParams.startDate.year} - {dateParams.endDate.day:00}/{dateParams.endDate.month:00}/{dateParams.endDate.year}"
                : $"{dateParams.intervalName}: {dateParams.intervalValue}";
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    async void brBuzon_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            // The selection is read from the store when the row is tapped, not from the label
            // text, so the picker gets the stored uuid even if the label is stale.
            await Shell.Current.GoToAsync("configFormatView", false, new Dictionary<string, object> { { "_uuidFormatSelect", _tableViewverAlert.get().uuidStructureViewerAlert } });
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    async void brRegistro_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync("configRecordView", false, new Dictionary<string, object> { { "_uuidEvent", _tableViewverAlert.get().uuidEvent } });
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    async void brCola_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync("configQueueView", false, new Dictionary<string, object> { { "_keyFilterValue", _tableViewverAlert.get().keyFilterValue } });
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    async void brFecha_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            // Unlike the other three pickers, this one gets no current value as a parameter.
            await Shell.Current.GoToAsync("configDateRangeView", false);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    void cvUsuarios_Tap(object sender, CollectionViewGestureEventArgs e)
    {
        // The popup is closed before the tapped list item is handed to EnterCredentialCommand.
        _viewModel.ClosechangeModuleOrUserCommand.Execute(null);
        _viewModel.EnterCredentialCommand.Execute(e.Item);
    }

    async void btnNodos_Clicked(object sender, EventArgs e)
    {
        try
        {
            // GetNodes has shown its alert when it returns null.
            var nodos = await _viewModel.GetNodes();
            if (nodos != null)
            {
                // The node list goes with the list type "Nodos" to the same page name that serves
                // both nodes and users.
                await Shell.Current.GoToAsync("NodeAndUsersView", false, new Dictionary<string, object> { { "tipoLista", "Nodos" }, { "listadoDeNodos", nodos } });
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
}
