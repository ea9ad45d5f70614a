/*
 * Runs the options step of a qualification flow, using a qualification type received through Shell
 * query parameters. OnAppearing calls itemsVisible, which picks the option panels to show, and
 * getAllTranslation, which sets the captions. Tapping a panel opens a DevExpress bottom sheet
 * filled from a list on the qualification type. Tapping an item stores it in a backing property,
 * updates the panel label and re-runs isEnableButtonToNext to enable and colour the next button.
 * For the fixed-uuid pending flow, choosing a pending type opens a reminder panel: getTimes turns
 * its inputs into _reminder and _reminderNote, and loadDataFromPicker shows the summary. The next
 * button sends every collected value to the review route.
 */
using Acr.UserDialogs;
using DevExpress.Data.Filtering;
using DevExpress.Maui.Editors;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;



namespace Monitor_Mobile.MVVM.Views.qualification_Test;


[QueryProperty(nameof(_qualificationtype), "qualificationType")]  
[QueryProperty(nameof(dtChilds), "dtChilds")]
[QueryProperty(nameof(myAlertsListChild), "myAlertsList")]


public partial class qualificationOptionsView : ContentPage
{
    /// <summary>
    /// Shell query parameter held in a static property, so every instance of this page shares it;
    /// it is only forwarded unchanged to the review page in btnNextMain_Clicked.
    /// </summary>
    public static MVVM.Models.dtChilds dtChilds { get; set; }
    /// <summary>
    /// Filled from the "myAlertsList" query key; like dtChilds, it is only forwarded to the review
    /// page, there under the key "myAlertsListChild".
    /// </summary>
    public static List<MVVM.Models.dtChilds> myAlertsListChild { get; set; }

    private Monitor_Mobile.Entities.Qualificationtype qualificationtype;
    /// <summary>
    /// Filled from the "qualificationType" query parameter; every panel, list and the next-button
    /// rule read from it, and the indicator text handlers edit its indicator entries in place.
    /// Setting an equal value raises no change notification.
    /// </summary>
    public Monitor_Mobile.Entities.Qualificationtype _qualificationtype
    {
        get => qualificationtype;
        set
        {
            if (object.Equals(qualificationtype, value))
                return;
            qualificationtype = value;
            OnPropertyChanged(nameof(_qualificationtype));
        }
    }
    private Monitor_Mobile.Entities.Pendingtype pendingType;
    /// <summary>
    /// Chosen pending type; null until an item in the pending sheet is tapped. Its remember, times,
    /// specificDate and minutes fields decide which reminder inputs are shown and how getTimes
    /// computes _reminder.
    /// </summary>
    public Monitor_Mobile.Entities.Pendingtype _pendingType
    {
        get => pendingType;
        set
        {
            if (object.Equals(pendingType, value))
                return;
            pendingType = value;
            OnPropertyChanged(nameof(_pendingType));
        }
    }
    private Monitor_Mobile.Entities.DateTimePlus reminder;
    /// <summary>
    /// Reminder moment kept as separate year-to-second fields; validateReminder builds it from the
    /// pending type's minutes and getTimes rebuilds it from the reminder inputs. loadDataFromPicker
    /// reads its fields whenever a pending type exists; if it is still null then, the read throws
    /// after br_Reminder has already been made visible.
    /// </summary>
    private Monitor_Mobile.Entities.DateTimePlus _reminder
    {
        get => reminder;
        set
        {
            if (object.Equals(reminder, value))
                return;
            reminder = value;
            OnPropertyChanged(nameof(_reminder));
        }
    }
    private string reminderNote;
    /// <summary>
    /// Note text copied from the platform-specific comment label in getTimes; the summary shows it
    /// only when non-empty. Compared ordinally, so a change in letter case counts as a change.
    /// </summary>
    private string _reminderNote
    {
        get => reminderNote;
        set
        {
            if (string.Equals(reminderNote, value, StringComparison.Ordinal))
                return;
            reminderNote = value;
            OnPropertyChanged(nameof(_reminderNote));
        }
    }
    private Monitor_Mobile.Entities.Resulttype resultType;
    /// <summary>
    /// Chosen result type; isEnableButtonToNext requires it for every qualification type except the
    /// fixed-uuid one.
    /// </summary>
    public Monitor_Mobile.Entities.Resulttype _resultType
    {
        get => resultType;
        set
        {
            if (object.Equals(resultType, value))
                return;
            resultType = value;
            OnPropertyChanged(nameof(_resultType));
        }
    }
    private Monitor_Mobile.Entities.Actiontaken actionTaken;
    /// <summary>
    /// Chosen action taken; it is required before moving on only when the qualification type lists
    /// at least one action.
    /// </summary>
    public Monitor_Mobile.Entities.Actiontaken _actionTaken
    {
        get => actionTaken;
        set
        {
            if (object.Equals(actionTaken, value))
                return;
            actionTaken = value;
            OnPropertyChanged(nameof(_actionTaken));
        }
    }
    private List<Monitor_Mobile.Entities.indicators> indicatorsList;
    /// <summary>
    /// Null until btnSaveIndicators_Clicked accepts the sheet, then the same list object as
    /// _qualificationtype.indicators; isEnableButtonToNext treats non-null as indicators
    /// configured.
    /// </summary>
    public List<Monitor_Mobile.Entities.indicators> _indicators
    {
        get => indicatorsList;
        set
        {
            if (object.Equals(indicatorsList, value))
                return;
            indicatorsList = value;
            OnPropertyChanged(nameof(_indicators));
        }
    }


