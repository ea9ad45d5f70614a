using AndroidHost;
using Microsoft.Maui.Controls;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.Views;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace Monitor_Mobile.Tests;

public class AttachmentTests
{
    /// <summary>Signed in as ana, the first alert's "Adjunto": its group 4111 1111 1111 1111, alert TX-5002 at Viajes Sol.</summary>
    static async Task<string> OpenAttachments(Phone phone)
    {
        await phone.SignIn("ana@norte", "ana-2024");
        return await phone.Run("row 1", "row 1", "tap BRlbAdjuntoTitle");
    }

    /// <summary>
    /// Goes through getTranslation so the check follows the app's current language, and matches the
    /// text as it appears after "| " on screen.
    /// </summary>
    static void Told(string screen, string tag) => Assert.Contains("| " + getTranslation.getTag(tag), screen);

    [Fact]
    public async Task ColumnsShowTheAlertsValues()
    {
        using var phone = new Phone();
        string screen = await OpenAttachments(phone);
        Assert.Contains("1. Tarjeta | 4111 1111 1111 1111", screen);
        Assert.Contains("2. Comercio | Viajes Sol", screen);
    }

    [Fact]
    public async Task CommentsOfAValueShowOwnerTextDateTimeAndFileIcon()
    {
        using var phone = new Phone();
        await OpenAttachments(phone);
        string screen = await phone.Run("row 2");
        Assert.Contains("1. Factura del comercio | Subido por: Luis Méndez", screen);
        var row = phone.OnUi(() => ((attachmentDetailView)phone.Device.CurrentPage).attachmentList.Single());
        // Date and time parts carry no leading zeros, and a PDF attachment gets the pdf icon.
        Assert.Equal(("5/3/25", "9:5:7", "icon_100_pdf"), (row.dateTransaction, row.hourTransaction, ((FileImageSource)row.attachmentFile).File));
    }

    [Fact]
    public async Task PreviewOpensTheDocumentFromTheCacheAndTheLocationOnTheMap()
    {
        using var phone = new Phone();
        await OpenAttachments(phone);
        Assert.Contains("Factura del comercio", await phone.Run("row 2", "row 1"));
        // Cuts off the "[launcher] " prefix, 11 characters, leaving the path of the opened file.
        string opened = (await phone.Run("tap btnOpenFile")).Split('\n').Single(l => l.StartsWith("[launcher] "))[11..];
        // The document is written to the app's cache folder and keeps its .pdf extension.
        Assert.Equal((Path.Combine(phone.DataDir, "cache"), ".pdf"), (Path.GetDirectoryName(opened), Path.GetExtension(opened)));
        Assert.Equal("%PDF-1.0\n%%EOF\n", File.ReadAllText(opened));
        Assert.Contains("[map] 14.6349,-90.5069 App Monitor", await phone.Run("tap Mapa"));
    }

    [Fact]
    public async Task NewCommentCarriesThePhotoOnWhiteAsPngAndTheLocation()
    {
        using var phone = new Phone(setup: o => o.Location = "14.6,-90.5");
        string dcim = Directory.CreateDirectory(Path.Combine(phone.DataDir, "DCIM")).FullName;
        using (var photo = new SKBitmap(3, 2))
        {
            // A 3x2 image that is transparent except for one red pixel, so the upload shows what
            // became of the transparent pixels.
            photo.Erase(SKColors.Transparent);
            photo.SetPixel(0, 0, SKColors.Red);
            File.WriteAllBytes(Path.Combine(dcim, "photo.png"), photo.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        }
        await OpenAttachments(phone);
        string screen = await phone.Run("row 2", "tap AddAttachment", "tap LBcamera", "type LBcommentAndroid Ticket de compra", "tap BTNsaveAttachment");
        Assert.Contains("1. Ticket de compra | Subido por: Ana Torres", screen);
        Assert.Contains("2. Factura del comercio", screen);

        var sent = phone.Backend.Snapshot()["comments"].Single(c => (string)c["key"] == "STR-CARD|H-MER|Viajes Sol")["list"][0];
        Assert.Equal((14.6, -90.5), ((double)sent["latitude"], (double)sent["longitude"]));
        byte[] png = Convert.FromBase64String((string)sent["attachments"].Single()["file64"]);
        using var got = SKBitmap.Decode(png);
        // The file must begin with the PNG signature, keep its size and red pixel, and have its
        // transparent corner turned white.
        Assert.Equal(("\x89PNG", 3, 2, SKColors.Red, SKColors.White),
            (System.Text.Encoding.Latin1.GetString(png, 0, 4), got.Width, got.Height, got.GetPixel(0, 0), got.GetPixel(2, 1)));

        // A photo comment has no open-file button; its image comes from a stream.
        Assert.DoesNotContain("btnOpenFile", await phone.Run("row 1"));
        Assert.IsType<StreamImageSource>(phone.OnUi(() => phone.Device.CurrentPage.FindByName<Image>("imgAttachmenteFile").Source));
        Assert.Contains("\n[image stream]", await phone.Run("tap imgButtonExpand")); // the photo over the whole page
    }

    [Fact]
    public async Task LocationTurnedOffBeforeSavingPostsNoCommentWithTheEarlierLocation()
    {
        DeviceOptions device = null;
        // The options are kept so the location can be turned off after the page has read it.
        using var phone = new Phone(setup: o => (device = o).Location = "14.6,-90.5");
        await OpenAttachments(phone);
        await phone.Run("row 2", "tap AddAttachment", "type LBcommentAndroid Sin señal");
        device.Location = "off"; // after the page read the location
        string screen = await phone.Run("tap BTNsaveAttachment");
        Told(screen, "T_ActivarUbicacion");
        // One dialog only, and the comment list still holds just its single earlier entry.
        Assert.Single(screen.Split('\n'), l => l.StartsWith("+-- dialog"));
        Assert.Single(phone.Backend.Snapshot()["comments"].Single(c => (string)c["key"] == "STR-CARD|H-MER|Viajes Sol")["list"]);
    }

    [Fact]
    public async Task NoCommentsNoTextNoLocationOrNoColumnsAreToldToTheUser()
    {
        using var phone = new Phone();
        await OpenAttachments(phone);
        Told(await phone.Run("row 1"), "T_NoAdjuntos");
        Told(await phone.Run("answer Ok", "tap AddAttachment", "tap BTNsaveAttachment"), "T_IngreseComentario");
        string screen = await phone.Run("answer Ok", "type LBcommentAndroid Sin ubicación", "tap BTNsaveAttachment");
        Told(screen, "T_ActivarUbicacion");
        Assert.EndsWith("[loading] done", screen); // the spinner is not left up behind the alert
        Assert.Single(phone.Backend.Snapshot()["comments"]);

        await phone.Run("answer Ok", "back", "answer Ok");
        // The app only sees the emptied columns once the page reloads on "back".
        phone.Backend.Data["structures"][0]["attachmentColumns"] = new JArray();
        screen = await phone.Run("back");
        Told(screen, "T_noColumnaAdjunto");
        Assert.Contains("list cvAttachment: (empty)", screen);
    }
}
