/*
 * A page for writing a comment, optionally attaching a photo from the camera or gallery, and
 * posting both with the device's position to the comments endpoint of the server configured under
 * "Alert". A photo tap starts a background PNG/base64 encoding, kept in _photoEncoding, and loads
 * a preview from the same file. The save button checks for a comment and reads the location again.
 * saveFileToViewer then waits for the encoding and posts a JSON body built from the user token,
 * the viewer-alert configuration and the navigation-supplied attachment. Success navigates back
 * one level; failures hide the loader and show an alert.
 */
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.ViewModels;
using Monitor_Mobile.Services;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using SkiaSharp;

namespace Monitor_Mobile.MVVM.Views;

[QueryProperty(nameof(attachment), "attachment")]

public partial class attachmentAddView : ContentPage
{


	/// <summary>
	/// Filled from the "attachment" navigation query parameter; saveFileToViewer reads its uuid and
	/// description, so it must be set before saving or the save throws into its catch.
	/// </summary>
	private lGeneric _attachment;
	public lGeneric attachment
	{
		get => _attachment;
		set
		{
			if (Equals(_attachment, value)) return;
			_attachment = value;
			OnPropertyChanged(nameof(attachment));
		}
	}

	/// <summary>
	/// Server configuration reader; get("Alert") supplies the base address that the comments path
	/// is appended to.
	/// </summary>
	private configTableServerDB __readServer;

	private configTableServerDB _readServer
	{
		get => __readServer;
		set
		{
			if (Equals(__readServer, value)) return;
			__readServer = value;
			OnPropertyChanged(nameof(_readServer));
		}
    }
	/// <summary>
	/// Reader for the viewer-alert configuration; its get() result is stored in
	/// viewerAlertConfig_table on every save.
	/// </summary>
	private configTableViewerAlertConfig __tableViewverAlert;

	private configTableViewerAlertConfig _tableViewverAlert
	{
		get => __tableViewverAlert;
		set
		{
			if (Equals(__tableViewverAlert, value)) return;
			__tableViewverAlert = value;
			OnPropertyChanged(nameof(_tableViewverAlert));
		}
	}

	private viewerAlertConfig_table _viewerAlertConfig_table;

	private viewerAlertConfig_table viewerAlertConfig_table
	{
		get => _viewerAlertConfig_table;
		set
		{
			if (Equals(_viewerAlertConfig_table, value)) return;
			_viewerAlertConfig_table = value;
			OnPropertyChanged(nameof(viewerAlertConfig_table));
		}
	}

    /// <summary>
    /// Base64 of the last encoded photo as PNG. Null or empty means the comment is posted with an
    /// empty attachment list; a failed encoding resets it to null.
    /// </summary>
    private string _myimageBase64;
    private string myimageBase64
    {
        get => _myimageBase64;
        set
        {
            if (string.Equals(_myimageBase64, value, StringComparison.Ordinal)) return;
            _myimageBase64 = value;
            OnPropertyChanged(nameof(myimageBase64));
        }
    }

    /// <summary>
    /// Last position read by GetCurrentLocation, or null after a failed read; saving only proceeds
    /// when it is non-null.
    /// </summary>
    private Location _location;
    public Location location
    {
        get => _location;
        set
        {
            if (_location == value) return;
            _location = value;
            OnPropertyChanged(nameof(location));
        }
    }

    /// <summary>
    /// Replaced with a new source on each location read.
    /// </summary>
    CancellationTokenSource _cancelTokenSource;
    /// <summary>
    /// Starts completed, so a save with no photo picked does not wait.
    /// </summary>
    Task _photoEncoding = Task.CompletedTask;