    /// <summary>
    /// A failure in InitializeComponent is written to the console and not rethrown.
    /// </summary>
    public qualificationOptionsView()
    {
        try
        {
            InitializeComponent();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Runs on every appearance. Neither call is awaited, so itemsVisible runs up to its 100 ms
    /// delay, getAllTranslation then sets all captions, and the loading dialog is hidden when the
    /// delay ends.
    /// </summary>
    protected override void OnAppearing()
    {
        try
        {
            itemsVisible();
            getAllTranslation();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Rebuilds the reminder summary on the main page from _pendingType, _reminder and
    /// _reminderNote: it first hides every summary part, then shows br_Reminder, either the amount
    /// row or the date row, and the note row. It is called after each reminder input change, so the
    /// summary follows the inputs.
    /// </summary>
    private void loadDataFromPicker()//Esta funcion carga datos desde el Bottomsheet de pendiente o motivo no revisado
    {
        try
        {
            ////OCULTAR TODO SOBRE RECORDATORIO
            br_Reminder.IsVisible = false;
            gr_reminder_note.IsVisible = false;
            gr_reminder_time.IsVisible = false;
            gr_reminder_date.IsVisible = false;
            //FINAL OCULTAR TODOS SOBRE RECORDATORIO

            if (_pendingType != null)
            {
                br_Reminder.IsVisible = true;
                int year = _reminder.year;
                int month = _reminder.month;
                int day = _reminder.day;
                int hour = _reminder.hour;
                int minute = _reminder.minute;
                int second = _reminder.second;
                // Only a pending type with both remember and times set shows the amount-and-unit
                // row; the three branches after it all show the same date row.
                if (_pendingType.remember == true && _pendingType.times == true)
                {
                    gr_reminder_time.IsVisible = true;
                    // Joins the typed amount and the selected unit label, for example amount 2
                    // with the hours entry selected reads as 2 followed by the translated hours
                    // label.
                    lb_reminder_time_time.Text = $"{teReminderTime.Text} {cbTimeRange.SelectedItem}";
                    // This stores the chosen unit label (minutes or hours) in app preferences
                    // under "rangeTime", and the amount typed under "rangeTimeAmount", so the
                    // review page can show them. The unit is the translated label text.
                    Microsoft.Maui.Storage.Preferences.Set("rangeTime", (string)cbTimeRange.SelectedItem);
                    Microsoft.Maui.Storage.Preferences.Set("rangeTimeAmount", teReminderTime.Text);
                }
                else if (_pendingType.remember == true && _pendingType.specificDate == true)
                {
                    gr_reminder_date.IsVisible = true;
                    // Fields are printed without zero padding, so hour 9 and minute 5 display as
                    // 9:5; seconds are not shown.
                    lb_reminder_date_date.Text = $"{year}/{month}/{day}   {hour}:{minute}";
                }
                else if (_pendingType.remember == false)
                {
                    gr_reminder_date.IsVisible = true;
                    lb_reminder_date_date.Text = $"{year}/{month}/{day}   {hour}:{minute}";
                }
                else if (_pendingType.remember == true && _pendingType.specificDate == false)
                {
                    gr_reminder_date.IsVisible = true;
                    lb_reminder_date_date.Text = $"{year}/{month}/{day}   {hour}:{minute}";
                }
                // The note row is shown even when the note is empty; the label then keeps the text
                // it had before.
                gr_reminder_note.IsVisible = true;
                if (!string.IsNullOrEmpty(_reminderNote))
                {
                    lb_reminder_note_description.Text = _reminderNote;
                }
            }

            //Final INFORMACION RECORDATORIO
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Chooses the option panels for the current type. The fixed uuid selects the pending flow: the
    /// pending panel only, the unit list filled and the reminder summary refreshed. Any other type
    /// shows the action-taken, indicators and result panels, each only when its list on the
    /// qualification type is non-empty.
    /// </summary>
    private async Task itemsVisible()
    {
        try
        {
            brTypePending.IsVisible = false;
            brActionTaken.IsVisible = false;
            brTypeResult.IsVisible = false;
            brIndicators.IsVisible = false;
            br_Reminder.IsVisible = false;



            // The string comparison is exact and case-sensitive; if _qualificationtype is null
            // this line throws, and the catch still hides the loading dialog.
            if (_qualificationtype.uuid == "33E1FC38-E1DB-4994-A96C-3244093DBA63")
            {
                brTypePending.IsVisible = true;
                // Fills the unit picker whose index 0 and index 1 getTimes reads as minutes and
                // hours.
                loadRangeTime();
                loadDataFromPicker();
            }
            else
            {
                if (_qualificationtype.actionTaken.Count > 0)
                {
                    brActionTaken.IsVisible = true;
                }
                if (_qualificationtype.indicators.Count > 0)
                {
                    brIndicators.IsVisible = true;
                }
                if (_qualificationtype.resultType.Count > 0)
                {
                    brTypeResult.IsVisible = true;
                }
            }
            // The loading dialog is hidden after a 100 ms pause; the catch hides it too, so a
            // failure does not leave it on screen.
            await Task.Delay(100);
            UserDialogs.Instance.HideLoading();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            UserDialogs.Instance.HideLoading();
        }
    }
    /// <summary>
    /// Sets every static caption from translation tags. The three selection labels show the current
    /// choice's name when one exists, otherwise a select prompt. Because this runs on every
    /// appearance, returning to the page keeps earlier choices visible.
    /// </summary>
    private async Task getAllTranslation()
    {
        try
        {
            Title = getTranslation.getTag("T_Calificacion");
            #region LBTitulos
            lbQualificationType.Text = getTranslation.getTag("T_WizardCalificacion");
            lbQualificationOptions.Text = getTranslation.getTag("T_WizardOpciones");
            lbQualificationReview.Text = getTranslation.getTag("T_WizardRevision");
            #endregion


            #region Placehoders
            SearcTypeResult.PlaceholderText = getTranslation.getTag("T_Buscar");
            SearcActionTaken.PlaceholderText = getTranslation.getTag("T_Buscar");
            SearcTypePending.PlaceholderText = getTranslation.getTag("T_Buscar");
            lbReminderTimeTitle.Text = getTranslation.getTag("T_ReminderTime");
            lb_reminder_time_title.Text = getTranslation.getTag("T_ReminderTime");
            lbReminderDateTitle.Text = getTranslation.getTag("T_ReminderDate");
            lb_reminder_date_title.Text = getTranslation.getTag("T_ReminderDate");
            LBtitleReminderComment.Text = getTranslation.getTag("T_Reminder");
            lb_reminder_note_title.Text = getTranslation.getTag("T_Reminder");
            btnNextMain.Text = getTranslation.getTag("T_BtnAvanzar");
            #endregion

            #region TipeResult
            if (_resultType!=null)
            {
                lbTypeResultDescription.Text = _resultType.resultTypeName;
            }
            else
            {
                lbTypeResultDescription.Text = getTranslation.getTag("T_SelectTipoResult");
            }
            lbTypeResultTitle.Text = getTranslation.getTag("T_TipoResult");
            BTlbTitleTypeResult.Text = getTranslation.getTag("T_SelectTipoResult");
            #endregion

            #region ActionTaken
            if (_actionTaken != null)
            {
                lbActionTakenDescription.Text = _actionTaken.actionTakenName;
            }
            else
            {
                lbActionTakenDescription.Text = getTranslation.getTag("T_SeleccioneAccionTomada");
            }
            lbActionTakenTitle.Text = getTranslation.getTag("T_AccionTomada");
            BTlbTitleActionTaken.Text = getTranslation.getTag("T_SeleccioneAccionTomada");
            #endregion

            #region Indicators
            lbIndicatorsTitle.Text = getTranslation.getTag("T_Indicadores");
            lbIndicatorsDescription.Text = getTranslation.getTag("T_IngreseIndicadores");
            BTlbTitleIndicators.Text = getTranslation.getTag("T_IngreseIndicadores");
            btnSaveIndicators.Text = getTranslation.getTag("t11");
            #endregion

            #region Pending
            if (_pendingType != null)
            {
                lbTypePendingDescription.Text = _pendingType.pendingTypeName;

            }
            else
            {
                lbTypePendingDescription.Text = getTranslation.getTag("T_PendingTypeSelect");
            }
            lbTypePendingTitle.Text = getTranslation.getTag("T_PendingType");
            BTlbTitleTypePending.Text = getTranslation.getTag("T_PendingTypeSelect");
            btnSavePopUpReminder.Text = getTranslation.getTag("t11");

            #endregion
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }




    #region TypeResultFunctions
    /// <summary>
    /// Opens the result-type sheet. The list is emptied, the sheet expanded, and after 100 ms the
    /// list is refilled from _qualificationtype.resultType, so it is rebuilt from the current type
    /// on each open.
    /// </summary>
    private async void brTypeResultTap(object sender, TappedEventArgs e)
    {
        try
        {
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            BTcvTypeResult.ItemsSource = null;

            BTStypeResult.State = DevExpress.Maui.Controls.BottomSheetState.FullExpanded;
            await Task.Delay(100);
            BTcvTypeResult.ItemsSource = _qualificationtype.resultType;
            await Task.Delay(100);
            // HideLoading is queued through Task.Run and awaited, so the method ends only after
            // that call has run.
            await Task.Run(() => UserDialogs.Instance.HideLoading());

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            UserDialogs.Instance.HideLoading();
        }
    }
    /// <summary>
    /// Handles a tap in the result list by reading SelectedItem rather than the event args; with
    /// nothing selected the tap is ignored. A selection stores the choice, updates the label,
    /// re-evaluates the next button and closes the sheet.
    /// </summary>
    private void BTcvTypeResult_Tap(object sender, DevExpress.Maui.CollectionView.CollectionViewGestureEventArgs e)
    {
        try
        {

            var selectedItem = BTcvTypeResult.SelectedItem as Monitor_Mobile.Entities.Resulttype;
            if (selectedItem != null)
            {
                _resultType = selectedItem;
                lbTypeResultDescription.Text = _resultType.resultTypeName;
                // The assignment inside the condition sets btnNextMain.IsEnabled from the rule and
                // then tests that same value, so the enabled state and the colour come from one
                // evaluation.
                if(btnNextMain.IsEnabled=isEnableButtonToNext())
                {
                    btnNextMain.BackgroundColor = Color.FromHex("#0086ef");
                }
                else
                {
                    btnNextMain.BackgroundColor = Colors.Gray;
                }
                BTStypeResult.State = DevExpress.Maui.Controls.BottomSheetState.Hidden;

            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);

        }
    }
    /// <summary>
    /// Narrows the result list to names starting with the typed text and is rebuilt on each text
    /// change; the string "resultTypeName" must match the property name on the list items.
    /// </summary>
    private void SearcTypeResult_TextChanged(object sender, EventArgs e)
    {
        try
        {
            BTcvTypeResult.FilterExpression = new FunctionOperator(FunctionOperatorType.StartsWith,
                                        new OperandProperty("resultTypeName"),
                                        new ConstantValue(SearcTypeResult.Text));
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    #endregion

    #region TypePendingFunctions
    /// <summary>
    /// Opens the pending sheet in list mode: the reminder panel and back button are hidden and the
    /// search box and list shown. The list is refilled from _qualificationtype.pendingType after
    /// the sheet has had 100 ms to expand.
    /// </summary>
    private async void brTypePendingTap(object sender, TappedEventArgs e)
    {
        try
        {
            gr_Reminder.IsVisible = false;
            frSearchTypePending.IsVisible = true;
            BTcvTypePending.IsVisible = true;
            btnBack.IsVisible = false;
            BTcvTypePending.ItemsSource = null;
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));

            BTStypePending.State = DevExpress.Maui.Controls.BottomSheetState.FullExpanded;
            await Task.Delay(100);
            BTcvTypePending.ItemsSource = _qualificationtype.pendingType;
            await Task.Delay(100);
            await Task.Run(() => UserDialogs.Instance.HideLoading());
            BTcvTypePending.IsVisible = true;

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            UserDialogs.Instance.HideLoading();
        }
    }
    /// <summary>
    /// Switches the pending sheet from list mode to reminder mode for the chosen pending type and
    /// sets defaults. The amount box gets the type's minutes, the date picker today, the time
    /// picker one minute after now, and _reminder now plus minutes. It needs _pendingType to be
    /// non-null; otherwise the first read throws and is only logged.
    /// </summary>
    private void validateReminder()
    {
        try
        {
            BTcvTypePending.IsVisible = false;
            frSearchTypePending.IsVisible = false;
            brReminderDate.IsVisible = false;
            brReminderTime.IsVisible = false;
            btnBack.IsVisible = true;
            teReminderTime.Text = $"{_pendingType.minutes}";

            de_ReminderDate.Date = DateTime.Now;
            te_ReminderDate.Time = DateTime.Now.AddMinutes(1);
            gr_Reminder.IsVisible = true;
            // Uses the same branch order as loadDataFromPicker: only remember together with times
            // shows the amount input, and the remaining three cases show the date and time
            // pickers.
            if (_pendingType.remember ==true && _pendingType.times == true)
            {
                brReminderTime.IsVisible = true;
            }
            else if (_pendingType.remember == true && _pendingType.specificDate == true)
            {
                brReminderDate.IsVisible = true;
            }
            else if (_pendingType.remember == false)
            {
                brReminderDate.IsVisible = true;
            }else if (_pendingType.remember == true && _pendingType.specificDate == false)
            {
                brReminderDate.IsVisible = true;
            }
            br_ReminderMessage.IsVisible = true;
            // Example: minutes 30 at 10:45:20 gives a reminder of 11:15:20. This is the last
            // assignment in the method, so it is the value left in _reminder after the pickers
            // were reset above.
            DateTime reminderTime = DateTime.Now.AddMinutes(_pendingType.minutes);
            _reminder = new DateTimePlus
            {
                year = reminderTime.Year,
                month = reminderTime.Month,
                day = reminderTime.Day,
                hour = reminderTime.Hour,
                minute = reminderTime.Minute,
                second = reminderTime.Second
            };
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Handles a tap in the pending list. _pendingType is overwritten even when nothing is
    /// selected, so a null selection clears the choice and shows an alert. On a selection the label
    /// and next button are updated, and validateReminder runs before loadDataFromPicker because the
    /// summary reads the _reminder it builds.
    /// </summary>
    private void BTcvTypePending_Tap(object sender, DevExpress.Maui.CollectionView.CollectionViewGestureEventArgs e)
    {
        try
        {
            _pendingType = BTcvTypePending.SelectedItem as Monitor_Mobile.Entities.Pendingtype;
            if (_pendingType != null)
            {
                lbTypePendingDescription.Text = _pendingType.pendingTypeName;
                if (btnNextMain.IsEnabled = isEnableButtonToNext())
                {
                    btnNextMain.BackgroundColor = Color.FromHex("#0086ef");
                }
                else
                {
                    btnNextMain.BackgroundColor = Colors.Gray;
                }
                validateReminder();
                loadDataFromPicker();
            }
            else
            {
                showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("T_SeleccioneTipoDePendiente"), "Ok");

            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);

        }
    }
    /// <summary>
    /// Back button in reminder mode: returns the pending sheet to list mode without changing
    /// _pendingType or _reminder.
    /// </summary>
    private void btnBack_App(object sender, EventArgs e)
    {
        try
        {
            gr_Reminder.IsVisible = false;
            BTcvTypePending.IsVisible = true;
            frSearchTypePending.IsVisible = true;
            btnBack.IsVisible = false;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Close button of the pending sheet: commits the reminder inputs through getTimes(true), which
    /// also resets the sheet to list mode, then refreshes the summary. getTimes contains no await,
    /// so it has finished before loadDataFromPicker runs even though it is not awaited.
    /// </summary>
    private void bntcerrarPending(object sender, EventArgs e)
    {
        try
        {
            BTStypePending.State = DevExpress.Maui.Controls.BottomSheetState.Hidden;
            getTimes(true);
            loadDataFromPicker();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Turns the reminder inputs into _reminder and _reminderNote, then refreshes the summary; with
    /// closeBottomSheet set it also hides the pending sheet and resets it to list mode. Does
    /// nothing without a pending type, and having no await inside, it completes before returning to
    /// its caller.
    /// </summary>
    private async Task getTimes(bool closeBottomSheet = false)
    {
        try
        {
            if (_pendingType != null)
            {
                // Here the times flag alone selects the amount branch; remember is not checked.
                if (_pendingType.times == true)
                {
                    // int.Parse throws on empty or non-numeric text, and the catch then leaves
                    // _reminder and the note unchanged; teReminderTime_Unfocused replaces empty
                    // text with 0 before calling here.
                    int amountToAdd = int.Parse(teReminderTime.Text);
                    DateTime reminderTime;

                    // Index 0 is the minutes entry and any other index counts as hours, following
                    // the order loadRangeTime builds. Example: amount 2 with index 1 at 10:45
                    // gives 12:45.
                    if (cbTimeRange.SelectedIndex == 0)//si el campo de minutos se le suman
                    {
                        reminderTime = DateTime.Now.AddMinutes(amountToAdd);
                      
                    }
                    else //si el campo de horas se le suman
                    {
                         reminderTime = DateTime.Now.AddHours(amountToAdd);
                    }

                    _reminder = new DateTimePlus
                    {
                        year = reminderTime.Year,
                        month = reminderTime.Month,
                        day = reminderTime.Day,
                        hour = reminderTime.Hour,
                        minute = reminderTime.Minute,
                        second = reminderTime.Second
                    };
                }
                else if (_pendingType.specificDate == true)
                {
                    // The date comes from the date picker and hour, minute and second from the
                    // time picker. .Value throws when either picker holds no value, and the catch
                    // keeps the old _reminder.
                    DateTime pickerDateTime = de_ReminderDate.Date.Value;
                    DateTime pickerTime = te_ReminderDate.Time.Value;
                    _reminder = new DateTimePlus
                    {
                        year = pickerDateTime.Year,
                        month = pickerDateTime.Month,
                        day = pickerDateTime.Day,
                        hour = pickerTime.Hour,
                        minute = pickerTime.Minute,
                        second = pickerTime.Second
                    };
                }
                else
                {
                    // Same combination as the specificDate branch, used for a pending type with
                    // neither times nor specificDate set.
                    DateTime pickerDateTime = de_ReminderDate.Date.Value;
                    DateTime pickerTime = te_ReminderDate.Time.Value;
                    _reminder = new DateTimePlus
                    {
                        year = pickerDateTime.Year,
                        month = pickerDateTime.Month,
                        day = pickerDateTime.Day,
                        hour = pickerTime.Hour,
                        minute = pickerTime.Minute,
                        second = pickerTime.Second
                    };
                }
                // The note is read from the Android label on Android and from the iOS label on
                // every other platform.
                _reminderNote = Device.RuntimePlatform == Device.Android ? LB_reminderCommentAndroid.Text : LB_reminder_CommentIOS.Text;
                loadDataFromPicker();
                if (closeBottomSheet)
                {
                    BTStypePending.State = DevExpress.Maui.Controls.BottomSheetState.Hidden;
                    gr_Reminder.IsVisible = false;
                    BTcvTypePending.IsVisible = true;
                    btnBack.IsVisible = false;
                }


            }

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Save button of the reminder panel: commits the inputs and closes the sheet through
    /// getTimes(true).
    /// </summary>
    private async void btnSavePopUpReminder_Clicked(object sender, EventArgs e)
    {
        try
        {
            await getTimes(true);
            loadDataFromPicker();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Moves the cursor to the end of the amount text on focus; null text throws and is only
    /// logged.
    /// </summary>
    private void teReminderTime_Focused(object sender, FocusEventArgs e)
    {
        try
        {
            teReminderTime.CursorPosition = teReminderTime.Text.Length;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// When the amount box loses focus, empty text becomes 0 so getTimes can parse it, giving a
    /// reminder of the current time. The reminder and summary are then recomputed without closing
    /// the sheet.
    /// </summary>
    private async void teReminderTime_Unfocused(object sender, FocusEventArgs e)
    {
        try
        {
            if (string.IsNullOrEmpty(teReminderTime.Text))
            {
                teReminderTime.Text = "0";
                teReminderTime.CursorPosition = 1;
            }
            await getTimes();
            loadDataFromPicker();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
   
    /// <summary>
    /// Fills the unit picker with two translated labels, minutes first and hours second. getTimes
    /// relies on this order through SelectedIndex, and loadDataFromPicker shows the selected label
    /// text.
    /// </summary>
    private void loadRangeTime()
    {
        try
        {
            var timeUnits = new List<string> { getTranslation.getTag("T_Minutes"), getTranslation.getTag("T_Hours") };
            cbTimeRange.ItemsSource = timeUnits; // Luego se le asigna a ItemSource

        }
        catch(Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Filters the pending list to names starting with the search text, like the result list
    /// filter.
    /// </summary>
    private void SearcTypePending_TextChanged(object sender, EventArgs e)
    {
        try
        {
            BTcvTypePending.FilterExpression = new FunctionOperator(FunctionOperatorType.StartsWith,
                                        new OperandProperty("pendingTypeName"),
                                        new ConstantValue(SearcTypePending.Text));
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    #endregion

    #region ActionTakenFunctions
    /// <summary>
    /// Opens the action-taken sheet and refills its list from _qualificationtype.actionTaken after
    /// a 100 ms pause, the same pattern as the result sheet.
    /// </summary>
    private async void brActionTakenTap(object sender, TappedEventArgs e)
    {
        try
        {
            BTcvActionTaken.ItemsSource = null;
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
           
            BTSactionTaken.State = DevExpress.Maui.Controls.BottomSheetState.FullExpanded;
            await Task.Delay(100);
            BTcvActionTaken.ItemsSource = _qualificationtype.actionTaken;
            await Task.Delay(100);
            await Task.Run(() => UserDialogs.Instance.HideLoading());
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            UserDialogs.Instance.HideLoading();
        }
    }
    /// <summary>
    /// Same handling as the result list: only a non-null selection is stored, then the label, the
    /// next button and the sheet are updated.
    /// </summary>
    private void BTcvActionTaken_Tap(object sender, DevExpress.Maui.CollectionView.CollectionViewGestureEventArgs e)
    {
        try
        {

            var selectedItem = BTcvActionTaken.SelectedItem as Monitor_Mobile.Entities.Actiontaken;
            if (selectedItem != null)
            {
                _actionTaken = selectedItem;
                lbActionTakenDescription.Text = _actionTaken.actionTakenName;
                if (btnNextMain.IsEnabled = isEnableButtonToNext())
                {
                    btnNextMain.BackgroundColor = Color.FromHex("#0086ef");
                }
                else
                {
                    btnNextMain.BackgroundColor = Colors.Gray;
                }
                BTSactionTaken.State = DevExpress.Maui.Controls.BottomSheetState.Hidden;

            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);

        }
    }
    /// <summary>
    /// Starts-with filter on actionTakenName for the action list.
    /// </summary>
    private void SearcActionTaken_TextChanged(object sender, EventArgs e)
    {
        try
        {
            BTcvActionTaken.FilterExpression = new FunctionOperator(FunctionOperatorType.StartsWith,
                                        new OperandProperty("actionTakenName"),
                                        new ConstantValue(SearcActionTaken.Text));
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    #endregion

    #region IndicatorsFunctions
    /// <summary>
    /// Opens the indicators sheet and binds three fixed editor rows to indicators 0, 1 and 2 by
    /// position; each row's visibility, title and editability come from that entry. With fewer than
    /// three entries the indexing throws, the catch hides the loading dialog, and the rows before
    /// the failing one stay configured.
    /// </summary>
    private async void brIndicatorsTap(object sender, TappedEventArgs e)
    {
        try
        {
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            BTSindicators.State = DevExpress.Maui.Controls.BottomSheetState.FullExpanded;
            await Task.Delay(100);
            BTbramountAvoidedResearch.IsVisible = _qualificationtype.indicators[0].visible;
            BTbrLbTitleamountAvoidedResearch.Text = _qualificationtype.indicators[0].nameIndicator;
            BTbrLbValueamountAvoidedResearch.IsEnabled = _qualificationtype.indicators[0].editable;
            
            BTbramountLostResearch.IsVisible = _qualificationtype.indicators[1].visible;
            BTbrLbTitleamountLostResearch.Text = _qualificationtype.indicators[1].nameIndicator;
            editoreamountLostResearch.IsEnabled = _qualificationtype.indicators[1].editable;
            
            BTbramountSaveResearch.IsVisible = _qualificationtype.indicators[2].visible;
            BTbrLbTitleamountSaveResearch.Text = _qualificationtype.indicators[2].nameIndicator;
            editoramountSaveResearch.IsEnabled = _qualificationtype.indicators[2].editable;
            await Task.Delay(100);
            UserDialogs.Instance.HideLoading();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            UserDialogs.Instance.HideLoading();
        }
    }
    /// <summary>
    /// Editor for indicators[0]: empty text shows the grey icon and leaves the stored value as it
    /// was; other text is parsed into the indicator and shows the done icon.
    /// </summary>
    private void BTbrLbValueamountAvoidedResearch_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            string textEdit = BTbrLbValueamountAvoidedResearch.Text;
            if (String.IsNullOrEmpty(textEdit))
            {
                BtbrImgamountAvoidedResearch.Source = "icon_150_checkgrey";
            }
            else
            {
                // A value is stored on the shared qualification type object as soon as it parses.
                // Text that is not a number throws and the previous value is kept; the save button
                // then refuses the sheet.
                _qualificationtype.indicators[0].value = double.Parse(textEdit);
                BtbrImgamountAvoidedResearch.Source = "doneavatar";
            }
            
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Same handling for indicators[1]; double.Parse uses the current culture, so "12.5" stores
    /// 12.5 only where a dot is the decimal separator.
    /// </summary>
    private void editoreamountLostResearch_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            string textEdit = editoreamountLostResearch.Text;
            if (String.IsNullOrEmpty(textEdit))
            {
                BtbrImgamountLostResearch.Source = "icon_150_checkgrey";
            }
            else
            {
                _qualificationtype.indicators[1].value = double.Parse(textEdit);
                BtbrImgamountLostResearch.Source = "doneavatar";
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Same handling for indicators[2].
    /// </summary>
    private void editoramountSaveResearch_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            string textEdit = editoramountSaveResearch.Text;
            if (String.IsNullOrEmpty(textEdit))
            {
                BtbrImgamountSaveResearch.Source = "icon_150_checkgrey";
            }
            else
            {
                _qualificationtype.indicators[2].value = double.Parse(textEdit);
                BtbrImgamountSaveResearch.Source = "doneavatar";
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Accepts the indicators sheet only when all three editors parse. It then hides the sheet,
    /// marks the indicators configured through _indicators and re-evaluates the next button;
    /// otherwise it awaits an alert and leaves the sheet open.
    /// </summary>
    private async void btnSaveIndicators_Clicked(object sender, EventArgs e)
    {
        try
        {
            // All three editors must hold a number before the sheet closes, even if an indicator is
            // hidden or not editable; text that does not parse left the previous value in the indicator.
            if(double.TryParse(BTbrLbValueamountAvoidedResearch.Text, out _)
    && double.TryParse(editoramountSaveResearch.Text, out _)
    && double.TryParse(editoreamountLostResearch.Text, out _))
            {
                BTSindicators.State = DevExpress.Maui.Controls.BottomSheetState.Hidden;
                // This is the same list object, not a copy, so later edits in the sheet also
                // change what _indicators holds.
                _indicators = _qualificationtype.indicators;
                lbIndicatorsDescription.Text = getTranslation.getTag("T_IndicadoresConfigurados");
                if (btnNextMain.IsEnabled = isEnableButtonToNext())
                {
                    btnNextMain.BackgroundColor = Color.FromHex("#0086ef");
                }
                else
                {
                    btnNextMain.BackgroundColor = Colors.Gray;
                }
            }
            else
            {
                await showAlert.AlertAsync(getTranslation.getTag("t12"), getTranslation.getTag("T_TodosSOnObligatorios"), "Ok");

            }
            
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    #endregion


    /// <summary>
    /// Shared close handler: hides all four sheets and resets the pending sheet to list mode,
    /// committing no choice or reminder value.
    /// </summary>
    private void bntcerrarBtm_App(object sender, EventArgs e)
    {
        try
        {
            BTStypeResult.State = DevExpress.Maui.Controls.BottomSheetState.Hidden;
            BTStypePending.State = DevExpress.Maui.Controls.BottomSheetState.Hidden;
            BTSactionTaken.State = DevExpress.Maui.Controls.BottomSheetState.Hidden;
            BTSindicators.State = DevExpress.Maui.Controls.BottomSheetState.Hidden;
            gr_Reminder.IsVisible = false;
            BTcvTypePending.IsVisible = true;
            btnBack.IsVisible = false;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// A change in the date picker recomputes _reminder and the summary without closing the sheet.
    /// </summary>
    private async void de_ReminderDate_DateChanged(object sender, EventArgs e)
    {
        try
        {
            await getTimes();
            loadDataFromPicker();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// A change in the time picker does the same recompute as a change in the date picker.
    /// </summary>
    private async void te_ReminderDate_TimeChanged(object sender, EventArgs e)
    {
        try
        {
            await getTimes();
            loadDataFromPicker();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }


    /// <summary>
    /// Re-checks the rule before navigating. It then passes the collected values, with nulls for
    /// choices the current type does not use, as Shell navigation parameters to the review route.
    /// </summary>
    private async void btnNextMain_Clicked(object sender, EventArgs e)
    {
        try
        {

            if (isEnableButtonToNext())
            {
                UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
                Dictionary<string, object> parametro = new()
                {
                    { "_qualificationtype", _qualificationtype },
                    { "_resultType", _resultType },
                    { "_pendingType", _pendingType },
                    { "_reminder", _reminder },
                    { "_reminderNote", _reminderNote },
                    { "_actionTaken", _actionTaken },
                    { "_indicators", _indicators },
                    { "myAlertsListChild",myAlertsListChild},
                    { "dtChilds",dtChilds}

                };
                // Fixed route path; its last segment names the review step.
                string route = $"alertsDetailView/alertsDetailPluginsView/qualificationTypeTest/qualificationOptionsView/qualificationReview";
                await Task.Delay(100);
                await Shell.Current.GoToAsync(route, true, parametro);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Decides whether the user may go on. The fixed uuid needs only a pending type. Any other type
    /// needs a result type and then, by list sizes: actions only needs _actionTaken, indicators
    /// only needs _indicators, both need both, and neither needs nothing more. Example: two
    /// actions, no indicators, a result chosen but no action gives false. A null qualification type
    /// or any exception, such as a null list, also gives false.
    /// </summary>
    private bool isEnableButtonToNext()
    {
        try
        {
            if (_qualificationtype != null)
            {
                if (_qualificationtype.uuid == "33E1FC38-E1DB-4994-A96C-3244093DBA63")
                {
                    if (_pendingType != null)
                    {
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("FALTA PENDING TYPE");
                        return false;
                    }
                }
                else
                {
                    if (_resultType != null)
                    {
                        if (_qualificationtype.actionTaken.Count > 0 && _qualificationtype.indicators.Count == 0)
                        {
                            if (_actionTaken != null)
                            {
                                return true;
                            }
                            else
                            {
                                Console.WriteLine("FALTA ACTION TAKEN");
                                return false;
                            }
                        }
                        else if (_qualificationtype.actionTaken.Count == 0 && _qualificationtype.indicators.Count > 0)
                        {
                            if (_indicators != null)
                            {
                                return true;
                            }
                            else
                            {
                                Console.WriteLine("FALTA INDICATORS");
                                return false;
                            }
                        }
                        else if (_qualificationtype.actionTaken.Count > 0 && _qualificationtype.indicators.Count > 0)
                        {
                            if (_actionTaken != null && _indicators != null)
                            {
                                return true;
                            }
                            else if (_actionTaken != null && _indicators == null)
                            {
                                Console.WriteLine("FALTA INDICATORS");
                                return false;
                            }
                            else if (_actionTaken == null && _indicators != null)
                            {
                                Console.WriteLine("FALTA ACTION TAKEN");
                                return false;
                            }
                            else if (_actionTaken == null && _indicators == null)
                            {
                                Console.WriteLine("FALTA ACTION TAKEN e INDICATORS");
                                return false;

                            }
                            return false;
                        }
                        else if (_qualificationtype.actionTaken.Count == 0 && _qualificationtype.indicators.Count == 0)
                        {
                            return true;
                        }

                    }
                    Console.WriteLine("FALTA TYPO DE RESULTADO");
                    return false;
                }

            }
            Console.WriteLine("FALTA QUALIFICATION TYPE");
            return false;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return false;
        }
    }
}
