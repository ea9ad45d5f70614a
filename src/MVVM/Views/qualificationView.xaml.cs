/*
 * Shows the steps for rating one alert and posts the finished rating to the server. The
 * constructor sets translated texts and starts a request for the rating catalogue (the visor
 * response). Each time the page appears, `loadList` rebuilds the step rows from the current
 * selections. Tapping a row opens that step's child page through Shell and passes the current
 * selections along. The child pages return their choices through the query properties, and the
 * next `OnAppearing` shows them. The save button is enabled only once a rating type, a result or
 * pending type, and a comment are all present; saving builds the request in `qualifyAlert` and
 * then navigates back.
 */
using Acr.UserDialogs;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Maui.Controls;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.Services;
using Newtonsoft.Json;
using SQLite;

namespace Monitor_Mobile.MVVM.Views;

[QueryProperty(nameof(qualificationType), "qualificationType")]
[QueryProperty(nameof(typeResult), "typeResult")]
[QueryProperty(nameof(actionTaken), "actionTaken")]
[QueryProperty(nameof(pendingtype), "pendingType")]
[QueryProperty(nameof(dtChilds), "dtChilds")]
[QueryProperty(nameof(myAlertsListChild), "myAlertsList")]

public partial class qualificationView : ContentPage
{
    /// <summary>
    /// Alert row being rated, received through the "dtChilds" query key; `qualifyAlert` takes the
    /// alert id, grouper column value and transaction id from it, so it has to be set before
    /// saving.
    /// </summary>
    private dtChilds _dtChilds;
    public dtChilds dtChilds
    {
        get => _dtChilds;
        set
        {
            if (Equals(_dtChilds, value))
                return;

            _dtChilds = value;
            OnPropertyChanged(nameof(dtChilds));
        }
    }
    private List<dtChilds> _myAlertsListChild = new List<dtChilds>();
    public List<dtChilds> myAlertsListChild
    {
        get => _myAlertsListChild;
        set
        {
            if (Equals(_myAlertsListChild, value))
                return;

            _myAlertsListChild = value;
            OnPropertyChanged(nameof(myAlertsListChild));
        }
    }
    /// <summary>
    /// Chosen rating type. Its uuid decides which rows `loadList` adds and whether the rating is
    /// sent with `pending` true.
    /// </summary>
    private Qualificationtype _qualificationType;

    public Qualificationtype qualificationType
    {
        get => _qualificationType;
        set
        {
            if (Equals(_qualificationType, value))
                return;

            _qualificationType = value;
            OnPropertyChanged(nameof(qualificationType));
        }
    }

    /// <summary>
    /// Chosen result type; its uuid becomes `uuidResultType`, or null when nothing was chosen.
    /// </summary>
    private lGeneric _typeResult;

    public lGeneric typeResult
    {
        get => _typeResult;
        set
        {
            if (Equals(_typeResult, value))
                return;

            _typeResult = value;
            OnPropertyChanged(nameof(typeResult));
        }
    }

    /// <summary>
    /// Chosen action taken. It is optional for saving and sent as a null uuid when absent.
    /// </summary>
    private lGeneric _actionTaken;

    public lGeneric actionTaken
    {
        get => _actionTaken;
        set
        {
            if (Equals(_actionTaken, value))
                return;

            _actionTaken = value;
            OnPropertyChanged(nameof(actionTaken));
        }
    }

    /// <summary>
    /// Chosen pending type, filled from the "pendingType" query key; it counts in place of a result
    /// type for the save checks.
    /// </summary>
    private Pendingtype _pendingtype;

    public Pendingtype pendingtype
    {
        get => _pendingtype;
        set
        {
            if (Equals(_pendingtype, value))
                return;

            _pendingtype = value;
            OnPropertyChanged(nameof(pendingtype));
        }
    }

    /// <summary>
    /// Rating catalogue filled by `eGetVisor`. It stays null until that request succeeds, and a row
    /// tap that needs it before then ends in the tap handler's catch.
    /// </summary>
    private eGetVisorResponse _eGetVisorResponse;

    public eGetVisorResponse eGetVisorResponses
    {
        get => _eGetVisorResponse;
        set
        {
            if (Equals(_eGetVisorResponse, value))
                return;

            _eGetVisorResponse = value;
            OnPropertyChanged(nameof(eGetVisorResponses));
        }
    }

