/*
 * Shows one attachment passed in by Shell navigation and lets the user act on it. When the page
 * appears, the base64 content in iconAlert is decoded into a memory stream, and the attachment's
 * extension picks the preview: a file-type icon, the decoded picture, or a gallery placeholder.
 * The button handlers open the map app at the attachment's coordinates, write the decoded bytes to
 * a cache file and hand it to the system launcher, or reveal a full-screen image border.
 * attachmentDetail must be set before OnAppearing runs, since every handler reads it without a
 * null check.
 */
using Acr.UserDialogs;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;

namespace Monitor_Mobile.MVVM.Views;

[QueryProperty(nameof(attachmentDetail), nameof(attachmentDetail))]
public partial class attachmentPreviewDetailView : ContentPage
{
	public attachmentPreviewDetailView()
	{
		// InitializeComponent must run first, because getAllTranslation writes to LBtitleComment,
		// which exists only once the XAML is loaded.
		InitializeComponent();
		getAllTranslation();
    }

    private dtAttachment attachmentDetailValue;

    /// <summary>
    /// Filled in by the QueryProperty attribute from the navigation query parameter of the same
    /// name; the Equals guard raises PropertyChanged only on a real change.
    /// </summary>
    public dtAttachment attachmentDetail
    {
        get => attachmentDetailValue;
        set
        {
            if (Equals(attachmentDetailValue, value)) return;
            attachmentDetailValue = value;
            OnPropertyChanged();
        }
    }

    readonly PdfHelper _pdfHelper = new PdfHelper();

    private MemoryStream memoryStreamValue;

