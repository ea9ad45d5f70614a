/*
 * A Shell page shows the role list passed in by navigation and lets the user pick one. A tap
 * stores the chosen role on the current user in the local database and posts a login-tree request
 * to the security server. On success it records the returned user uuid, sets isSelectRole and
 * moves to validateConfigUserView by a route chosen from PreviewPage. A back navigation made
 * before any role succeeds instead restores the previously active user from PreviewUuidUser and
 * dataPreviewLogin. UsuarioActual and the database helpers are created in OnAppearing, so the tap
 * and back paths depend on the page having appeared first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Monitor_Mobile.DBLocal.Table;
using Microsoft.Maui.Controls;
using Monitor_Mobile.Entities;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.Services;
using Acr.UserDialogs;
using Monitor_Mobile.MVVM.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Camera.MAUI;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;

namespace Monitor_Mobile.MVVM.Views;

#region Properties
// Shell fills these properties from navigation query keys with exactly these names; roleList
// becomes the collection's item source in OnAppearing.
[QueryProperty(nameof(roleList), "roleList")]
[QueryProperty(nameof(PreviewPage), "PreviewPage")]
[QueryProperty(nameof(PreviewUuidUser), "PreviewUuidUser")]
[QueryProperty(nameof(dataPreviewLogin), "dataPreviewLogin")]
#endregion

public partial class RoleUserView : ContentPage
{
    string _PreviewPage;
    string _PreviewUuidUser;
    dGetLoginConfig _dataPreviewLogin;
    List<Rolelist> _roleList;
    dGetLoginConfig _UsuarioActual;
    configTableUserDB _configTableUserDB;
    configTableServerDB _readServerInformation;
    configTableUserCredentialDB _configTableUserCredentialDB;
    ApiService _apiService;
    /// <summary>
    /// Stays false until a login tree succeeds; while false, a back navigation restores the
    /// previous user.
    /// </summary>
    bool _isSelectRole = false;

    #region Contructor
    public RoleUserView()
	{     
        try
        {
            // OnDisappearing removes the handler, so OnAppearing adds it again each time the page
            // is shown.
            Shell.Current.Navigating += OnShellNavigating;
        }
        catch (Exception ex)
        {
            // Failures are only logged, so the page is still created even if the handler could not
            // be attached.
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Runs for every Shell navigation while subscribed. Only a Pop raised while no role has been
    /// chosen triggers the restore. Navigation started after a successful selection is ignored
    /// because isSelectRole is already true by then.
    /// </summary>
    private async void OnShellNavigating(object sender, ShellNavigatingEventArgs e)
    {
        if (e.Source == ShellNavigationSource.Pop)
        {
            if (!isSelectRole)
            {
                // Puts back the uuid of the user that was active before this page. updateUserInfo
                // then writes that user's saved login data back to the tables.
                Preferences.Set("UserActive", PreviewUuidUser);
                await updateUserInfo();
            }
        }
    }

    /// <summary>
    /// Restore overload: saves dataPreviewLogin to the user table, copies its token into
    /// eUserInformation and updates the credential table by username. It relies on
    /// configTableUserCredentialDB from OnAppearing. Any exception, including a null
    /// dataPreviewLogin, is logged and swallowed. Nothing is awaited, so it completes
    /// synchronously.
    /// </summary>
    private async Task updateUserInfo()
    {
        try
        {
            configTableUserDB.put(dataPreviewLogin);
            eUserInformation.uuidToken = dataPreviewLogin.uuidToken;

            //save table configTableCredentialDB
            configTableUserCredentialDB.putAfterChangeModule(dataPreviewLogin.username);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    protected override void OnDisappearing()
    {
        // Unsubscribing keeps a hidden page from reacting to Shell navigation; OnAppearing
        // subscribes again.
        base.OnDisappearing();
        // Desuscribirse del evento Navigating
        Shell.Current.Navigating -= OnShellNavigating;
    }

    #endregion

    #region Metodos

    protected override void OnAppearing()
    {
        try
        {
            // Called here rather than in the constructor, so the XAML tree is built again each
            // time the page appears.
            InitializeComponent();

            Title = getTranslation.getTag("T_ListadoDeRoles");

            // Falls back to an empty string when no active user has been stored.
            string UserActive = Preferences.Get("UserActive", string.Empty);

            // Quitarlo antes evita suscribirlo dos veces en la primera aparicion
            Shell.Current.Navigating -= OnShellNavigating;
            // After this line the handler is attached exactly once, whether or not the constructor
            // already attached it.
            Shell.Current.Navigating += OnShellNavigating;

            // users database instance
            configTableUserDB = new configTableUserDB();

            //set table credential instance, el regreso sin rol tambien la usa
            configTableUserCredentialDB = new configTableUserCredentialDB();

            //query information about user
            UsuarioActual = configTableUserDB.getByUuid(UserActive);

            //cargar roles
            cvRoles.ItemsSource = roleList;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    #endregion

    /// <summary>
    /// Items that are not Rolelist are ignored. The loading dialog shown here is hidden by
    /// loginTree on its exits, or by this catch if an exception escapes. The role is saved before
    /// the server call, so it stays stored even if the login tree then fails.
    /// </summary>
    async void cvRoles_Tap(object sender, DevExpress.Maui.CollectionView.CollectionViewGestureEventArgs e)
    {
        try
        {
            Rolelist rolSelect = e.Item as Rolelist;
            if (rolSelect != null)
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));

                //servidor database instance
                readServerInformation = new configTableServerDB();

                //apiservice
                apiService = new ApiService();

                //set table credential instance
                configTableUserCredentialDB = new configTableUserCredentialDB();

                //obtener server
                string server = readServerInformation.get("Security");

                // actualizar datos del usuario
                await updateUserInfo(rolSelect.uuid);

                // hacer login tree
                await loginTree(server, rolSelect.uuid);
            }
        }
        catch (Exception ex)
        {
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Tap overload: stamps the chosen role uuid onto UsuarioActual before saving, because
    /// loginTree reads the role from UsuarioActual.uuidRole. Errors are logged and swallowed, and
    /// it completes synchronously.
    /// </summary>
    private async Task updateUserInfo(string uuidRol)
    {
        try
        {
            UsuarioActual.uuidRole = uuidRol;
            configTableUserDB.put(UsuarioActual);

            //save table configTableCredentialDB
            configTableUserCredentialDB.putAfterChangeModule(UsuarioActual.username);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Posts the user's bridge, language, module, node, role and token plus appName as JSON. For a
    /// server value S the URL becomes S/userInteraction.svc/login/tree/mobile.
    /// </summary>
    private async Task loginTree(string server, string role)
    {

        try
        {

            JObject model = new JObject
            {
                new JProperty("bridge", UsuarioActual.uuidBridge),
                new JProperty("language", UsuarioActual.uuidLanguage),
                new JProperty("module", UsuarioActual.uuidModule),
                new JProperty("organizationNode", UsuarioActual.uuidNode),
                new JProperty("role", UsuarioActual.uuidRole),
                new JProperty("token", UsuarioActual.uuidToken),
                new JProperty("appName", "Mobile")
            };

            string url = $"{server}/userInteraction.svc/login/tree/mobile";

            eResponse response = await apiService.Post<JObject>(url, model);

            // A failed HTTP call shows the t13/t21 translated alert and leaves the page open for
            // another choice.
            if (!response.IsSuccess)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                return;
            }

            //deserializar
            ResponseLoginTree loginTreeResponse = JsonConvert.DeserializeObject<ResponseLoginTree>(response.Result);

            // The server answered but refused the login; its own message is shown.
            if (!loginTreeResponse.success)
            {
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t12"), loginTreeResponse.message, "Ok");
                return;
            }

            //consulta el usuario activo
            string userActive = Preferences.Get("UserActive", string.Empty);
            dGetLoginConfig LoginConfig = configTableUserDB.getByUuid(userActive);

            // The user uuid is stored globally only after the server accepted the role.
            eUserInformation.uuidUser = loginTreeResponse.uuidUser;

            // Set before navigating, so the Navigating events raised by these GoToAsync calls do
            // not restore the previous user.
            isSelectRole = true;
            // For "Nodos" the page pops two levels and then switches to the absolute route; for
            // "Login" it switches directly. Any other value stays on this page, but the loading
            // dialog is still hidden.
            if (PreviewPage == "Nodos")
            {
                await Shell.Current.GoToAsync("../..");
                await Shell.Current.GoToAsync("//validateConfigUserView",false);
            }else if(PreviewPage == "Login")
            {
                await Shell.Current.GoToAsync("//validateConfigUserView", false);
            }

            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }
        catch (Exception ex)
        {
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            Console.WriteLine("No se pudo finaliza el loginTree " + ex.Message);
        }
    }

    #region Properties
    /// <summary>
    /// Each setter returns early when the value is unchanged and raises OnPropertyChanged only on a
    /// real change. String properties compare ordinally, so case matters.
    /// </summary>
    public string PreviewPage
    {
        get => _PreviewPage;
        set
        {
            // Compara los valores como strings
            if (string.Equals(_PreviewPage, value, StringComparison.Ordinal))
                return;

            _PreviewPage = value;
            OnPropertyChanged();
        }
    }

    public string PreviewUuidUser
    {
        get => _PreviewUuidUser;
        set
        {
            // Compara los valores como strings
            if (string.Equals(_PreviewUuidUser, value, StringComparison.Ordinal))
                return;

            _PreviewUuidUser = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Object.Equals falls back to reference equality unless the type overrides Equals. A different
    /// instance with the same content therefore still counts as a change.
    /// </summary>
    public dGetLoginConfig dataPreviewLogin
    {
        get => _dataPreviewLogin;
        set
        {
            if (Object.Equals(_dataPreviewLogin, value))
                return;

            _dataPreviewLogin = value;
            OnPropertyChanged();
        }
    }

    public List<Rolelist> roleList
    {
        get => _roleList;
        set
        {
            if (Object.Equals(_roleList, value))
                return;

            _roleList = value;
            OnPropertyChanged();
        }
    }

    public dGetLoginConfig UsuarioActual
    {
        get => _UsuarioActual;
        set
        {
            if (Object.Equals(_UsuarioActual, value))
                return;

            _UsuarioActual = value;
            OnPropertyChanged();
        }
    }
    #endregion

    #region ObjectsDB
    /// <summary>
    /// Data-access and service helpers are exposed as properties. The tap handler replaces
    /// readServerInformation, apiService and the credential table with fresh instances on every
    /// tap.
    /// </summary>
    public configTableUserDB configTableUserDB
    {
        get => _configTableUserDB;
        set
        {
            if (Object.Equals(_configTableUserDB, value))
                return;

            _configTableUserDB = value;
            OnPropertyChanged();
        }
    }

    public configTableServerDB readServerInformation
    {
        get => _readServerInformation;
        set
        {
            if (Object.Equals(_readServerInformation, value))
                return;

            _readServerInformation = value;
            OnPropertyChanged();
        }
    }

    public configTableUserCredentialDB configTableUserCredentialDB
    {
        get => _configTableUserCredentialDB;
        set
        {
            if (Object.Equals(_configTableUserCredentialDB, value))
                return;

            _configTableUserCredentialDB = value;
            OnPropertyChanged();
        }
    }

    public ApiService apiService
    {
        get => _apiService;
        set
        {
            if (Object.Equals(_apiService, value))
                return;

            _apiService = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Private wrapper so the selection flag follows the same change-notification pattern as the
    /// public properties.
    /// </summary>
    bool isSelectRole
    {
        get => _isSelectRole;
        set
        {
            if (_isSelectRole == value)
                return;

            _isSelectRole = value;
            OnPropertyChanged();
        }
    }

    #endregion

}
