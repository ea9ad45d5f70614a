/*
 * A camera page that scans a QR code, shows translated prompt text, and hands the first decoded
 * text to a qrViewModel, which is also the page's binding context. Once the cameras load, the
 * first one is chosen and the preview restarted. On the first detection, scanning is disabled, a
 * loading dialog is shown, the camera is stopped, the page navigates back, and then readBarCode
 * runs with the text.
 */
using Acr.UserDialogs;
using Camera.MAUI;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.ViewModels;

namespace Monitor_Mobile.MVVM.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class qrScanView : ContentPage
{
    private qrViewModel _qrViewModel;
    public qrViewModel qrViewModel
    {
        get => _qrViewModel;
        set
        {
            if (_qrViewModel == value)
                return;

            _qrViewModel = value;
            OnPropertyChanged(nameof(qrViewModel));
        }
    }
    private int _count;
    public int count
    {
        get => _count;
        set
        {
            if (_count == value)
                return;

            _count = value;
            OnPropertyChanged(nameof(count));
        }
    }

    public qrScanView()
	{
        try
        {
            InitializeComponent();
            // Zero means no code has been handled yet; the detection handler sets it to one and
            // nothing resets it.
            count = 0;
            qrViewModel = new qrViewModel();

            ResultLabel.Text=getTranslation.getTag("T_AbreQRenPc");
            this.Title = getTranslation.getTag("T_ConfigQR_title");

            this.BindingContext = qrViewModel;
        }
        catch (Exception er)
        {
            // Failures are only logged, so the page may show with no binding context.
            Console.WriteLine(er.Message);
        }
    }

    private void TorchButton_Clicked(object sender, EventArgs e)
    {
        barcodeView.TorchEnabled=!barcodeView.TorchEnabled;
    }

    private async void cameraView_BarcodeDetected(object sender, ZXingHelper.BarcodeEventArgs args)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // Detections can fire repeatedly, and this check runs on the main thread. So only the
            // first result reaches readBarCode, and later ones are ignored for the life of the
            // page.
            if (count == 0)
            {
                count = 1;
                barcodeView.IsEnabled = false;
                UserDialogs.Instance.ShowLoading(getTranslation.getTag("T_ValidandoQR"));
                await barcodeView.StopCameraAsync();
                // Navigation happens before readBarCode, so validation runs after this page has
                // been left.
                await Shell.Current.GoToAsync("..");
                await qrViewModel.readBarCode(args.Result[0].Text);
                Console.WriteLine(args.Result[0].Text ?? "");
            }
        });
    }

    private void cameraView_CamerasLoaded(object sender, EventArgs e)
    {
        // With no cameras, nothing is selected or started.
        if(barcodeView.Cameras.Count>0)
        {
            barcodeView.Camera = barcodeView.Cameras.First();
            barcodeView.ForceAutoFocus();

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Stopping and then starting restarts the preview on the camera just selected.
                await barcodeView.StopCameraAsync();
                await barcodeView.StartCameraAsync();
            });
        }
    }
}
