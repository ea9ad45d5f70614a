/*
 * Shows a read-only summary of a qualification chosen in earlier wizard steps, collects a comment,
 * and posts the qualification for one alert to the server. Shell query parameters fill the
 * properties. When the page appears, itemsVisible and loadDataFromPicker use them to show or hide
 * sections and fill labels. Typing in either comment box turns the qualify button on or off and
 * copies the text into the static commentQualification, which qualifyAlert reads later.
 * qualifyAlert joins the stored viewer configuration, the dtChilds record, the indicators and the
 * current time into one request and posts it. On success it navigates back four levels and reports
 * success.
 */
using DevExpress.Maui.Editors;
using Microsoft.Maui.Graphics;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.ViewModels;
using Monitor_Mobile.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Maui.Storage;

namespace Monitor_Mobile.MVVM.Views.qualification_Test;

[QueryProperty(nameof(dtChilds), nameof(dtChilds))]
[QueryProperty(nameof(myAlertsListChild), "myAlertsList")]
[QueryProperty(nameof(_qualificationtype), nameof(_qualificationtype))]
[QueryProperty(nameof(_resultType), nameof(_resultType))]
[QueryProperty(nameof(_pendingType), nameof(_pendingType))]
[QueryProperty(nameof(_reminder), nameof(_reminder))]
[QueryProperty(nameof(_reminderNote), nameof(_reminderNote))]
[QueryProperty(nameof(_actionTaken), nameof(_actionTaken))]
[QueryProperty(nameof(_listIndicators), "_indicators")]
public partial class qualificationReview : ContentPage
{
    /// <summary>
    /// Filled from the "dtChilds" query parameter. It is static, so every instance shares the value
    /// and it stays set after the page is left. qualifyAlert reads its alertId, grouperColumnValue
    /// and transactionID.
    /// </summary>
    public static Models.dtChilds dtChilds { get; set; }
    /// <summary>
    /// Filled from the "myAlertsList" query key rather than a key of its own name, and static like
    /// dtChilds.
    /// </summary>
    public static List<Models.dtChilds> myAlertsListChild { get; set; }

    /// <summary>
    /// Created in the constructor. qualifyAlert calls get() on it to load the stored viewer
    /// configuration, which supplies the event, structure, filter and date parameters.
    /// </summary>
    private configTableViewerAlertConfig tableViewerAlert;
    private configTableViewerAlertConfig _tableViewerAlert
    {
        get
        {
            return tableViewerAlert;
        }
        set
        {
            // A same-value assignment returns early, so OnPropertyChanged fires only on a real
            // change. Every property setter in this class follows this pattern.
            if (object.Equals(tableViewerAlert, value))
                return;
            tableViewerAlert = value;
            OnPropertyChanged(nameof(_tableViewerAlert));
        }
    }

    /// <summary>
    /// Created in the constructor. Its get("Alert") result is the base of the qualify URL.
    /// </summary>
    private configTableServerDB readServer;
    private configTableServerDB _readServer
    {
        get
        {
            return readServer;
        }
        set
        {
            if (object.Equals(readServer, value))
                return;
            readServer = value;
            OnPropertyChanged(nameof(_readServer));
        }
    }

    /// <summary>
    /// Set from the query. A null value makes itemsVisible throw at its first use, and the catch
    /// there logs it and leaves every section hidden. In qualifyAlert, a null value ends in the
    /// error alert.
    /// </summary>
    private Qualificationtype qualificationtype;
    public Qualificationtype _qualificationtype
    {
        get { return qualificationtype; }
        set
        {
            if (object.Equals(qualificationtype, value))
                return;
            qualificationtype = value;
            OnPropertyChanged(nameof(_qualificationtype));
        }
    }

    private Resulttype resultType;
    public Resulttype _resultType
    {
        get
        {
            return resultType;
        }
        set
        {
            if (object.Equals(resultType, value))
                return;
            resultType = value;
            OnPropertyChanged(nameof(_resultType));
        }
    }

    private Pendingtype pendingType;
    public Pendingtype _pendingType
    {
        get
        {
            return pendingType;
        }
        set
        {
            if (object.Equals(pendingType, value))
                return;
            pendingType = value;
            OnPropertyChanged(nameof(_pendingType));
        }
    }

