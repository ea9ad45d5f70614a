using Microsoft.Maui.Controls;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.ViewModels;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System;
using System.Threading.Tasks;


namespace Monitor_Mobile.MVVM.Views;

public partial class loginView : ContentPage
{
    private loginViewModel _viewModel;
    private configTableUserCredentialDB _credentialServiceValue;
    public loginViewModel ViewModel
    {
        get => _viewModel;
        set
        {
            if (Equals(_viewModel, value))
            {
                return;
            }
            _viewModel = value;
            OnPropertyChanged();
        }
    }
    private configTableUserDB _userDb { get; }
    private configTableUserCredentialDB _credentialService
    {
        get
        {
            return _credentialServiceValue;
        }
        set
        {
            if (Equals(_credentialServiceValue, value))
            {
                return;
            }
            _credentialServiceValue = value;
            OnPropertyChanged();
        }
    }
    public loginView()
    {
        InitializeComponent();

        ViewModel = new loginViewModel();
        _credentialService = new configTableUserCredentialDB();
        lbl_version.Text = Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString;

        BindingContext = ViewModel;
        Microsoft.Maui.Handlers.EntryHandler.Mapper.AppendToMapping("customEntry", (Handler, view) =>
        {
#if ANDROID
            Handler.PlatformView.SetBackgroundColor(Android.Graphics.Color.Transparent);
            Handler.PlatformView.SetCursorVisible(false);
#endif
        });
    }
    private async void btn_login_Clicked(object sender, EventArgs e)
    {
        string navigationRoute = "//dashboardView";
        await Shell.Current.GoToAsync(navigationRoute, false);
    }
    private async void ContentPage_Loaded(object sender, EventArgs e)
    {
        try
        {
            imgBiometric.IsVisible = await isEnableAndConfigBiometric();
            await Task.Delay(100);
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }catch (Exception ex)
        {
            Console.WriteLine("Fallo al terminar la carga de la pagina " + ex.Message);
        }
    }
    private async Task<bool> isEnableAndConfigBiometric()
    {
        try
        {            
                userCredentialTable_V2 userCredential = _credentialService.get();
                if (userCredential != null)
                {
                    return userCredential.accesBiometric;
                }
                return false;           
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return false;
        }
    }    
    private async void imgBiometric_Clicked(object sender, EventArgs e)
    {  
        if (await CrossFingerprint.Current.IsAvailableAsync())
        {
            var request = new AuthenticationRequestConfiguration(
                getTranslation.getTag("T_ConfigAccessBiometria"), //Titulo Solicitud de acceso
                getTranslation.getTag("T_LoginBiometrics")  //Descripcion
            );
            var result = await CrossFingerprint.Current.AuthenticateAsync(request);
            if (result.Authenticated)
            {
                showAlert.messageToast(getTranslation.getTag("T_AccessGranted"));
                ViewModel.loginBiometric();
            }
            else
            {
                showAlert.messageToast(getTranslation.getTag("T_AccessDenied")); 
            }
        }
        else
        {
            showAlert.Alert("Mensaje", "No configurado la biometria", "ok");
        }
    }
    private async void ContentPage_Appearing(object sender, EventArgs e)
    {      
        try
        {
            await updatePage();
            ViewModel.password = string.Empty;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Fallo al terminar la carga de la pagina " + ex.Message);
        }
    }
    private async Task updatePage(string userName = null) 
    {
        try
        {
            if (userName != null)
            {               
                userCredentialTable_V2 credential = new userCredentialTable_V2();
                credential.uuid = Preferences.Get("UserActive", string.Empty);
                credential.accesBiometric = false;
                credential.name = userName;
                credential.password = string.Empty;
                configTableUserCredentialDB credentialDb = new configTableUserCredentialDB();
                credentialDb.post(credential);
            }
            await changeIdiom.change();
            ViewModel.loadUser();
            imgBiometric.IsVisible = await isEnableAndConfigBiometric();
            ViewModel.IsVisiblePopUp = false;
            ViewModel.getAllUserFromDbLocal();
            if (ViewModel.ListUser.Count > 1)
            {
                icon_Change_user.IsVisible = true;
                return;
            }
            icon_Change_user.IsVisible = false;
        }catch(Exception ex ) { Console.WriteLine(ex.Message); }
    }
    private async void cvUserOrModule_Tap(object sender, DevExpress.Maui.CollectionView.CollectionViewGestureEventArgs e)
    {
        try
        {
            ListUserActive selectedUser = e.Item as ListUserActive;
            if (string.IsNullOrEmpty(selectedUser.uuidUser))
            {
                Preferences.Set("UserActive", string.Empty);
                return;
            }
            Preferences.Set("UserActive", selectedUser.uuidUser);
            ViewModel.loginAutomatic();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

}
