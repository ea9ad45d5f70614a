/*
 * Shows the comments and attachments that belong to an alert item passed in through Shell
 * navigation. Each time the page appears, it reads the alert viewer config and the server address
 * from local config tables. It then posts the user token, the viewer structure id, and the item's
 * uuid and description to the comment read endpoint, and maps each returned comment into a
 * dtAttachment row bound to a DevExpress collection view. Tapping a row opens a preview page with
 * that row, and the add button opens an add page with the same item. In getAttachments, a loading
 * dialog wraps the request and is hidden on every exit path.
 */
using Acr.UserDialogs;
using DevExpress.Maui.CollectionView;
using Microsoft.Maui.Controls;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.ViewModels;
using Monitor_Mobile.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;


using System.Security.Cryptography;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Text;

namespace Monitor_Mobile.MVVM.Views;

[QueryProperty(nameof(attachment), "attachment")]
public partial class attachmentDetailView : ContentPage
{
    /// <summary>
    /// Set from the "attachment" query parameter. Its uuid and description key the comment request,
    /// and the description also becomes the page title.
    /// </summary>
    lGeneric _attachment;
    public lGeneric attachment
    {
        get => _attachment;
        set
        {
            if (Equals(_attachment, value))
                return;
            _attachment = value;
            OnPropertyChanged(nameof(attachment));
        }
    }

    /// <summary>
    /// Config table reader whose get("Alert") supplies the base URL for the comment endpoint.
    /// </summary>
    configTableServerDB __readServer;
    private configTableServerDB _readServer
    {
        get => __readServer;
        set
        {
            if (Equals(__readServer, value))
                return;
            __readServer = value;
            OnPropertyChanged(nameof(_readServer));
        }
    }

    /// <summary>
    /// Config table reader whose get() returns the row that provides uuidStructureViewerAlert.
    /// </summary>
    configTableViewerAlertConfig __tableViewverAlert;
    private configTableViewerAlertConfig _tableViewverAlert
    {
        get => __tableViewverAlert;
        set
        {
            if (Equals(__tableViewverAlert, value))
                return;
            __tableViewverAlert = value;
            OnPropertyChanged(nameof(_tableViewverAlert));
        }
    }

    /// <summary>
    /// Holds the row read from the viewer alert config on each load.
    /// </summary>
    viewerAlertConfig_table _viewerAlertConfig_table;
    private viewerAlertConfig_table viewerAlertConfig_table
    {
        get => _viewerAlertConfig_table;
        set
        {
            if (Equals(_viewerAlertConfig_table, value))
                return;
            _viewerAlertConfig_table = value;
            OnPropertyChanged(nameof(viewerAlertConfig_table));
        }
    }

    /// <summary>
    /// The same list instance is cleared and refilled on every load, and List raises no change
    /// events. For that reason the view's ItemsSource is set to null before being assigned this
    /// list again.
    /// </summary>
    List<dtAttachment> _attachmentList = new List<dtAttachment>();
    public List<dtAttachment> attachmentList
    {
        get => _attachmentList;
        set
        {
            if (Equals(_attachmentList, value))
                return;
            _attachmentList = value;
            OnPropertyChanged(nameof(attachmentList));
        }
    }

    /// <summary>
    /// Creates both config readers before OnAppearing and getAttachments use them.
    /// </summary>
    public attachmentDetailView()
    {

        InitializeComponent();
        _readServer = new configTableServerDB();
        _tableViewverAlert = new configTableViewerAlertConfig();

    }

