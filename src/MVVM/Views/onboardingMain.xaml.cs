/*
 * Shows a four-item onboarding carousel on first run, or sends the user straight to the login
 * route when the "isOnboardingView" preference is already true. On first run, the constructor sets
 * the button text from a translation lookup and fills the item view with four pages sized to the
 * screen. Each position change recolors four progress bars and shows the next button only on the
 * last item. The button clears the local configuration tables, sets the preference to true and
 * navigates to login.
 */
using Microsoft.Maui.Controls;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.ViewModels;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Monitor_Mobile.DBLocal;
using System.Collections.Generic;
namespace Monitor_Mobile.MVVM.Views;

public partial class onboardingMain : ContentPage
{
    double _screenWidth, _screenHeight;
    /// <summary>
    /// Raises a change notification only when the value actually differs.
    /// </summary>
    public double
        screenWidth
    {
        get => _screenWidth;
        set
        {
            if (_screenWidth == value)
                return;

            _screenWidth = value;
            OnPropertyChanged(nameof(screenWidth));
        }
    }
    public double
        screenHeight
    {
        get => _screenHeight;
        set
        {
            if (_screenHeight == value)
                return;

            _screenHeight = value;
            OnPropertyChanged(nameof(screenHeight));
        }
    }
    /// <summary>
    /// Equals on a List compares references, so assigning any new list always notifies.
    /// </summary>
    List<onboardingModel> _pages;
    public List<onboardingModel>
        pages
    {
        get => _pages;
        set
        {
            if (Equals(_pages, value))
                return;

            _pages = value;
            OnPropertyChanged(nameof(pages));
        }
    }
    public onboardingMain()
    {
        // When the flag is true, InitializeComponent is skipped, so the named elements stay unset.
        // cambiarMain is started without await, so the constructor returns before navigation
        // finishes.
        if(!Preferences.Get("isOnboardingView", false))
        {
            InitializeComponent();
            getAllTraslation();
            createRows();
        }else 
        {
            cambiarMain();
        }
        
    }
    private void createRows()
    {
        try
        {
            //Obtener el ancho de la pantalla 
            this.screenWidth = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
            // Together these reserve 170 units for the margin, the dots row and the next-button
            // row.
            double _marginHeight = 20, _gridHeightDots = 90,  _gridHeightnext = 60;
            this.screenHeight = DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.Current.MainDisplayInfo.Density;
            // For example, 2400 px at density 2.75 is about 872.7, minus 170 gives about 702.7 for
            // the item view.
            this.screenHeight -= (_marginHeight + _gridHeightDots + _gridHeightnext);
            this.onboarding.HeightRequest = screenHeight;
            this.onboarding.ItemsSource = pages = new List<onboardingModel>()
            {
                new onboardingModel
                {
                    // Each item is 5 units shorter than the item view's requested height. The
                    // pages appear in order 1 to 4, matching positions 0 to 3.
                    page = new onboarding1View(),
                    height = screenHeight - 5,
                    width = screenWidth
                },
                new onboardingModel
                {
                    page = new onboarding2View(),
                    height = screenHeight - 5,
                    width = screenWidth
                },
                new onboardingModel
                {
                    page = new onboarding3View(),
                    height = screenHeight - 5,
                    width = screenWidth
                },
                new onboardingModel
                {
                    page = new onboarding4View(),
                    height = screenHeight - 5,
                    width = screenWidth
                },

            };
            
        }
        catch (System.Exception ex)
        {
            // A layout failure is only logged, so the page may show with no items.
            System.Console.WriteLine(ex.Message);
        }
    }
    private void getAllTraslation()
    {
        try
        {
            this.BTNnext.Text = getTranslation.getTag("T_Onboarding4_btn");
        }
        catch (System.Exception ex)
        {
            System.Console.WriteLine(ex.Message);
        }
    }
    private async Task cambiarMain()
    {
        try
        {
            
            // The flag is checked again here, so navigation happens only while it is true.
            if (Preferences.Get("isOnboardingView", false))
            {
                // The "//" prefix makes this an absolute Shell route, and false turns off the
                // transition animation.
                string path = "//loginView";
                await Shell.Current.GoToAsync(path, false);
            }
        }
        catch (System.Exception ex)
        {
            System.Console.WriteLine("No se pudo navegaar hacia el login " + ex.Message);
        }

    }

    private void onboarding_PositionChanged(object sender, PositionChangedEventArgs e)
    {
        try
        {
            // The button is hidden first so that only position 3 makes it visible again.
            this.BTNnext.IsVisible = false;
            // Every swipe resets the flag to false, so it ends up true only after the button is
            // pressed.
            Preferences.Set("isOnboardingView", false);
            // Position n turns bars 0 through n white and the rest gray; for example, at position
            // 2, PB0 to PB2 are white and PB3 is gray.
            if (this.onboarding.Position == 0)
            {
                PB0.ProgressColor = Colors.White;
                PB1.ProgressColor = Colors.Gray;
                PB2.ProgressColor = Colors.Gray;
                PB3.ProgressColor = Colors.Gray;
            }
            else if (this.onboarding.Position == 1)
            {
                PB0.ProgressColor = Colors.White;
                PB1.ProgressColor = Colors.White;
                PB2.ProgressColor = Colors.Gray;
                PB3.ProgressColor = Colors.Gray;
            }
            else if (this.onboarding.Position == 2)
            {
                PB0.ProgressColor = Colors.White;
                PB1.ProgressColor = Colors.White;
                PB2.ProgressColor = Colors.White;
                PB3.ProgressColor = Colors.Gray;
            }
            else if (this.onboarding.Position == 3)
            {
                PB0.ProgressColor = Colors.White;
                PB1.ProgressColor = Colors.White;
                PB2.ProgressColor = Colors.White;
                PB3.ProgressColor = Colors.White;
                this.BTNnext.IsVisible = true;
            }


            
        }
        catch (System.Exception ex) 
        { 
            System.Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Exceptions are caught here because an async void handler cannot pass them to a caller.
    /// </summary>
    private async void BTNnext_Clicked(object sender, System.EventArgs e)
    {
        try
        {
            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
            await clearDbLocal();
            // The flag is set after clearing, so later launches skip onboarding and go straight to
            // login.
            Preferences.Set("isOnboardingView", true);
            string path = "//loginView";
            await Shell.Current.GoToAsync(path, false);

        }
        catch (System.Exception ex) 
        {
            System.Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Deletes four local configuration tables in order. If one throws, the remaining deletes are
    /// skipped and the error is only logged, so the click handler still sets the flag and
    /// navigates.
    /// </summary>
    private async Task clearDbLocal()
    {
        try
        {
            configTableServerDB dbServerConfig = new configTableServerDB();
            configTableUserDB dbUserConfig = new configTableUserDB();
            configTableViewerAlertConfig dbViewerAlertConfig = new configTableViewerAlertConfig();
            configTableUserCredentialDB dbUserCredtial = new configTableUserCredentialDB();
            dbServerConfig.delete();
            dbUserConfig.delete();
            dbViewerAlertConfig.delete();
            dbUserCredtial.delete();


            // Marks the configuration as not saved, since the stored tables were just removed.
            Preferences.Set("isSavedConfiguration", false);
        }
        catch (System.Exception ex)
        {
            System.Console.WriteLine(ex.Message);
        }
    }
}
