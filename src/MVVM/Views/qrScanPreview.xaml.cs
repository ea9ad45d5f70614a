/*
 * Sets the page's visible text from translation tags when it is built, and on initScan awaits
 * serviceMonitorPlus.getLastestVersion(0), then opens the "qrScanView" route and hides the loading
 * dialog; exceptions from either step go to the console.
 */
using Monitor_Mobile.MVVM.ViewModels;
using Monitor_Mobile.MVVM.Models;
using Newtonsoft.Json;

namespace Monitor_Mobile.MVVM.Views;
 
public partial class qrScanPreview : ContentPage
{
    public qrScanPreview()
    {
        InitializeComponent();
        // Must follow InitializeComponent, which creates the labels and button assigned here.
        getAllTraslation();
    }

    /// <summary>
    /// Esta funcion pasar los textos de la pantalla por su traduccion
    /// </summary>
    private void getAllTraslation()
    {
        try {

            LBtitle.Text = getTranslation.getTag("T_ConfigQR_title");
            LBdescription.Text = getTranslation.getTag("T_ConfigQR_desc");
            BTNscan.Text = getTranslation.getTag("T_ConfigQR_btnStart");
            Title = getTranslation.getTag("T_ConfigQR");
        }
        catch (Exception ex) {

            // A throw at any assignment skips the ones after it.
            Console.WriteLine(ex.Message);
        }

    }

    /// <summary>
    /// Click para iniciar el scaneo del codigo QR
    /// </summary>
    private async void initScan(object sender, EventArgs e)
    {
        try {
            
            // Awaited first, so navigation starts only after it completes; if it throws,
            // navigation is skipped.
            await serviceMonitorPlus.getLastestVersion(0);
                 
            string ruta = "qrScanView";
            await Shell.Current.GoToAsync(ruta, false);
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();


        }catch (Exception ex) {

            Console.WriteLine("No se pudo navegar hacia la pagina de scan QR " + ex.Message);
        }

    }

}
