/*
 * A Shell page for choosing a pending type. The caller's navigation query fills the list and the
 * current choice. On appearing, the page binds that list and highlights the entry whose uuid
 * matches the current choice. Tapping an entry navigates back one level, sending the tapped item
 * under the "pendingType" key.
 */
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using System.Collections.Generic;

namespace Monitor_Mobile.MVVM.Views;

[QueryProperty(nameof(listPendingType), nameof(listPendingType))]
[QueryProperty(nameof(Pendingtype), "pendingType")]

public partial class qualificationTypePendingView : ContentPage
{
    private List<Pendingtype> _listPendingType;
    public List<Pendingtype> listPendingType
    {
        get => _listPendingType;
        set
        {
            // Returning early on an equal value skips a change notification that would only rebind
            // the same data.
            if (Equals(_listPendingType, value)) return;
            _listPendingType = value;
            OnPropertyChanged();
        }
    }
    private Pendingtype _Pendingtype;
    public Pendingtype Pendingtype
    {
        get => _Pendingtype;
        set
        {
            if (Equals(_Pendingtype, value)) return;
            _Pendingtype = value;
            OnPropertyChanged();
        }
    }

    public qualificationTypePendingView()
	{
		InitializeComponent();
        getAllTranslation();
    }
    void getAllTranslation()
    {
        try
        {
            Title = getTranslation.getTag("T_PendingTypeSelect");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    protected async override void OnAppearing()
    {
        try
        {
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            // Clearing the source first makes the view rebind even when the same list instance is
            // assigned again.
            cvPendingType.ItemsSource = null;
            cvPendingType.ItemsSource = listPendingType;
            if (Pendingtype != null)
            {
                // The match uses uuid rather than reference, because the passed choice may be a
                // separate instance; if nothing matches, FirstOrDefault yields null and no row is
                // selected.
                var itemToSelect = listPendingType.Where(item => item.uuid == Pendingtype.uuid).FirstOrDefault();
                // Resetting to null first ensures that assigning an equal item still updates the
                // highlighted row.
                cvPendingType.SelectedItem = null;
                cvPendingType.SelectedItem = itemToSelect;
            }
            await Task.Delay(100);
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private async void cvPendingType_Tap(object sender, DevExpress.Maui.CollectionView.CollectionViewGestureEventArgs e)
    {
        try
        {
            var tappedPending = e.Item as Pendingtype;
            if (tappedPending != null)
            {
                var parametro = new Dictionary<string, object>()
                {
                    { "pendingType",tappedPending }
                };
                var route = $"..";
                await Task.Delay(10);
                // The route ".." pops this page, and the dictionary delivers the tapped item under
                // the key this page reads as Pendingtype.
                await Shell.Current.GoToAsync(route, false, parametro);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
}