    /// <summary>
    /// Rows for the collection view. `changeList` writes descriptions by position, so the row order
    /// built in `loadList` has to match those positions.
    /// </summary>
    private List<lQualify> _qualifyList = new List<lQualify>();

    public List<lQualify> qualifyList
    {
        get => _qualifyList;
        set
        {
            if (Equals(_qualifyList, value))
                return;

            _qualifyList = value;
            OnPropertyChanged(nameof(qualifyList));
        }
    }

    /// <summary>
    /// Stored viewer configuration. Its `get()` result supplies the structure uuid, event uuid,
    /// date parameters and key filter used by both server calls.
    /// </summary>
    private configTableViewerAlertConfig _tableViewerAlertConfig;
    public configTableViewerAlertConfig _tableViewerAlert
    {
        get => _tableViewerAlertConfig;
        set
        {
            if (Equals(_tableViewerAlertConfig, value))
                return;

            _tableViewerAlertConfig = value;
            OnPropertyChanged(nameof(_tableViewerAlert));
        }
    }

    /// <summary>
    /// Server configuration. `get("Config")` and `get("Alert")` give the base URLs for the
    /// catalogue and rating endpoints.
    /// </summary>
    private configTableServerDB _readServerDB;
    private configTableServerDB _readServer
    {
        get => _readServerDB;
        set
        {
            if (Equals(_readServerDB, value))
                return;

            _readServerDB = value;
            OnPropertyChanged(nameof(_readServer));
        }
    }

    private int _heightList;
    public int heightList
    {
        get => _heightList;
        set
        {
            if (_heightList == value)
                return;

            _heightList = value;
            OnPropertyChanged(nameof(heightList));
        }
    }

