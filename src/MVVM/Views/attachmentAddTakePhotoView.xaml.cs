/*
 * Sets up the page's camera: once cameras are loaded, barcodeView gets the first camera, forced
 * autofocus and a stop-then-start restart on the main thread, while takePhoto replaces the page
 * content with a new CameraView.
 */
using Camera.MAUI;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Monitor_Mobile.MVVM.Views;

public partial class attachmentAddTakePhotoView : ContentPage
{
	public attachmentAddTakePhotoView()
	{
		InitializeComponent();
	}

    private async Task takePhoto()
    {
        try
        {
            CameraView cameraView = new CameraView();
            this.Content = cameraView;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private void cameraView_CamerasLoaded(object sender, EventArgs e)
    {
        // With an empty camera list nothing is selected or restarted.
        if (barcodeView.Cameras.Count > 0)
        {
            barcodeView.Camera = barcodeView.Cameras.First();

            //activate the camera auto focus option
            barcodeView.ForceAutoFocus();

            //restart the camera
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Awaiting the stop before the start keeps the two calls from overlapping.
                await barcodeView.StopCameraAsync();
                await barcodeView.StartCameraAsync();
            });
        }
    }
}
