/*
 * Signs a user in to a security server from the login screen, using either the typed name and
 * password or the stored credential row for biometric and automatic sign-in. login checks the
 * configuration and the input. getDataLogin encrypts the password with the active user's public
 * key. loginApi posts the first request and checks that the user's module allows mobile.
 * updateUserInfo and loginTree then store the returned node, role and token and navigate on. The
 * flags _isAccessFromBiometric and _isAccesAUtomatic pick the stored or the typed password and are
 * cleared when a server call fails or answers success false. The active local user is the row
 * whose uuid matches the "UserActive" preference, and each step reads it again.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Windows.Input;
using Monitor_Mobile.Entities;
using Monitor_Mobile.Services;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Maui.Controls;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.MVVM.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Acr.UserDialogs;
using Monitor_Mobile.DBLocal.Table;
using Table = Monitor_Mobile.DBLocal.Table;
using encryptModel = Monitor_Mobile.MVVM.Models.encryptModel;
using System.Net.NetworkInformation;
using Microsoft.Maui.Animations;

namespace Monitor_Mobile.MVVM.ViewModels
{
    public class loginViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region Nuevas Variables
        /// <summary>
        /// Copied by loginBiometric from the stored row's accesBiometric flag. When true, login
        /// accepts the demo user without the demo password, and getDataLogin sends
        /// _passwordBiometric instead of the typed password.
        /// </summary>
        private bool _isAccessFromBiometric { get; set; }
        /// <summary>
        /// Credential row last read by loginAutomatic or loginBiometric; its name fills user and
        /// its password fills _passwordBiometric.
        /// </summary>
        private Table.userCredentialTable_V2 _credencialUser { get; set; }
        /// <summary>
        /// Password taken from the stored credential. valiateCredential counts it as a password, so
        /// a stored-credential sign-in passes validation with an empty password field.
        /// </summary>
        private string _passwordBiometric { get; set; }
        /// <summary>
        /// Set to true on each loginAutomatic call. Together with _isAccessFromBiometric it makes
        /// getDataLogin and loginTree use the stored password rather than the typed one.
        /// </summary>
        private bool _isAccesAUtomatic { get; set; }
        #endregion
        #region Variables
        /// <summary>
        /// Backing field for IsVisiblePopUp, the user-switching popup; starts closed.
        /// </summary>
        private bool _isVisiblePopup = false;
        /// <summary>
        /// Servidor de la demo; la variable de entorno MONITOR_DEMO_SERVER lo cambia.
        /// </summary>
        public static string urlDemoServer => Environment.GetEnvironmentVariable("MONITOR_DEMO_SERVER") ?? "https://monitor-server.example:60000";

        #endregion

        #region CamposDeLaVista
        public string user { get; set; } = string.Empty;
        /// <summary>
        /// Labels are translated here at construction and set again by loadUser once
        /// changeIdiom.change has completed.
        /// </summary>
        public string userPlaceholder { get; set; } = getTranslation.getTag("t3");
        public string password { get; set; } = string.Empty;
        public string passwordPlaceholder { get; set; } = getTranslation.getTag("t4");
        public string btnLogin { get; set; } = getTranslation.getTag("t5");
        public string TextTitleSelectUser { get; set; } = getTranslation.getTag("FaltaTag");
        #endregion

        #region Comandos
        //Comandos hacIA LA VISTA
        /// <summary>
        /// Este comando es para ir a la pagina DEL ESCANEO QR
        /// </summary>
        public ICommand goToQrPageCommand { get; private set; }
        /// <summary>
        /// Runs login, the path for a typed name and password.
        /// </summary>
        public ICommand loginCommand { get; private set; }
        /// <summary>
        /// Bound to OpenViewUser, which opens the stored-users page or offers to add a user.
        /// </summary>
        public ICommand ShowchangeModuleOrUserCommand { get; private set; }
        public ICommand ClosechangeModuleOrUserCommand { get; private set; }
        public ICommand ChangeUserOrModuleCommand { get; private set; }

        #endregion

        #region Instanciacion de entidades o Objetos
        private configTableUserDB readUserInformation { get; set; }
        private configTableServerDB readServerInformation { get; set; }
        private ApiService apiService { get; }
        private configTableUserCredentialDB _credentialService { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Commands are created first, then the database helpers. loadUser and
        /// getAllUserFromDbLocal use those helpers, so they must exist before either is called.
        /// </summary>
        public loginViewModel()
        {
            try
            {

                goToQrPageCommand = new Command(goToPagePreviewScan);
                loginCommand = new Command(login);
                ShowchangeModuleOrUserCommand = new Command(OpenViewUser);
                ClosechangeModuleOrUserCommand = new Command(ClosechangeModuleOrUser);

                readUserInformation = new configTableUserDB();
                readServerInformation = new configTableServerDB();
                _credentialService = new configTableUserCredentialDB();
                apiService = new ApiService();

                // Started without waiting; loadUser awaits change again before it reads the
                // translated labels.
                changeIdiom.change().ConfigureAwait(false);
                // loadUser is async void, so the constructor returns before the stored name and
                // labels are set.
                loadUser();
                getAllUserFromDbLocal();

            }
            catch (Exception e)
            {
                UserDialogs.Instance.HideLoading();
                Console.WriteLine("Fallo al iniciar el view model: " + e.Message);

            }
        }
        #endregion

        #region Metodos
        /// <summary>
        /// Fills user with the name from the stored credential row and refreshes the three labels
        /// after the language change. Errors only hide the loading dialog and are logged.
        /// </summary>
        public async void loadUser()
        {
            try
            {
                await changeIdiom.change();



                // Without a credential row the user is left empty and the labels are still translated.
                this.user = _credentialService.get()?.name;
                btnLogin= getTranslation.getTag("t5");
                userPlaceholder= getTranslation.getTag("t3");
                passwordPlaceholder = getTranslation.getTag("t4"); 
            }
            catch (Exception e)
            {
                UserDialogs.Instance.HideLoading();
                Console.WriteLine("No se obtuvo el usuario " + e.Message);

            }
        }

        /// <summary>
        /// Navigates to the QR scan route without animation; a navigation error is only logged.
        /// </summary>
        private async void goToPagePreviewScan()
        {
            try
            {

                var goToQrPage = "qrScanPreview";
                await Shell.Current.GoToAsync(goToQrPage, false);

            }
            catch (Exception e)
            {
                UserDialogs.Instance.HideLoading();
                Console.WriteLine("No se pudo navegar hacia la pagina de scan QR " + e.Message);

            }
        }
        /// <summary>
        /// Metodo para iniciar sesion sin biometria
        /// </summary>
        /// 
        public void loginAutomatic()
        {
            try
            {
                // Set before the credential is read, so getDataLogin will encrypt
                // _passwordBiometric rather than the password field.
                _isAccesAUtomatic = true;
                _credencialUser = _credentialService.get();
                if (_credencialUser != null)
                {
                    // A stored row with a null uuid leads to no sign-in; only a console message is
                    // written.
                    if (_credencialUser.uuid == null)
                    {
                        Console.WriteLine("Aqui se va a mostrar un mensaje de que debe de ingresar cfredenciales aunquesea una vez");
                    }
                    else
                    {
                        this.user = _credencialUser.name;
                        _passwordBiometric = _credencialUser.password;

                        // With biometric access enabled on the row, sign-in runs at once with the
                        // stored password. Otherwise only the popup is closed, and the name stays
                        // filled in user for manual entry.
                        if(_credencialUser.accesBiometric)
                        {
                            login();
                        }
                        else
                        {
                            ClosechangeModuleOrUser();
                        }


                    }

                }
            }
            catch (Exception E)
            {
                Console.WriteLine(E.Message);

            }

        }
        /// <summary>
        /// Metodo para iniciar sesion con la biometria
        /// </summary>
        public async void loginBiometric()
        {
            try
            {
                // Same lookup as loginAutomatic, but the biometric flag comes from the row instead
                // of the automatic flag being set.
                _credencialUser = _credentialService.get();
                if (_credencialUser != null)
                {
                    if (_credencialUser.uuid == null)
                    {
                        Console.WriteLine("Aqui se va a mostrar un mensaje de que debe de ingresar cfredenciales aunquesea una vez");
                    }
                    else
                    {
                        this.user = _credencialUser.name;
                        _passwordBiometric = _credencialUser.password;
                        // Copied rather than forced to true. When the row has accesBiometric false
                        // (and the automatic flag is unset), getDataLogin encrypts the typed
                        // password field even though _passwordBiometric was loaded.
                        _isAccessFromBiometric = _credencialUser.accesBiometric;
                        login();
                    }

                }
            }
            catch (Exception e)
            {
                UserDialogs.Instance.HideLoading();
                Console.WriteLine("Fallo en el metodo loginBiometric " + e.Message);

            }

        }

        /// <summary>
        /// Login en la primera parte
        /// </summary>
        public async void login()
        {

            try
            {
                 // Awaited before every sign-in attempt; an exception from it lands in the catch
                 // below and no sign-in is made.
                 await serviceMonitorPlus.getLastestVersion(0);

                // When the preference is true, the normal path runs. When it is false or missing,
                // only the demo credentials are accepted and any other input gets the
                // not-configured alert.
                if (Preferences.Get("isSavedConfiguration", false))
                {
                    // valiateCredential shows its own alert on failure, so a false result just
                    // ends here, with the loading dialog hidden below.
                    if (valiateCredential())
                    {
                        UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));

                        await (getDataLogin());

                    }

                }
                else
                {
                    // The user name is compared lower-cased, so any casing of the demo name
                    // matches. The password check is skipped when _isAccessFromBiometric is true.
                    if (
                        user.ToLower() == "demouser@88"
                        && (password == "<DEMO_PASSWORD>"
                        || _isAccessFromBiometric == true))
                    {

                        // The demo configuration is fetched only when no local row matches
                        // UserActive, so later demo sign-ins reuse the stored row.
                        if (readUserInformation.getByUuid(Preferences.Get("UserActive", string.Empty)) == null)
                        {
                            qrViewModel demoQrViewModel = new qrViewModel();

                            eDatosQr demoQrData = new eDatosQr
                            {
                                srv = urlDemoServer,
                                uuidToken = "<DEMO_APP_TOKEN>",
                            };
                            

                            UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
                            await demoQrViewModel.GetLoginConfig(demoQrData, true);
                        }


                        // Runs whether or not the configuration was just fetched. getDataLogin
                        // reads the active row again, so a row still missing after GetLoginConfig
                        // ends in its catch.
                        await getDataLogin();
                    }
                    else
                        showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("T_AmbienteNoConfigurado"), "Ok");
                }

                // Reached after the awaited steps on every path out of the try, including after
                // loginTree has already started navigation.
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception e)
            {
                UserDialogs.Instance.HideLoading();
                Console.WriteLine("Fallo en el metodo login " + e.Message);

            }

        }

        /// <summary>
        /// Gathers the Security server URL, the active row's bridge and public key, the device
        /// fingerprint and the encrypted password, then hands them to loginApi.
        /// </summary>
        private async Task getDataLogin()
        {
            try
            {
                // A missing active row makes the property access below throw; the catch then
                // clears both flags and hides the loading dialog.
                var UsuarioActual = readUserInformation.getByUuid(Preferences.Get("UserActive", string.Empty));
                var SecurityMonitor = readServerInformation.get("Security");

                // The stored password is chosen when either flag is set, otherwise the typed one.
                // It is encrypted with the active row's publicKey before it leaves the device;
                // "Mobile" is sent as the app name.
                await loginApi(SecurityMonitor, user, UsuarioActual.uuidBridge, fingerPrintDeviceModel.getDeviceFingerprint(), "Mobile",
                                  encryptModel.EncryptPlus.EncryptText((_isAccessFromBiometric|| _isAccesAUtomatic) ? _passwordBiometric : password, UsuarioActual.publicKey));

            }
            catch (Exception e)
            {
                Console.WriteLine("No se pudo obtener toda la informacion para consumir el servicio " + e.Message);
                _isAccessFromBiometric = false;
                _isAccesAUtomatic = false;
                UserDialogs.Instance.HideLoading();

            }
        }

        /// <summary>
        /// First sign-in step. The password parameter arrives already encrypted. On success it
        /// chooses between the role page and loginTree; on failure it alerts and logs the exchange.
        /// </summary>
        private async Task loginApi(string server, string user, string bridge, string fingerPrint,
            string appName, string password)
        {
            try
            {



                // This local instance hides the field of the same name for the rest of the method;
                // it reads the same active row.
                configTableUserDB readUserInformation = new configTableUserDB();
                Table.dGetLoginConfig dataPreviewLogin = new Table.dGetLoginConfig();
                // Captured before updateUserInfo changes the row, and passed unchanged to
                // RoleUserView.
                dataPreviewLogin = readUserInformation.getByUuid(Preferences.Get("UserActive", string.Empty));


                var loginRequest = new requestLogin()
                {
                    user = user,
                    bridge = bridge,
                    fingerPrintDeviceId = fingerPrint,
                    appName = appName,
                    password = password
                };

                var url = $"{server}/userInteraction.svc/login";
                JsonConvert.SerializeObject(loginRequest);
                Console.WriteLine("Break");
                var response = await apiService.Post<requestLogin>(url, loginRequest);

                // A transport failure gives the generic t21 alert and logs the response with a
                // null request body.
                if (!response.IsSuccess)
                {
                    Console.WriteLine("No se puedo acceder a la api " + response.Message);
                    _isAccessFromBiometric = false;
                    _isAccesAUtomatic = false;
                    UserDialogs.Instance.HideLoading();
                    showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("t21"), "Ok");
                    serviceMonitorPlus.sendLogApiInformation(url, null, JsonConvert.SerializeObject(response));

                    return;
                }
                // response.Result holds the JSON body; a reply the server marks unsuccessful shows
                // the server's own message.
                var loginResponse = JsonConvert.DeserializeObject<eDatosResponseLogin>(response.Result);

                if (!(loginResponse.success))
                {
                    UserDialogs.Instance.HideLoading();
                    _isAccessFromBiometric = false;
                    _isAccesAUtomatic = false;
                    showAlert.Alert(getTranslation.getTag("t12"), loginResponse.message, "Ok");
                    serviceMonitorPlus.sendLogApiInformation(url, null, JsonConvert.SerializeObject(response));


                    return;
                }

                // Finds the module whose uuid equals the active row's uuidModule and reads its
                // mobile flag. FirstOrDefault yields false when no module matches, which leads to
                // the access-denied branch.
                if (loginResponse.organizationNode.moduleList.Where(m => m.uuid == readUserInformation.getByUuid(Preferences.Get("UserActive", string.Empty)).uuidModule).Select(m => m.mobile).FirstOrDefault())
                {
                    // Stored globally before updateUserInfo runs, because updateUserInfo copies
                    // eUserInformation.uuidToken into the row.
                    eUserInformation.uuidToken = loginResponse.token;
                    serviceMonitorPlus.sendUserInformation(true);

                    Table.dGetLoginConfig dataUser = readUserInformation.getByUuid(Preferences.Get("UserActive", string.Empty));

                    // A different name than the one saved on the row means this row is being used
                    // by a new user, so node, role and name are rewritten.
                    if (dataUser.username != user)
                    {
                        await updateUserInfo(dataUser, loginResponse);

                        // A user that differs from the stored one is sent to pick a role only when
                        // the user's module offers more than one role; with exactly one role,
                        // updateUserInfo has already stored roleList[0], so loginTree can go
                        // straight on.
                        var roleList = loginResponse.organizationNode.moduleList.First(m => m.uuid == dataUser.uuidModule).roleList;
                        if (roleList.Count > 1)
                        {
                            var goToRoleUserView = "RoleUserView";
                            var QueryParameters = new Dictionary<string, object>
                                {
                                    { "roleList", roleList},
                                    { "PreviewPage", "Login"},
                                    { "PreviewUuidUser", dataUser.uuidUser},
                                    { "dataPreviewLogin", dataPreviewLogin},

                                };
                            // The typed password is stored here, as loginTree does, since RoleUserView's
                            // login tree has none; the node switch signs in again with it.
                            _credentialService.put(false, (_isAccessFromBiometric || _isAccesAUtomatic) ? _passwordBiometric : this.password);
                            await Shell.Current.GoToAsync(goToRoleUserView, animate: false, QueryParameters);



                        }
                        else
                        {
                            // The password argument here is this method's parameter, which is the
                            // encrypted value.
                            await loginTree(password, loginResponse.token);
                        }
                    }
                    else
                    {
                        // Same user as the stored row: updateUserInfo only refreshes the token
                        // before the second step.
                        await updateUserInfo(dataUser, loginResponse);

                        await loginTree(password, loginResponse.token);

                    }



                }
                else
                {

                    // The module is not marked for mobile. Both the request and the response are
                    // logged, and the flags are left as they were.
                    UserDialogs.Instance.HideLoading();
                    showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("T_AccesoDenegado"), "Ok");

                    serviceMonitorPlus.sendLogApiInformation(url, JsonConvert.SerializeObject(loginRequest), JsonConvert.SerializeObject(loginResponse));


                }

            }
            catch (Exception e)
            {
                // Any exception, such as a null response body or a failed First lookup, ends with
                // the generic t21 alert.
                Console.WriteLine("No se pudo consumir el servicio loginApi " + e.Message);
                _isAccessFromBiometric = false;
                _isAccesAUtomatic = false;
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("t21"), "Ok");
            }
        }


        /// <summary>
        /// Mutates the given row and saves it with put. When the name changed, it also records the
        /// new user in the credential table via putAfterChangeModule.
        /// </summary>
        private async Task updateUserInfo(Table.dGetLoginConfig UsuarioActual, eDatosResponseLogin eDatosResponseLogin)
        {

            try
            {
                if (UsuarioActual.username != user)
                {
                    UsuarioActual.nameNode = eDatosResponseLogin.organizationNode.name;
                    UsuarioActual.uuidNode = eDatosResponseLogin.organizationNode.uuid[0];
                    UsuarioActual.username = user;
                    // Indexes [0] on uuid and on the user's module's roleList assume the response
                    // always carries at least one of each; an empty list throws here and the catch
                    // leaves the row unsaved.
                    UsuarioActual.uuidRole = eDatosResponseLogin.organizationNode.moduleList.First(m => m.uuid == UsuarioActual.uuidModule).roleList[0].uuid;

                    _credentialService.putAfterChangeModule(user);
                }

                // The token is refreshed whether or not the name changed.
                UsuarioActual.uuidToken = eUserInformation.uuidToken;

                readUserInformation.put(UsuarioActual);



            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);

            }
        }

        /// <summary>
        /// Second sign-in step. It posts the active row's bridge, language, module, node and role
        /// with the global token, then saves the credential and token and navigates on.
        /// </summary>
        private async Task loginTree(string passwordEncrytp, string uuidToken)
        {

            try
            {
                var UsuarioActual = readUserInformation.getByUuid(Preferences.Get("UserActive", string.Empty));

                // The token sent here is eUserInformation.uuidToken, which loginApi set to the
                // same value it passes as uuidToken.
                JObject bodyParameters = new JObject
                {
                    new JProperty("bridge", UsuarioActual.uuidBridge),
                    new JProperty("language", UsuarioActual.uuidLanguage),
                    new JProperty("module", UsuarioActual.uuidModule),
                    new JProperty("organizationNode", UsuarioActual.uuidNode),
                    new JProperty("role", UsuarioActual.uuidRole),
                    new JProperty("token", eUserInformation.uuidToken),
                    new JProperty("appName", "Mobile"),
                };

                // The Security server URL is read again from the server table rather than passed
                // in.
                var url = $"{readServerInformation.get("Security")}" + "/userInteraction.svc/login/tree/mobile";

                var response = await apiService.Post<JObject>(url, bodyParameters);

                if (!response.IsSuccess)
                {
                    UserDialogs.Instance.HideLoading();
                    _isAccessFromBiometric = false;
                    _isAccesAUtomatic = false;
                    showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                    serviceMonitorPlus.sendLogApiInformation(url, null, JsonConvert.SerializeObject(response));

                    return;
                }

                // A reply marked unsuccessful shows the server's message and stops before any
                // local write.
                var responseLoginTree = JsonConvert.DeserializeObject<ResponseLoginTree>(response.Result);

                if (!responseLoginTree.success)
                {
                    UserDialogs.Instance.HideLoading();
                    _isAccessFromBiometric = false;
                    _isAccesAUtomatic = false;
                    showAlert.Alert(getTranslation.getTag("t12"), responseLoginTree.message, "Ok");
                    serviceMonitorPlus.sendLogApiInformation(url, null, JsonConvert.SerializeObject(response));

                    return;
                }

                // Read again after the post so the uuidUser used below reflects the row as saved
                // by updateUserInfo.
                var UsuarioActual2 = readUserInformation.getByUuid(Preferences.Get("UserActive", string.Empty));

                var userCredentialTable = new configTableUserCredentialDB();

                // Read before put so the existing biometric flag and stored password can be
                // carried over.
                var CreedentialsTable = userCredentialTable.get();
                // The biometric flag is kept only when the same user who owns the stored
                // credential signs in again; a different user always resets it to false. On a
                // biometric or automatic sign-in the stored password is written back instead of
                // the typed one.
                userCredentialTable.put(CreedentialsTable != null ? (user == CreedentialsTable.name ? CreedentialsTable.accesBiometric : false) : false, (_isAccessFromBiometric || _isAccesAUtomatic) ? CreedentialsTable.password : password);

                userCredentialTable.get();

                // The uuidUser from the tree response goes to the global state, while the token is
                // written to the row keyed by the local row's uuidUser.
                eUserInformation.uuidUser = responseLoginTree.uuidUser;
                updateUserActive(UsuarioActual2.uuidUser, uuidToken);

                
                // The "//" prefix makes this an absolute Shell route, replacing the navigation
                // stack with the config validation page.
                await Shell.Current.GoToAsync("//validateConfigUserView", false);
                UserDialogs.Instance.HideLoading();

            }
            catch (Exception e)
            {

                UserDialogs.Instance.HideLoading();
                Console.WriteLine("No se pudo finaliza el loginTree " + e.Message);

            }
        }

        /// <summary>
        /// Writes the session token onto the local row with the given uuidUser through putToken;
        /// errors are only logged.
        /// </summary>
        private void updateUserActive(string uuidUser, string uuidToken)
        {
            try
            {

                configTableUserDB readUserInformation = new configTableUserDB();
                var debug = readUserInformation.getByUuid(uuidUser);

                readUserInformation.putToken(uuidToken, uuidUser);
                var debug2 = readUserInformation.getByUuid(uuidUser);

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);

            }
        }

        /// <summary>
        /// Returns true only when user is non-empty and either the typed password or
        /// _passwordBiometric is non-empty. For example, user "a" with an empty password field and
        /// a stored password "x" passes.
        /// </summary>
        private bool valiateCredential()
        {
            try
            {
                if (!(string.IsNullOrEmpty(user)) && ((!(string.IsNullOrEmpty(password)) || (!(string.IsNullOrEmpty(_passwordBiometric ))))))
                {
                    return true;
                }
                else if ((string.IsNullOrEmpty(user)) && ((!(string.IsNullOrEmpty(password)) || (!(string.IsNullOrEmpty(_passwordBiometric))))))
                {
                    showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("t14"), "Ok");
                    return false;
                }
                else if (!(string.IsNullOrEmpty(user)) && ((string.IsNullOrEmpty(password)) || (string.IsNullOrEmpty(_passwordBiometric))))
                {
                    showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("t15"), "Ok");
                    return false;
                }
                else if ((string.IsNullOrEmpty(user)) && ((string.IsNullOrEmpty(password)) || (string.IsNullOrEmpty(_passwordBiometric))))
                {
                    showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("t14")+ " ", "Ok");
                }
                return false;

            }
            catch (Exception e)
            {
                Console.WriteLine("Fallo al validar credenciales " + e.Message);
                return false;
            }

        }

        #endregion




        #region NuevosCambiosParaDesarrollo

        /// <summary>
        /// Opened by changeModuleOrUser and closed by ClosechangeModuleOrUser; setting the same
        /// value again does nothing.
        /// </summary>
        public bool IsVisiblePopUp
        {
            get => _isVisiblePopup;
            set
            {
                if (_isVisiblePopup == value) return;
                _isVisiblePopup = value;

            }
        }


        private List<ListUserActive> _listUser = new List<ListUserActive>();

        /// <summary>
        /// Filled by getAllUserFromDbLocal; the setter skips a value equal to the current list.
        /// </summary>
        public List<ListUserActive> ListUser
        {
            get => _listUser;
            set
            {
                if (Equals(_listUser, value))
                    return;

                _listUser = value;

            }
        }

        private ListUserActive _userSelect;

        public ListUserActive UserSelect
        {
            get => _userSelect;
            set
            {
                if (Equals(_userSelect, value))
                    return;

                _userSelect = value;
               
            }
        }

        /// <summary>
        /// Opens the popup and reloads ListUser when it is null or empty. It then preselects the
        /// row whose uuidUser equals UserActive; UserSelect becomes null when none matches.
        /// </summary>
        private void changeModuleOrUser()
        {
            try
            {
                

                IsVisiblePopUp = true;

              

                if (ListUser == null || ListUser.Count == 0)
                {
                    getAllUserFromDbLocal();
                }



                if (ListUser.Count > 0)
                {
                    this.UserSelect = ListUser.Where(x => x.uuidUser == Preferences.Get("UserActive", String.Empty)).FirstOrDefault();
                }
             
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Only hides the popup; loginAutomatic also calls it when the stored row lacks biometric
        /// access.
        /// </summary>
        private void ClosechangeModuleOrUser()
        {

            try
            {
                IsVisiblePopUp = false;
                   

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Projects each stored user row into a ListUserActive entry, mapping userFullName to
        /// fullName. On an exception the previous list is kept.
        /// </summary>
        public void getAllUserFromDbLocal()
        {
            try
            {
                configTableUserDB database = new configTableUserDB();
                ListUser = database.getAll()
                    .Select(user => new Table.ListUserActive
                    {
                        uuidUser = user.uuidUser,
                        username = user.username,
                        ValueServer = user.ValueServer,
                        nameModule = user.nameModule,
                        fullName = user.userFullName
                    })
                    .ToList();
                    
                
                

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);

            }

        }

        #endregion

        /// <summary>
        /// Replaced with a new instance on each OpenViewUser call.
        /// </summary>
        public configViewModel configViewModel { get; set; } = new configViewModel();
        private configTableUserDB _readUserInformation { get; set; } = new configTableUserDB();

        /// <summary>
        /// Carga el objeto user a la sesion, para poder regresar a la pagina y el meta dato necesario
        /// </summary>
        public async void OpenViewUser()
        {
            try
            {

                

                
                this.configViewModel = new configViewModel();
                this._readUserInformation = new configTableUserDB();
                List<Table.dGetLoginConfig> listadoDeUsuarios = this._readUserInformation.getAll();                
                
                // With two or more stored users, the stored-users page opens in user mode with
                // Login as the return page. With one user or none, a fixed dialog asks whether to
                // add a user and, on Yes, opens the QR scan route.
                if (listadoDeUsuarios.Count > 1) 
                {
                    var goToNodeAndUsersPage = "NodeAndUsersView";
                    var QueryParameters = new Dictionary<string, object>
                                {
                                    { "listadoDeUsers", listadoDeUsuarios},
                                    { "tipoLista", "Usuarios"},
                                    { "PreviewPage", "Login"},
                                };

                    await Shell.Current.GoToAsync(goToNodeAndUsersPage, animate: false, QueryParameters);                    
                }
                else
                {
                    var result = await Shell.Current.DisplayAlert("Adveretencia", "Se encuentra en el unico usuario guardado ¿Quieres agregar uno nuevo?", "Yes", "No");
                    if (result)
                    {
                        var goToQrPage = "qrScanPreview";
                        await Shell.Current.GoToAsync(goToQrPage, false);
                    }
                }

                

               

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);

            }
        }


      
    }
}
