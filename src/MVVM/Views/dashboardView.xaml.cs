/*
 * Sets up the dashboard page and binds it to a new dashboardVIewModel, so each page instance gets
 * its own view model.
 */
using Microsoft.Maui.Controls;
using Monitor_Mobile.MVVM.ViewModels;

namespace Monitor_Mobile.MVVM.Views;

public partial class dashboardView : ContentPage
{
    public dashboardView()
    {
        InitializeComponent();
        BindingContext = new dashboardVIewModel();
    }
}