    /// <summary>
    /// Holds the decoded bytes of iconAlert, or null if decoding failed.
    /// </summary>
    private MemoryStream _memoryStream
    {
        get => memoryStreamValue;
        set
        {
            if (Equals(memoryStreamValue, value)) return;
            memoryStreamValue = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// overrides OnAppearing Event
    /// </summary>
    /// <returns>void</returns>
    protected override async void OnAppearing()
    {
        try
        {
            if (attachmentDetail.iconAlert != null)
            {
                // The button is shown first, and getImageFromMemoryStream hides it again for
                // pictures and unknown types, so it stays only for pdf, ppt, xls and doc icons.
                btnOpenFile.IsVisible = true;
                btnOpenFile.IsEnabled = true;

                _memoryStream = await convertStringToSoure(attachmentDetail.iconAlert);
                imgAttachmenteFile.Source = await getImageFromMemoryStream(_memoryStream);
            }
            else
            {
                // Without content there is nothing to open, so a 300 by 300 placeholder is shown
                // and the open button is hidden.
                imgAttachmenteFile.Source = ImageSource.FromFile("icon_250_gallerywhite");
                imgAttachmenteFile.HeightRequest = 300;
                imgAttachmenteFile.WidthRequest = 300;
                btnOpenFile.IsVisible = false;
                btnOpenFile.IsEnabled = false;
            }

            LBdescription.Text = attachmentDetail.description;
            await Task.Delay(100);
            UserDialogs.Instance.HideLoading();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    } 

    private async void ViewLocation_Clicked(object? sender, EventArgs e)
    {
        try
        {
            var location = new Microsoft.Maui.Devices.Sensors.Location(attachmentDetail.latitude, attachmentDetail.longitude);
            // Name is the label given to the location in the platform map app.
            var options = new MapLaunchOptions { Name = "App Monitor" };

            await Map.Default.OpenAsync(location, options);

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
         }
    }

    private void getAllTranslation()
    {
        try
        {
            Title = getTranslation.getTag("T_Detalle");
            LBtitleComment.Text = getTranslation.getTag("T_Comentario");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Convert imageString to MemoryStrean to view with decodeStream
    /// </summary>
    /// <param name="imageString">Base64 string of the image</param>
    /// <returns>MemoryStream</returns>
    private async Task<MemoryStream> convertStringToSoure(string imageString)
    {
        try
        {
            string imagenSinEncabezado;
            // A png or jpeg data URI prefix is stripped; any other string is decoded as it is.
            if (imageString.Contains("data:image/png;base64,"))
            {
                imagenSinEncabezado = imageString.Replace("data:image/png;base64,", "");
            }
            else if (imageString.Contains("data:image/jpeg;base64,"))
            {
                imagenSinEncabezado = imageString.Replace("data:image/jpeg;base64,", "");
            }
            else
            {
                imagenSinEncabezado = imageString;
            }
            // Throws on invalid base64, which the catch turns into a null result.
            byte[] imageBytes = Convert.FromBase64String(imagenSinEncabezado);
            return new MemoryStream(imageBytes);

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return null;
        }
    }


    /// <summary>
    /// Return Imasge from Memory Stream 
    /// </summary>
    /// <param name="imageDecodeStream">Image binary in MemoryStream</param>
    private async Task<ImageSource?> getImageFromMemoryStream(MemoryStream imageDecodeStream)
    {
        try
        {
            // The checks use substring matching in this order, so an extension such as "pptx" is
            // already caught by the "ppt" test.
            if (attachmentDetail.extension.Contains("pdf"))
            {
                return ImageSource.FromFile("icon_100_pdf");
            }
            else if (attachmentDetail.extension.Contains("ppt") || attachmentDetail.extension.Contains("pptm") || attachmentDetail.extension.Contains("pptx"))
            {
                return ImageSource.FromFile("icon_100_ppt");
            }
            else if (attachmentDetail.extension.Contains("xlxs") || attachmentDetail.extension.Contains("xls"))
            {
                return ImageSource.FromFile("icon_100_xls");
            }
            else if (attachmentDetail.extension.Contains("docx") || attachmentDetail.extension.Contains("doc"))
            {
                return ImageSource.FromFile("icon_100_word");
            }
            else if (attachmentDetail.extension.Contains("png") || attachmentDetail.extension.Contains("jpg") ||
                attachmentDetail.extension.Contains("jpeg") || attachmentDetail.extension.Contains("gif") || attachmentDetail.extension.Contains("svg"))
            {
                btnOpenFile.IsVisible = false;
                btnOpenFile.IsEnabled = false;
                imgAttachmenteFile.HeightRequest = 300;
                imgAttachmenteFile.WidthRequest = 300;
                // The factory builds a fresh copy of the bytes each time it runs, so every image
                // load reads its own stream from position zero.
                return ImageSource.FromStream(() => { return new MemoryStream(imageDecodeStream.ToArray()); });
            }
            // Any extension not matched above gets the placeholder image and no open button.
            btnOpenFile.IsVisible = false;
            btnOpenFile.IsEnabled = false;
            imgAttachmenteFile.HeightRequest = 300;
            imgAttachmenteFile.WidthRequest = 300;
            return ImageSource.FromFile("icon_250_gallerywhite");

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return null;
        }
    }


    /// <summary>
    /// Open a file externaly 
    /// </summary>
    private async void ViewFile_Clicked(object sender, EventArgs e)
    {
        try
        {
            // Convertir la cadena base64 a MemoryStream
            var memoryStream = _pdfHelper.ConvertBase64ToStream(attachmentDetail.iconAlert);

            // Guardar en un archivo de la caché
            string filePath = await _pdfHelper.SaveStreamToFileAsync(memoryStream, "MonitorMobileAttachment."+attachmentDetail.extension);
            await _pdfHelper.OpenPdfAsync(filePath);

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }

    }

    private void imgButtonExpand_Clicked(object sender, EventArgs e)
    {
        try
        {
            border_Image_full_screen.IsVisible = true;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
}

/// <summary>
/// Clase para convertir base64 a MemoryStream y abrir el archivo externamente 
/// </summary>
public class PdfHelper
{
    public MemoryStream ConvertBase64ToStream(string base64String)
    {
        // The string is decoded as given, and invalid base64 throws to the caller.
        byte[] bytes = Convert.FromBase64String(base64String);
        return new MemoryStream(bytes);
    }

    public async Task<string> SaveStreamToFileAsync(MemoryStream stream, string fileName)
    {
        string filePath = Path.Combine(FileSystem.CacheDirectory, fileName);
        // FileMode.Create truncates any existing file with this name before writing.
        using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
        {
            // MemoryStream.WriteTo copies the whole buffer whatever the stream's current position
            // is.
            stream.WriteTo(fileStream);
        }
        return filePath;
    }

    public async Task OpenPdfAsync(string filePath)
    {
        try
        {
            // Asks the operating system to open the file with its default app for the file type,
            // so any extension works here, not only pdf. If that fails, the error is logged and
            // not thrown.
            await Launcher.OpenAsync(new OpenFileRequest
            {
                File = new ReadOnlyFile(filePath)
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine("No se pudo abrir el archivo PDF: " + ex.Message);
        }


    }
} 