    /// <summary>
    /// Clears the selection so that picking the same row again still raises a selection change.
    /// Reloads on every appearance, so returning from the add page shows new comments. If no
    /// attachment was passed, reading its description throws, and the exception is only logged.
    /// </summary>
    protected override async void OnAppearing()
    {
        try
        {
            cvAttachmentDetail.SelectedItem = null;
            this.Title = attachment.description;
            await getAttachments();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Hands the current item to the add page under the same "attachment" key that this page
    /// receives it with.
    /// </summary>
    private async void AddAttachment_Clicked(object sender, EventArgs e)
    {
        try
        {

            var parameters = new Dictionary<string, object>
            {
                {"attachment", attachment }
            };

            string route = $"alertsDetailView/alertsDetailPluginsView/attachmentView/attachmentDetailView/attachmentAddView";
            await Shell.Current.GoToAsync(route, false, parameters);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Loads the comments in three steps: read the config, post the request, then either report a
    /// failure or rebuild attachmentList and rebind the view.
    /// </summary>
    private async Task getAttachments()
    {
        try
        {
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));

            ApiService _apiService = new ApiService();
            viewerAlertConfig_table = _tableViewverAlert.get();


            var jsonObject = new JObject
            {
                new JProperty("uuidToken", eUserInformation.uuidToken),
                new JProperty("uuidStructureViewerAlert", viewerAlertConfig_table.uuidStructureViewerAlert),
                new JProperty("dataIndexHashColumn", attachment.uuid),
                new JProperty("keyValueComment",  attachment.description),
            };

            var url = _readServer.get("Alert") + "/comments.svc/comment/read";
            var response = await _apiService.Post(url,
                                                         jsonObject);

            // Transport-level failure. Hides the dialog, shows a generic error, and logs the URL,
            // request and response.
            if (!response.IsSuccess)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t13"),
                                     getTranslation.getTag("t21"),
                                     "Ok");
                serviceMonitorPlus.sendLogApiInformation(url, JsonConvert.SerializeObject(jsonObject), JsonConvert.SerializeObject(response));
                return;
            }

            var requestResult = JsonConvert.DeserializeObject<responseGetComments>(response.Result);

            // The server answered but reported failure. The view is emptied and the server's own
            // message is shown.
            if (!requestResult.success)
            {
                cvAttachmentDetail.ItemsSource = null;
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t12"),
                                 requestResult.message,
                                 "Ok");
                serviceMonitorPlus.sendLogApiInformation(url, JsonConvert.SerializeObject(jsonObject), JsonConvert.SerializeObject(response));
                return;
            }

            // Cleared before refilling, otherwise rows would pile up across appearances because
            // the list is kept between loads.
            attachmentList.Clear();

            if (requestResult.valid.Count > 0)
            {
                foreach (var itmComments in requestResult.valid)
                {
                    var attachmentItem = new dtAttachment();
                    attachmentItem.name = itmComments.ownerName;
                    attachmentItem.description = itmComments.text;
                    attachmentItem.userPhoto = itmComments.ownerAvatar;

                    // Each attachment overwrites the previous one, so a row ends up with the
                    // file64 and extension of the comment's last attachment.
                    if (itmComments.attachments != null && itmComments.attachments.Count() > 0)
                    {
                        foreach (var item in itmComments.attachments)
                        {
                            attachmentItem.iconAlert = item.file64;
                            attachmentItem.extension = item.extension;
                        }
                    }

                    attachmentItem.latitude = itmComments.latitude;
                    attachmentItem.longitude = itmComments.longitude;
                    // No zero padding is applied: day 5 and month 3 give "5/3/" followed by the
                    // year's third and fourth characters. Substring(2, 2) throws on a year shorter
                    // than four digits, which the outer catch logs.
                    attachmentItem.dateTransaction = itmComments.validityStart.day.ToString() + "/" + itmComments.validityStart.month.ToString() + "/" + itmComments.validityStart.year.ToString().Substring(2, 2);
                    // Also unpadded, so hour 9, minute 5 and second 7 give "9:5:7".
                    attachmentItem.hourTransaction = itmComments.validityStart.hour.ToString() + ":" + itmComments.validityStart.minute.ToString() + ":" + itmComments.validityStart.second.ToString();
                    // A null extension is passed as empty, which matches no branch and yields a
                    // null icon.
                    attachmentItem.attachmentFile = await convertStringToImageSoureOrFile(attachmentItem.extension != null ? attachmentItem.extension : string.Empty);
                    attachmentList.Add(attachmentItem);
                }

                // Nulling first forces the view to rebind, because the list object is the same
                // instance as on earlier loads.
                cvAttachmentDetail.ItemsSource = null;
                cvAttachmentDetail.ItemsSource = attachmentList;
                await Task.Delay(100);
            }
            else
            {
                // Without a return, execution falls through to the HideLoading call below.
                cvAttachmentDetail.ItemsSource = null;
                showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("T_NoAdjuntos"), "Ok");
            }