    public attachmentAddView()
	{
		try
		{
			InitializeComponent();
			_readServer = new configTableServerDB();
			_tableViewverAlert = new configTableViewerAlertConfig();
			// Not awaited, so the constructor returns at once; passing true makes the method hide
			// the loader itself and alert on failure.
			_ = GetCurrentLocation(true);
            getAllTranslation();
        }
		catch(Exception ex)
		{
			Console.WriteLine(ex.Message);
			UserDialogs.Instance.HideLoading();
		}
	}
	private void getAllTranslation()
	{
		try
		{
            Title = getTranslation.getTag("T_AgregarAdjunto");
            LBtitleComment.Text = getTranslation.getTag("T_Comentario");
            LBcommentAndroid.PlaceholderText = getTranslation.getTag("T_IngreseComentario");
            LBcommentIOS.Placeholder = getTranslation.getTag("T_IngreseComentario");
            LBcamera.Text = getTranslation.getTag("T_TomarFoto");
            LBfile.Text = getTranslation.getTag("T_SeleccionarImagen");
            BTNsaveAttachment.Text = getTranslation.getTag("t11");
        }
		catch(Exception ex)
		{
			Console.WriteLine(ex.Message);
		}
	}
    /// <summary>
    /// dissableLoading true hides the loader on success and alerts on failure; false leaves the
    /// loader open for the caller to close.
    /// </summary>
    public async Task GetCurrentLocation(bool dissableLoading)
    {
        try
        {
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            // The request gives up after 10 seconds. A timeout or denied permission lands in the
            // catch, and the enable-location alert is shown.
            GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));
            _cancelTokenSource = new CancellationTokenSource();
            location = await Geolocation.Default.GetLocationAsync(request, _cancelTokenSource.Token);
            if (dissableLoading)
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            UserDialogs.Instance.HideLoading();
            // A failed read leaves no location, so saving does not post an earlier one; when saving
            // (false), BTNsaveAttachment_Clicked shows the alert for the missing location.
            location = null;
            if (dissableLoading)
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("T_ActivarUbicacion"), ("Ok"));
        }
    }
    private async void BTNsaveAttachment_Clicked(object sender, EventArgs e)
    {
        try
        {
            // Either platform entry counts, since only one is filled on a given device; null and
            // empty text both count as missing.
            if ((LBcommentAndroid.Text != string.Empty && LBcommentAndroid.Text != null) || (LBcommentIOS.Text != string.Empty && LBcommentIOS.Text != null))
            {
                // Location is read again right before posting so the comment carries a fresh
                // position. The loading dialog is left open (false) and is hidden later, in
                // saveFileToViewer on every path or in the branch below.
                await GetCurrentLocation(false);
                if (location != null)
                {
                    await saveFileToViewer();
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("T_ActivarUbicacion"), ("Ok"));
                }
            }
            else
            {
                Console.WriteLine("FALTA COMENTARIO");
                showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("T_IngreseComentario"), ("Ok"));
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    private async Task saveFileToViewer()
    {
        try
        {
            ApiService api = new ApiService();
            // The timestamp pieces are concatenated without zero padding, e.g. 14:05:09.007 gives
            // "14597" for horaFormateada.
            DateTime fechaActual = DateTime.Today;
            DateTime horaActual = DateTime.Now;
            var fecha = fechaActual.ToString("yy-MM-dd");
            var hora = horaActual.ToString("HH:mm:ss");
            string fechaFormateada = $"{fechaActual.Year}{fechaActual.Day}{fechaActual.Month}";
            string horaFormateada = $"{horaActual.Hour}{horaActual.Minute}{horaActual.Second}{horaActual.Millisecond}";
            string extension = ".png";
            string file;
            var commentRequest = new requestComment();
            var detail = new commentDetailActions();
            var nuevo = new eCommentDetail();
            // The comment text is taken from the entry that matches the running platform.
            nuevo.text = Microsoft.Maui.Devices.DeviceInfo.Current.Platform == DevicePlatform.Android? LBcommentAndroid.Text: LBcommentIOS.Text;
            nuevo.longitude = location.Longitude;
            nuevo.latitude = location.Latitude;
            nuevo.origin = "summary";
            var attachments = new List<eCommentDetailAttachment>();
            var attacth = new eCommentDetailAttachment();
            // The attachment name combines the date and time pieces; the extension is added
            // separately below.
            file = "iosImage_" + fechaFormateada + "_" + horaFormateada;

            // Waits for any pending photo encoding so myimageBase64 holds the finished image, not
            // a partly set value.
            await _photoEncoding;
            if (!string.IsNullOrEmpty(myimageBase64))
            {
                // The ".png" extension matches the PNG-encoded image bytes.
                attacth.extension = extension;
                attacth.file64 = myimageBase64;
                attacth.name = file + extension;
                attacth.fileName = file;
                attachments.Add(attacth);
            }

            // When no photo is ready, the list is empty and the comment is sent without
            // attachments.
            nuevo.attachments = attachments;
            detail.@new = nuevo;

            commentRequest.detail = detail;

            viewerAlertConfig_table = _tableViewverAlert.get();
            // The body carries the user token, the viewer-alert structure uuid, and the navigation
            // attachment's uuid and description, alongside the comment detail.
            JObject myJson = JObject.FromObject(new
            {
                uuidToken = eUserInformation.uuidToken,
                uuid = viewerAlertConfig_table.uuidStructureViewerAlert,
                attachmentUuid = attachment.uuid,
                relationUuid = attachment.description,
                detail = detail
            });


            string uri = _readServer.get("Alert") + "/comments.svc/comment";
            var result = await api.Post<JObject>(uri, myJson);

            // Request-level failure: the loader is closed, an alert is shown, and the request body
            // and result are sent to the log service.
            if(!result.IsSuccess)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), ("Ok"));
                serviceMonitorPlus.sendLogApiInformation(uri, Newtonsoft.Json.JsonConvert.SerializeObject(myJson), Newtonsoft.Json.JsonConvert.SerializeObject(result));
                return;
            }


            // A successful call can still report failure in its body; in that case the server's
            // own message is shown to the user.
            var response = Newtonsoft.Json.JsonConvert.DeserializeObject<responseNewComment>(result.Result);
            if (!response.success)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t12"), response.message, ("Ok"));
                serviceMonitorPlus.sendLogApiInformation(uri, Newtonsoft.Json.JsonConvert.SerializeObject(myJson), Newtonsoft.Json.JsonConvert.SerializeObject(result));
                return;
            }

            if (response.success)
            {
                // The loader is closed and a 100 ms wait runs before navigating back one level to
                // the previous page.
                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
                await Shell.Current.GoToAsync("..");
            }
        }
        catch (Exception ex)
        {
            // Any exception, such as a null attachment or configuration, ends here and closes the
            // loader left open by the caller.
            Console.WriteLine(ex.Message);
            UserDialogs.Instance.HideLoading();
        }

    }
    /// <summary>
    /// A null result from the camera means no photo, so the current image and encoding are kept.
    /// </summary>
    private async void BRcameraTap_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            var foto = await MediaPicker.CapturePhotoAsync();
            if (foto != null)
            {
                // Encoding and preview run concurrently; saving awaits _photoEncoding, so the
                // comment carries the picked image even if Save is tapped before encoding finishes.
                _photoEncoding = convertirFotoABase64(foto);
                
                convertirFoto(foto);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Decodes the photo with SkiaSharp, shrinks it only when it is large, then stores it as PNG
    /// base64 in myimageBase64.
    /// </summary>
    private async Task convertirFotoABase64(FileResult foto)
    {
        try
        {
            using var stream = await foto.OpenReadAsync();
            using var bitmap = SKBitmap.Decode(stream);

            using var correctedBitmap = EnsureCorrectOrientation(bitmap);

            int width = correctedBitmap.Width;
            int height = correctedBitmap.Height;

            Console.WriteLine($"ALTO: {height}");
            Console.WriteLine($"ANCHO: {width}");

            // Both dimensions must exceed their limits for a quarter-size scale. For example,
            // 3000x4000 becomes 750x1000, while 1600x1800 stays full size because its height is
            // not over 2000.
            if (width > 1500 && height > 2000)
            {
                width = correctedBitmap.Width / 4;
                height = correctedBitmap.Height / 4;

                Console.WriteLine($"ALTO REDUCIDO: {height}");
                Console.WriteLine($"ANCHO REDUCIDO: {width}");
            }
            // The whole source rectangle is drawn into the target size over a white background, so
            // the image is scaled, not cropped.
            using var resizedBitmap = new SKBitmap(width, height);
            using (var canvas = new SKCanvas(resizedBitmap))
            {
                canvas.Clear(SKColors.White);
                var destRect = new SKRect(0, 0, width, height);
                var srcRect = new SKRect(0, 0, correctedBitmap.Width, correctedBitmap.Height);
                canvas.DrawBitmap(correctedBitmap, srcRect, destRect);
            }

            using var outputStream = new MemoryStream();
            using var image = SKImage.FromBitmap(resizedBitmap);
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            data.SaveTo(outputStream);



            myimageBase64 = Convert.ToBase64String(outputStream.ToArray());
            Console.WriteLine("IMAGEN BASE64: " + myimageBase64);


        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            // Clearing the value makes a later save post no attachment rather than an older image.
            myimageBase64 = null;
            showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("T_SeleccionarImagen"), ("Ok"));
        }
    }

    /// <summary>
    /// Returns the bitmap it receives as is.
    /// </summary>
    private SKBitmap EnsureCorrectOrientation(SKBitmap bitmap)
    {
        return bitmap;
    }


    /// <summary>
    /// Loads the photo as a platform image; if it loads, the image is saved to memory and those
    /// bytes set both myimageBase64 and the preview.
    /// </summary>
    private async void downResize(FileResult foto)
    {
        try
        {
            Stream fotoStream = await foto.OpenReadAsync();



            var photo = Microsoft.Maui.Graphics.Platform.PlatformImage.FromStream(fotoStream);

            if(photo != null)
            {
                photo.Downsize(100, true);
                using (MemoryStream memory = new MemoryStream())
                {
                    photo.Save(memory);
                    myimageBase64 = Convert.ToBase64String(memory.ToArray());
                    Console.WriteLine("IMAGEN BASE64: " + myimageBase64);
                    imgAttachmenteFile.Source = ImageSource.FromStream(() => new MemoryStream(memory.ToArray()));
                }
            }


        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Sets only the on-screen preview; the image that is posted comes from convertirFotoABase64.
    /// </summary>
    private async void convertirFoto(FileResult foto)
    {
        
    
        try
        {
   
            using Stream fotoStream = await foto.OpenReadAsync();
            // The photo is copied fully into memory, so the preview keeps no dependence on the
            // picker's file stream.
            using (var stream = await foto.OpenReadAsync())
            using (var memoryStream = new MemoryStream())
            {
                // The preview factory returns a new stream over the photo's bytes each time it is
                // invoked, so the image can be loaded again.
                await stream.CopyToAsync(memoryStream);
                imgAttachmenteFile.Source = ImageSource.FromStream(() => new MemoryStream(memoryStream.ToArray()));

            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Same flow as the camera path, but the image is picked from the gallery.
    /// </summary>
    private async void BRgalleryTap_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            var foto = await MediaPicker.PickPhotoAsync();
            if (foto != null)
            {
                _photoEncoding = convertirFotoABase64(foto);
                convertirFoto(foto);
            }

        }
        catch(Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
}