    private string reminderNote;
    public string _reminderNote
    {
        get
        {
            return reminderNote;
        }
        set
        {
            // Ordinal comparison, so only an exact character-for-character match counts as
            // unchanged.
            if (string.Equals(reminderNote, value, StringComparison.Ordinal))
                return;
            reminderNote = value;
            OnPropertyChanged(nameof(_reminderNote));
        }
    }

    /// <summary>
    /// Sent unchanged as the qualification's reminder. loadDataFromPicker reads it field by field
    /// whenever a pending type is set.
    /// </summary>
    private DateTimePlus reminder;
    public DateTimePlus _reminder
    {
        get
        {
            return reminder;
        }
        set
        {
            if (object.Equals(reminder, value))
                return;
            reminder = value;
            OnPropertyChanged(nameof(_reminder));
        }
    }
    private Actiontaken actionTaken;
    public Actiontaken _actionTaken
    {
        get
        {
            return actionTaken;
        }
        set
        {
            if (object.Equals(actionTaken, value))
                return;
            actionTaken = value;
            OnPropertyChanged(nameof(_actionTaken));
        }
    }

    /// <summary>
    /// Indicators passed under the "_indicators" query key. qualifyAlert rebuilds both request
    /// lists from it.
    /// </summary>
    private List<indicators> listIndicators;
    public List<indicators> _listIndicators
    {
        get
        {
            return listIndicators;
        }
        set
        {
            if (object.Equals(listIndicators, value))
                return;
            listIndicators = value;
            OnPropertyChanged(nameof(_listIndicators));
        }
    }

    /// <summary>
    /// Built by qualifyAlert from _listIndicators. It copies name, nameIndicator (as nameUnique),
    /// uuidIndicator, value and editable.
    /// </summary>
    private List<indicators> listIndicatorsRequest;
    private List<indicators> _listIndicatorsRequest
    {
        get
        {
            return listIndicatorsRequest;
        }
        set
        {
            if (object.Equals(listIndicatorsRequest, value))
                return;
            listIndicatorsRequest = value;
            OnPropertyChanged(nameof(_listIndicatorsRequest));
        }
    }

    /// <summary>
    /// Built alongside _listIndicatorsRequest. Each entry carries only the indicator uuid, with
    /// automaticCalculation set to true.
    /// </summary>
    private List<eAllowedIndicators> indicatorsArray;
    private List<eAllowedIndicators> _indicatorsArray
    {
        get
        {
            return indicatorsArray;
        }
        set
        {
            if (object.Equals(indicatorsArray, value))
                return;
            indicatorsArray = value;
            OnPropertyChanged(nameof(_indicatorsArray));
        }
    }

    [Obsolete]
    public qualificationReview()
	{
		// InitializeComponent must run before getAllTranslation, which writes into the named
		// controls it creates. If any step throws, the remaining steps are skipped and the error
		// is only logged.
		try
		{
            InitializeComponent();
            getAllTranslation();
            _tableViewerAlert = new configTableViewerAlertConfig();
            _readServer = new configTableServerDB();
        }
		catch(Exception e)
		{
            Console.WriteLine(e.Message);
        }
	}