            UserDialogs.Instance.HideLoading();

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);

            UserDialogs.Instance.HideLoading();
        }
    }

    /// <summary>
    /// Picks a bundled icon by case-sensitive substring tests, where the first matching branch
    /// wins. For example, "pptx" matches via "ppt", "xlsx" via "xls" and "docx" via "doc", while
    /// "PDF" or an unknown extension returns null.
    /// </summary>
    private async Task<ImageSource> convertStringToImageSoureOrFile(string extension)
    {
        try
        {

            if (extension.Contains("pdf"))
            {
                return ImageSource.FromFile("icon_100_pdf");
            }
            else if (extension.Contains("ppt") || extension.Contains("pptm") || extension.Contains("pptx"))
            {
                return ImageSource.FromFile("icon_100_ppt");
            }
            else if (extension.Contains("xlxs") || extension.Contains("xls"))
            {
                return ImageSource.FromFile("icon_100_xls");
            }
            else if (extension.Contains("docx") || extension.Contains("doc"))
            {
                return ImageSource.FromFile("icon_100_word");
            }
            else if (extension.Contains("png") || extension.Contains("jpg") || extension.Contains("jpeg") || extension.Contains("gif") || extension.Contains("svg"))
            {
                return ImageSource.FromFile("icon_100_image");
            }

            return null;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);

            return null;
        }
    }

    /// <summary>
    /// Strips a PNG or JPEG data-URL prefix if present and decodes the rest as Base64. Invalid
    /// Base64 throws FormatException, which is logged and returns null.
    /// </summary>
    private async Task<ImageSource> convertStringToImageSoure(string imageString)
    {
        try
        {
            try
            {



                string request;
                if (imageString.Contains("data:image/png;base64,"))
                {
                    request = imageString.Replace("data:image/png;base64,", "");
                }
                else if (imageString.Contains("data:image/jpeg;base64,"))
                {
                    request = imageString.Replace("data:image/jpeg;base64,", "");
                }
                else
                {
                    request = imageString;
                }

                byte[] imageAsBytes = Convert.FromBase64String(request);

                var imageDecodeStream = new MemoryStream(imageAsBytes);

                // The factory returns a fresh copy of the bytes on each call, so the source can be
                // read more than once without sharing a consumed stream.
                return ImageSource.FromStream(() => { return new MemoryStream(imageDecodeStream.ToArray()); });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

                return null;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);

            return null;
        }
    }

    /// <summary>
    /// Navigates to the preview page without passing the selected row. OnAppearing clears the
    /// selection so this fires again when the page is revisited.
    /// </summary>
    private async void cvAttachmentDetail_SelectionChanged(object sender, CollectionViewSelectionChangedEventArgs e)
    {
        var item = e.AddedItems.FirstOrDefault();

        if (item is dtAttachment alerta)
        {

            string routePreview = $"alertsDetailView/alertsDetailPluginsView/attachmentView/attachmentDetailView/attachmentPreviewDetailView";
            await Shell.Current.GoToAsync(routePreview, false);


        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Passes the tapped row to the preview page under "attachmentDetail". The loading dialog shown
    /// here is hidden in this method only when the tapped item is not a dtAttachment.
    /// </summary>
    private async void cvAttachmentDetail_Tap(object sender, CollectionViewGestureEventArgs e)
    {
        UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));

        var item = e.Item;
        if (item is dtAttachment selectedAttachment)
        {
            var parametro = new Dictionary<string, object>
        {
            { "attachmentDetail", selectedAttachment }
        };

            string route = $"alertsDetailView/alertsDetailPluginsView/attachmentView/attachmentDetailView/attachmentPreviewDetailView";
            await Task.Delay(100);
            await Shell.Current.GoToAsync(route, false, parametro);

        }
        else
        {
            UserDialogs.Instance.HideLoading();
        }
    }
}