    /// <summary>
    /// `InitializeComponent` runs first because `getAllTranslation` writes to the named controls.
    /// Both configs are created before `eGetVisor` because that request reads the viewer config.
    /// </summary>
    public qualificationView()
	{
		try
		{
            InitializeComponent();

            _tableViewerAlert = new configTableViewerAlertConfig();


            _readServer = new configTableServerDB();
            
            getAllTranslation();
            // Not awaited, so the constructor returns at once and `eGetVisorResponses` is filled
            // later, possibly after the page has already appeared.
            eGetVisor().ConfigureAwait(false);

        }
        catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
		}

	}

    /// <summary>
    /// Runs on first display and again after each return from a child page, so the rows pick up the
    /// newest query-property values. The task from `loadList` is not awaited; that method catches
    /// its own errors.
    /// </summary>
    [Obsolete]
    protected override void OnAppearing()
    {
        try
        {
            loadList();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Copies the selected names into the row descriptions by position. For a non-pending type the
    /// rows are 0 type, 1 result, 2 action, 3 indicators. For the pending type they are 0 type and
    /// 1 pending type. `pendingtype` is written last, so its name replaces a result name at
    /// position 1 when both are set.
    /// </summary>
    [Obsolete]
    private async Task changeList()
    {
        try
        {
            heightList = 0;

            if (qualificationType != null)
            {
                qualifyList[0].description = qualificationType.qualificationName;
            }

            if (typeResult != null)
            {
                qualifyList[1].description = typeResult.name;
            }

            if (actionTaken != null)
            {
                qualifyList[2].description = actionTaken.name;
            }

            if (pendingtype != null)
            {
                qualifyList[1].description = pendingtype.name;
            }
            // Clearing and re-assigning the same list instance makes the view re-read the rows,
            // because a `List<T>` raises no change notifications.
            cvQualification.ItemsSource = null;
            cvQualification.ItemsSource = qualifyList;

            BTNsaveQualify.IsEnabled = isActiveButtonSaveQualify();

            await Task.Delay(100);
            // Closes the loading dialog that `loadList` opened; the catch closes it too, so a
            // failure here does not leave the dialog up.
            UserDialogs.Instance.HideLoading();
        }
        catch (Exception e)
        {
            UserDialogs.Instance.HideLoading();
            Console.WriteLine(e.Message);
        }
    }

    /// <summary>
    /// Placeholders are set on both the Android and the iOS comment box, while `qualifyAlert` reads
    /// only the box for the current platform.
    /// </summary>
    private void getAllTranslation()
    {
        try
        {
            Title = getTranslation.getTag("T_Calificacion");

            LBtitleComment.Text = getTranslation.getTag("T_Comentario");

            LBcommentAndroid.PlaceholderText = getTranslation.getTag("T_IngreseComentario");
            LBcommentIOS.Placeholder = getTranslation.getTag("T_IngreseComentario");
            BTNsaveQualify.Text = getTranslation.getTag("T_Calificacion");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Always adds the rating-type row first, with index 1. A second group of rows is added only
    /// once a rating type is chosen, so with no type the list has just that one row.
    /// </summary>
    [Obsolete]
    private async Task loadList()
    {
        try
        {
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));

            qualifyList.Clear();

            qualifyList.Add(new lQualify()
            {
                name = getTranslation.getTag("T_Calificacion2"),
                description = getTranslation.getTag("T_SeleccioneCalificacion"),
                route = "alertsDetailView/alertsDetailPluginsView/qualificationView/qualificationTypeView",
                index = 1,
                isVisible = true,
                color = "#007aff",
                image = "icon_100_traffic"
            });

            // For this uuid only the pending-type row (index 5) is added. `qualifyAlert` compares
            // against the same uuid to send `pending` as true.
            if (qualificationType != null && qualificationType.uuid == "33E1FC38-E1DB-4994-A96C-3244093DBA63")
            {
                qualifyList.Add(new lQualify()
                {
                    name = "tipo de pendiente",
                    description = "tipo de pendiente descp",
                    route = "alertsDetailView/alertsDetailPluginsView/qualificationView/qualificationTypePendingView",
                    index = 5,
                    isVisible = true,
                    color = "#ff6600",
                    image = "icon_100_pending"
                });
            }
            else if (qualificationType != null && qualificationType.uuid != "33E1FC38-E1DB-4994-A96C-3244093DBA63")
            {
                // For every other chosen type, the rows for result type (index 2), action taken
                // (index 3) and indicators (index 4) are added in this order, which `changeList`
                // relies on.
                qualifyList.Add(new lQualify()
                {
                    name = getTranslation.getTag("T_TipoResult"),
                    description = getTranslation.getTag("T_SelectTipoResult"),
                    route = "alertsDetailView/alertsDetailPluginsView/qualificationView/qualificationTypeResultView",
                    index = 2,
                    isVisible = true,
                    color = "#34aadc",
                    image = "icon_100_typeresult",
                });

                qualifyList.Add(new lQualify()
                {
                    name = getTranslation.getTag("T_AccionTomada"),
                    description = getTranslation.getTag("T_SeleccioneAccionTomada"),
                    route = "alertsDetailView/alertsDetailPluginsView/qualificationView/qualificationActionTakenView",
                    index = 3,
                    isVisible = true,
                    color = "#ff6600",
                    image = "icon_100_actiontaken",
                });

                qualifyList.Add(new lQualify()
                {
                    name = getTranslation.getTag("T_Indicadores"),
                    description = getTranslation.getTag("T_IngreseIndicadores"),
                    route = "alertsDetailView/alertsDetailPluginsView/qualificationView/qualificationIndicatorsView",
                    index = 4,
                    isVisible = true,
                    color = "#097A05",
                    image = "icon_100_indicators",
                });
            }

            // Fills the descriptions, refreshes the view and the save button, and hides the
            // loading dialog.
            await changeList();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Posts the user token and the configured structure and event uuids to the catalogue endpoint.
    /// When the response reports failure, an alert is shown and `eGetVisorResponses` keeps its
    /// previous value. Other errors, such as a failed deserialization, only reach the console.
    /// </summary>
    private async Task eGetVisor()
    {
        try
        {
            ApiService _api = new ApiService();

            eGetVisorRequest request = new eGetVisorRequest()
            {
                uuidToken = eUserInformation.uuidToken,
                uuid = _tableViewerAlert.get().uuidStructureViewerAlert,
                uuidEvent = _tableViewerAlert.get().uuidEvent
            };

            string _URL = $"{_readServer.get("Config")}/visor.svc/getVisor";
            var _response = await _api.Post(_URL, request);

            if (!_response.IsSuccess)
            {
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                return;
            }

            eGetVisorResponses = JsonConvert.DeserializeObject<eGetVisorResponse>(_response.Result);
            Console.WriteLine("termino de consumir el get visor");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Each tap passes the current selections to the child page so it can show them. The result,
    /// action and pending rows open only after a rating type is chosen. The rating-type row always
    /// opens and also receives the full type list from the catalogue.
    /// </summary>
    private async void cvQualification_Tap(object sender, DevExpress.Maui.CollectionView.CollectionViewGestureEventArgs e)
    {
        try
        {
            if (e.Item is lQualify Tapeditem)
            {
                var paramsItems = new Dictionary<string, object>()
                {
                    { "typeResult", typeResult },
                    { "actionTaken", actionTaken },
                    { "qualificationType", qualificationType },
                    { "pendingType", pendingtype },
                };

                var _route = Tapeditem.route;

                // The first row's index is 1 (the rating-type row), so every other row takes this
                // branch.
                if (Tapeditem.index != qualifyList[0].index)
                {
                    if (qualificationType != null)
                    {
                        if (Tapeditem.index == 5)
                        {
                            // The pending-type row (index 5) also receives the `pendingType` list
                            // of the fourth entry in the catalogue's type list.
                            paramsItems.Add("listPendingType", eGetVisorResponses.qualificationType[3].pendingType);
                        }
                        await Shell.Current.GoToAsync(_route, false, paramsItems);
                    }
                    else
                        await showAlert.AlertAsync(getTranslation.getTag("t12"), getTranslation.getTag("T_SeleccioneTipoCalificacion"), "Ok");

                }
                else
                {
                    paramsItems.Add("listQualificationType", eGetVisorResponses.qualificationType);

                    await Shell.Current.GoToAsync(_route, false, paramsItems);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Checks in this order: rating type, then a result or pending type, then a non-empty comment
    /// in either box. The first check that fails shows its own message and stops the save.
    /// </summary>
    private async void BTNsaveQualify_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (qualificationType != null)
            {
               if (typeResult != null || pendingtype != null)
               {
                    if ((LBcommentAndroid.Text != null && LBcommentAndroid.Text != string.Empty) || (LBcommentIOS.Text != null && LBcommentIOS.Text != string.Empty))
                    {
                        await qualifyAlert();
                    }
                    else
                    {
                        await showAlert.AlertAsync(getTranslation.getTag("t12"), getTranslation.getTag("T_IngreseComentario"), "Ok");
                        return;
                    }
               }
                else
                {
                    await showAlert.AlertAsync(getTranslation.getTag("t12"), getTranslation.getTag("T_SeleccioneTipoDeResultado"), "Ok");
                    return;
                }
            }
            else
            {
                await showAlert.AlertAsync(getTranslation.getTag("t12"), getTranslation.getTag("T_SeleccioneTipoCalificacion"), "Ok");
                return;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Builds one rating for the current alert and posts it to the Alert server. Whether or not the
    /// post succeeds, it then hides the loading dialog and returns to the previous page. Any
    /// exception shows the generic error alert and keeps the page open.
    /// </summary>
    private async Task qualifyAlert()
    {
        try
        {
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));

            ApiService _api = new ApiService();
            viewerAlertConfig_table _config = _tableViewerAlert.get();

            // dateParams is assumed to be present in the stored config; a null or empty string
            // gives a null here and the next line throws into the catch, which hides the loading
            // dialog and shows the error.
            eDateParams dateParams = JsonConvert.DeserializeObject<eDateParams>(_config.dateParams);

            // Turns the translated interval label stored in the config back into a fixed option
            // key. For example, a label equal to the `T_perMonth` translation becomes
            // "monthOptionSearchDataType". A label that matches none of the four is sent
            // unchanged.
            if (dateParams.intervalName == getTranslation.getTag("T_perDay"))
            {
                dateParams.intervalName = "dayOptionSearchDataType";
            }
            else if (dateParams.intervalName == getTranslation.getTag("T_perMonth"))
            {
                dateParams.intervalName = "monthOptionSearchDataType";
            }
            else if (dateParams.intervalName == getTranslation.getTag("T_perYear"))
            {
                dateParams.intervalName = "yearOptionSearchDataType";
            }
            else if (dateParams.intervalName == getTranslation.getTag("T_CustomDate"))
            {
                dateParams.intervalName = "customOptionSearchDataType";
            }

            // One captured time feeds both `transactionDate` and `clientDate`, so the two always
            // match to the second.
            DateTime now = DateTime.Now;

            // The list holds just the one alert from `dtChilds`, sent with `qualified` false.
            List<Qualifyalert> qualifyalerts = new List<Qualifyalert>() 
            {
                new Qualifyalert()
                {
                    alertID = dtChilds.alertId,
                    qualified = false,
                    grouperValue = dtChilds.grouperColumnValue,
                    transactionDate = new DateTimePlus()
                    {
                        year = now.Year,
                        month = now.Month,
                        day = now.Day,
                        hour = now.Hour,
                        minute = now.Minute,
                        second = now.Second
                    },
                    transactionId = dtChilds.transactionID,
                    uuidEvent = _config.uuidEvent
                }
            };


            // The grouper hash comes from preferences and is an empty string when it was never
            // stored; the same value is sent again as `grouperHash`.
            Amountcriteriaparams amountCriteriaParams = new Amountcriteriaparams() 
            {
                grouper = Preferences.Get("grouperColumnHash", string.Empty),
                uuidStructureViewerAlert = _config.uuidStructureViewerAlert,
                eventList = new List<string>() 
                {
                    _config.uuidEvent
                }
                
            };

            // typeResult or pendingtype is required here; the save button checks it before calling.
            // Action taken is optional and sent as null when not chosen; the pending type is sent
            // with the pending rating type. This page sets no reminder.
            Qualification qualification = new Qualification() 
            { 
                uuidResultType = typeResult != null ? typeResult.uuid : null, 
                uuidQualificationType = qualificationType.uuid,
                uuidAction = actionTaken != null ? actionTaken.uuid : null,
                uuidPendingType = pendingtype != null ? pendingtype.uuid : null,
                pending = qualificationType.uuid == "33E1FC38-E1DB-4994-A96C-3244093DBA63",
                reminder = null,
                reminderNote = null,
                comment = DeviceInfo.Current.Platform == DevicePlatform.Android ? LBcommentAndroid.Text : LBcommentIOS.Text,
                indicators = null,
                allowedIndicatorsArray = null,
                clientDate = new DateTimePlus() { 
                    year = now.Year,
                    month = now.Month,
                    day = now.Day,
                    hour = now.Hour,
                    minute = now.Minute,
                    second = now.Second
                },
                amountCriteriaParams = amountCriteriaParams,
                qualifyAlerts = qualifyalerts,
                keyFilter = _config.keyFilter,
                keyFilterValue = _config.keyFilterValue,
                dateParams = dateParams
            };


            // The outer request describes a single, non-multiple rating; the inner `qualification`
            // carries the actual choices.
            eQualification Request = new eQualification()
            {
                uuidToken = eUserInformation.uuidToken,
                pending = false,
                uuidStructureViewerAlert = _config.uuidStructureViewerAlert,
                multiple = false,
                grouperHash = Preferences.Get("grouperColumnHash", string.Empty),
                detailByFilter = false,
                qualification = qualification
            };

            string _URL = $"{_readServer.get("Alert")}/investigationCases.svc/alert/qualified";
            var _responseqQualify = await _api.Post(_URL, Request);

            // A failed response hides the dialog and shows an alert, then execution falls through
            // to the same delay and back navigation as a success.
            if (!_responseqQualify.IsSuccess)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
            }

            await Task.Delay(100);

            UserDialogs.Instance.HideLoading();

            await Task.Delay(10);

            await Shell.Current.GoToAsync("..", false);

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            UserDialogs.Instance.HideLoading();
            showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
        }
    }

    /// <summary>
    /// Returns whether saving is allowed and also colours the button as a side effect: green when
    /// allowed, gray otherwise. For example, a chosen type and result plus a comment of "ok" give
    /// green and true; with an empty comment the result is gray and false.
    /// </summary>
    private bool isActiveButtonSaveQualify()
    {
        try
        {
            if (qualificationType != null && (typeResult != null || pendingtype != null))
            {
                // Either comment box counts, because both exist on the page.
                if (!string.IsNullOrEmpty(LBcommentAndroid.Text) || !string.IsNullOrEmpty(LBcommentIOS.Text))
                {
                    BTNsaveQualify.BackgroundColor = Colors.Green;
                    return true;
                }
            }

            BTNsaveQualify.BackgroundColor = Colors.Gray;
            return false;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            BTNsaveQualify.BackgroundColor = Colors.Gray;
            return false;
        }

    }

    /// <summary>
    /// Re-evaluates the save button on every text change in the Android comment box.
    /// </summary>
    private void LBcommentAndroid_TextChanged(object sender, EventArgs e)
    {
        try
        {
            BTNsaveQualify.IsEnabled = isActiveButtonSaveQualify();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Same re-evaluation for the iOS comment box.
    /// </summary>
    private void LBcommentIOS_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            BTNsaveQualify.IsEnabled = isActiveButtonSaveQualify();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
}