    protected override void OnAppearing()
    {

        try
        {
            // itemsVisible runs first and loadDataFromPicker second. Each hides its own sections
            // before deciding what to show, so state from an earlier appearance does not linger. A
            // null _qualificationtype throws when the description label is set, and the catch logs
            // it.
            itemsVisible();
            loadDataFromPicker();
            lbTypeQualificationDescription.Text = _qualificationtype.qualificationName;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    private async void ContentView_Loaded(object sender, EventArgs e)
    {
        try
        {
            // Pauses 100 ms after the content has loaded, then hides any loading dialog still
            // showing. The catch also hides it, so a failure cannot leave the dialog up.
            await Task.Delay(100);
            UserDialogs.Instance.HideLoading();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            UserDialogs.Instance.HideLoading();
        }
    }

    private void loadDataFromPicker()
    {
        try
        {
            // seteo default
            br_Reminder.IsVisible = false;
            gr_reminder_note.IsVisible = false;
            gr_reminder_time.IsVisible = false;
            gr_reminder_date.IsVisible = false;
            // The reminder section appears only when a pending type was passed. Without one, all
            // four reminder elements stay hidden by the reset above.
            if (_pendingType != null)
            {
                br_Reminder.IsVisible = true;

                // _reminder must be set whenever _pendingType is. A null reminder throws here, and
                // the catch leaves only br_Reminder visible.
                int year = _reminder.year;
                int month = _reminder.month;
                int day = _reminder.day;
                int hour = _reminder.hour;
                int minute = _reminder.minute;
                int second = _reminder.second;


                // Only a timed reminder shows the amount and unit from preferences; every other
                // branch shows the stored reminder date, without seconds.
                if (_pendingType.remember && _pendingType.times)
                {
                    gr_reminder_time.IsVisible = true;
                    string timeUnit = Preferences.Get("rangeTime", string.Empty);
                    // Both parts come from preferences, not from _reminder. An amount of 2 with
                    // the unit stored as "hours" displays "2 hours", and missing keys give a lone
                    // space.
                    lb_reminder_time_time.Text = $"{Preferences.Get("rangeTimeAmount", string.Empty)} {timeUnit}";

                }
                else if (_pendingType.remember && _pendingType.specificDate)
                {
                    gr_reminder_date.IsVisible = true;
                    // Fields are not zero-padded, so hour 9 and minute 5 show as 9:5.
                    lb_reminder_date_date.Text = $"{year}/{month}/{day}   {hour}:{minute}";
                }

                else if (_pendingType.remember == false)
                {
                    gr_reminder_date.IsVisible = true;
                    lb_reminder_date_date.Text = $"{year}/{month}/{day}   {hour}:{minute}";
                }
                else if (_pendingType.remember && _pendingType.specificDate == false)
                {
                    gr_reminder_date.IsVisible = true;
                    lb_reminder_date_date.Text = $"{year}/{month}/{day}   {hour}:{minute}";
                }

                gr_reminder_note.IsVisible = true;
                // An empty or null note leaves the label with whatever text it already had.
                if (!string.IsNullOrEmpty(_reminderNote))
                {
                    lb_reminder_note_description.Text = _reminderNote;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    private void itemsVisible()
    {
        try
        {
            brTypePending.IsVisible = false;
            brActionTaken.IsVisible = false;
            brTypeResult.IsVisible = false;
            brIndicators.IsVisible = false;
            // Clears the "selectEmpty" preference each time the sections are recomputed.
            Microsoft.Maui.Storage.Preferences.Set("selectEmpty", string.Empty);

            // qualifyAlert tests this same fixed uuid to set pending. A matching type therefore
            // shows only its pending type and none of the action, indicator or result sections.
            if (_qualificationtype.uuid == "33E1FC38-E1DB-4994-A96C-3244093DBA63")
            {
                brTypePending.IsVisible = true;
                lbTypePendingDescription.Text = _pendingType.pendingTypeName;
            }
            else
            {
                // Each section is shown only when the qualification type offers entries of that
                // kind. The label then reads the matching selection, which must be non-null.
                if (_qualificationtype.actionTaken.Count > 0)
                {
                    brActionTaken.IsVisible = true;
                    lbActionTakenDescription.Text = _actionTaken.actionTakenName;
                }

                if (_qualificationtype.indicators.Count > 0)
                {
                    brIndicators.IsVisible = true;
                    // The three labels read indicators 0, 1 and 2 by position. A type with only
                    // one or two indicators throws here, the catch logs it, and the result-type
                    // section below stays hidden.
                    amountAvoidedResearch.Text = $"{_qualificationtype.indicators[0].nameIndicator}: {_qualificationtype.indicators[0].value}";
                    amountLostResearch.Text = $"{_qualificationtype.indicators[1].nameIndicator}: {_qualificationtype.indicators[1].value}";
                    amountSaveResearch.Text = $"{_qualificationtype.indicators[2].nameIndicator}: {_qualificationtype.indicators[2].value}";
                }

                if (_qualificationtype.resultType.Count > 0)
                {
                    brTypeResult.IsVisible = true;
                    lbTypeResultDescription.Text = _resultType.resultTypeName;
                }
            }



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
            // Every title, label and placeholder is looked up by tag. Both comment boxes get the
            // same placeholder: the Android box through PlaceholderText and the iOS box through
            // Placeholder.
            Title = getTranslation.getTag("T_Calificacion");
            lbQualificationType.Text = getTranslation.getTag("T_WizardCalificacion");

            lbQualificationOptions.Text = getTranslation.getTag("T_WizardOpciones");
            lbQualificationReview.Text = getTranslation.getTag("T_WizardRevision");
            lbTypeQualificationTitle.Text = getTranslation.getTag("T_Calificacion2");
            lbTypeResultTitle.Text = getTranslation.getTag("T_TipoResult");
            lbActionTakenTitle.Text = getTranslation.getTag("T_AccionTomada");
            lbIndicatorsTitle.Text = getTranslation.getTag("T_Indicadores");
            btnQualify.Text = getTranslation.getTag("t11");

            lbTypePendingTitle.Text = getTranslation.getTag("T_PendingType");
            lb_reminder_date_title.Text = getTranslation.getTag("T_ReminderDate");
            lb_reminder_time_title.Text = getTranslation.getTag("T_ReminderTime");
            lb_reminder_note_title.Text = getTranslation.getTag("T_Reminder");


            LBtitleComment.Text = getTranslation.getTag("T_Comentario");

            LBcommentAndroid.PlaceholderText = getTranslation.getTag("T_IngreseComentario");
            LBcommentIOS.Placeholder = getTranslation.getTag("T_IngreseComentario");

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private bool isActiveButtonSaveQualify()
    {
        try
        {
            // Either comment box having text enables the button, and the box that has text is
            // copied into the comment that gets sent.
            if (!string.IsNullOrEmpty(LBcommentAndroid.Text) || !string.IsNullOrEmpty(LBcommentIOS.Text))
            {
                // When both boxes hold text, the Android text wins.
                commentQualification = string.IsNullOrEmpty(LBcommentAndroid.Text) ? LBcommentIOS.Text : LBcommentAndroid.Text;
                return true;
            }
            else
                return false;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            // Any exception returns true, so the button ends up enabled.
            return true;
        }
    }
    private void LBcommentAndroid_TextChanged(object sender, EventArgs e)
    {
        try
        {
            // The assignment sets IsEnabled and also serves as the condition, so the color always
            // matches the enabled state. LBcommentIOS_TextChanged repeats the same logic for the
            // other box.
            if(btnQualify.IsEnabled = isActiveButtonSaveQualify())
            {
                btnQualify.BackgroundColor = Color.FromHex("#0086ef");
            }
            else
            {
                btnQualify.BackgroundColor = Colors.Gray;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private void LBcommentIOS_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            if (btnQualify.IsEnabled = isActiveButtonSaveQualify())
            {
                btnQualify.BackgroundColor = Color.FromHex("#0086ef");
            }
            else
            {
                btnQualify.BackgroundColor = Colors.Gray;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private async void btnQualify_Clicked(object sender, EventArgs e)
    {
        try
        {
            // qualifyAlert catches its own exceptions, so this catch only logs anything that
            // escapes.
            await qualifyAlert();

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private async Task qualifyAlert()
    {
        try
        {
            // Every path below closes the loading dialog: the failure branch, the success branch
            // and the catch block, which also shows the error.
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));

            ApiService serviceAPI = new ApiService();



            // The stored configuration must exist. Its dateParams holds JSON, which is
            // deserialized into eDateParams.
            viewerAlertConfig_table config = _tableViewerAlert.get();

            eDateParams dateParams = JsonConvert.DeserializeObject<eDateParams>(config.dateParams);

            // Maps the translated interval label back to a fixed key. For example, a label equal
            // to the "T_perMonth" translation becomes "monthOptionSearchDataType". A label
            // matching none of the four tags is sent unchanged.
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
                

            // Read once, so transactionDate and clientDate below carry the same local time to the
            // second.
            DateTime fechaHoraActual = DateTime.Now;

            // A single-entry list: only the dtChilds alert is qualified, with qualified set to
            // false and the event uuid taken from the configuration.
            List<Qualifyalert> lstAlert = new List<Qualifyalert>()
            {
                new Qualifyalert
                {
                    alertID = dtChilds.alertId,
                    qualified = false,
                    grouperValue = dtChilds.grouperColumnValue,
                    transactionDate = new DateTimePlus
                    {
                        year = fechaHoraActual.Year,
                        month = fechaHoraActual.Month,
                        day = fechaHoraActual.Day,
                        hour = fechaHoraActual.Hour,
                        minute = fechaHoraActual.Minute,
                        second = fechaHoraActual.Second,
                    },
                    transactionId = dtChilds.transactionID,
                    uuidEvent = config.uuidEvent

                }
            };

            // The grouper comes from the "grouperColumnHash" preference, the same value sent as
            // grouperHash on the outer request. A missing key gives an empty string.
            Amountcriteriaparams amountCriteriaParams = new Amountcriteriaparams
            {
                grouper = Microsoft.Maui.Storage.Preferences.Get("grouperColumnHash", string.Empty),
                uuidStructureViewerAlert = config.uuidStructureViewerAlert,
                eventList = new List<string>
                {
                    config.uuidEvent
                }
            };



            Qualification qualification;

            // When no indicators were passed, both request lists keep whatever this instance built
            // on an earlier call, or null on the first call.
            if (_listIndicators != null)
            {
                _indicatorsArray = new List<eAllowedIndicators>();
                _listIndicatorsRequest = new List<indicators>();
                foreach (var indicator in _listIndicators)
                {
                    _indicatorsArray.Add(new eAllowedIndicators()
                    {
                        uuid = indicator.uuidIndicator,
                        automaticCalculation = true
                    });
                    _listIndicatorsRequest.Add(new indicators()
                    {
                        name = indicator.name,
                        nameUnique = indicator.nameIndicator,
                        uuid = indicator.uuidIndicator,
                        value = indicator.value,
                        editable = indicator.editable
                    });
                }
            }

            // Optional selections are sent as null uuids when absent. pending is true only for the
            // fixed uuid also tested in itemsVisible. comment is the static text captured by
            // isActiveButtonSaveQualify, which stays empty if no box ever held text.
            qualification = new Qualification()
            {
                uuidResultType = _resultType != null ? _resultType.uuid : null,
                uuidQualificationType = _qualificationtype.uuid,
                uuidAction = _actionTaken != null ? _actionTaken.uuid : null,
                pending = _qualificationtype.uuid == "33E1FC38-E1DB-4994-A96C-3244093DBA63",
                uuidPendingType = _pendingType != null ? _pendingType.uuid : null,
                reminder = _reminder,
                reminderNote = _reminderNote,
                comment = commentQualification,
                indicators = _listIndicatorsRequest,
                allowedIndicatorsArray = _indicatorsArray,
                clientDate = new DateTimePlus
                {
                    year = fechaHoraActual.Year,
                    month = fechaHoraActual.Month,
                    day = fechaHoraActual.Day,
                    hour = fechaHoraActual.Hour,
                    minute = fechaHoraActual.Minute,
                    second = fechaHoraActual.Second
                },
                amountCriteriaParams = amountCriteriaParams,
                qualifyAlerts = lstAlert,
                keyFilter = config.keyFilter,
                keyFilterValue = config.keyFilterValue,
                dateParams = dateParams
            };

            // The outer request always sends pending, multiple and detailByFilter as false,
            // whatever the inner qualification says. The token comes from the static
            // eUserInformation.
            eQualification request = new eQualification
            {
                uuidToken = eUserInformation.uuidToken,
                pending = false,
                uuidStructureViewerAlert = config.uuidStructureViewerAlert,
                multiple = false,
                grouperHash = Microsoft.Maui.Storage.Preferences.Get("grouperColumnHash", string.Empty),
                detailByFilter = false,
                qualification = qualification
            };

            // The server stored under "Alert" with the qualify path appended.
            string url = $"{_readServer.get("Alert")}/investigationCases.svc/alert/qualified";
            eResponse response = await serviceAPI.Post(url, request);
            if (!response.IsSuccess)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                // The token is blanked before the request is serialized for the log, so the logged
                // body does not carry it.
                request.uuidToken = string.Empty;
                serviceMonitorPlus.sendLogApiInformation(url, JsonConvert.SerializeObject(request), JsonConvert.SerializeObject(response));
            }
            else
            {
                // On success the dialog is hidden, then GoToAsync with "../../../.." pops four
                // pages without animation, and only then is the success alert shown. Short pauses
                // separate these UI steps.
                await Task.Delay(100);
                UserDialogs.Instance.HideLoading();

                await Task.Delay(10);
                await Shell.Current.GoToAsync("../../../..", false);
                await Task.Delay(10);

                showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("T_AlertaCalificada"), "Ok");
            }
        }
        catch (Exception ex)
        {
            // Any exception, such as a failed deserialize or a null qualification type, closes the
            // dialog and shows the same error alert as a failed response. Unlike a failed
            // response, nothing is passed to sendLogApiInformation.
            Console.WriteLine(ex.Message);
            UserDialogs.Instance.HideLoading();
            showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
        }
    }


    public static bool isNullComment { get; set; } = true;
    /// <summary>
    /// Static, so it keeps its value across page instances. Only isActiveButtonSaveQualify sets it,
    /// and only when a comment box has text; qualifyAlert reads it.
    /// </summary>
    public static string commentQualification { get; set; } = string.Empty;
}
