/*
 * Drives a pop-up that lists the accounts stored in the local user table and, when one is
 * confirmed, renews that account's token against the Security server and then navigates to
 * //validateConfigUserView. The constructor creates the command properties that the view binds to.
 * ShowchangeModuleOrUserCommand opens the pop-up, fills ListUser the first time it is used and
 * preselects the entry whose uuidUser matches the "UserActive" preference. RenovarToken and
 * GetNodes read the server address from configTableServerDB, post JSON through ApiService and hide
 * their loading dialog on every return path. The "UserActive" preference, eUserInformation and the
 * local user table are the shared state, and a successful renewal updates all three. getDataLogin,
 * loginApi and loginTree form a separate chain: it encrypts the stored password, accepts the login
 * only when the active module allows mobile use, and then stores the token and user uuid before
 * navigating.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Acr.UserDialogs;
using Monitor_Mobile.Services;
using Monitor_Mobile.Entities;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.Models.encryptModel;
using Microsoft.Maui.Storage;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Monitor_Mobile.MVVM.ViewModels
{

    /// <summary>
    /// View model bound to the account-switch pop-up. Every bindable setter below raises
    /// PropertyChanged only when the new value differs from the old one, so assigning the same
    /// value again does not refresh the view.
    /// </summary>
    public class configViewModel : INotifyPropertyChanged
    {
        private ICommand _showchangeModuleOrUserCommand;
        private ICommand _closechangeModuleOrUserCommand;
        private ICommand _enterCredentialCommand;

        // Propiedades vinculadas a la vista
        private string _textTitleSelectUser = getTranslation.getTag("FaltaTag");
        /// <summary>
        /// The pop-up starts hidden, and only the show and close commands change this flag.
        /// </summary>
        private bool _isVisiblePopUp = false;
        /// <summary>
        /// Starts as an empty list rather than null, so the pop-up opens with nothing listed until
        /// changeModuleOrUser loads rows from the database.
        /// </summary>
        private List<ListUserActive> _listUser = new List<ListUserActive>();
        private ListUserActive _UserSelect;
        public string TextTitleSelectUser
        {
            get => _textTitleSelectUser;
            set
            {
                // Ordinal comparison, so a change in letter case still counts as a new title and
                // notifies the view.
                if (string.Equals(_textTitleSelectUser, value, StringComparison.Ordinal)) return;
                _textTitleSelectUser = value;
                OnPropertyChanged();
            }
        }
        public ICommand ShowchangeModuleOrUserCommand
        {
            get => _showchangeModuleOrUserCommand;
            // The setter is private, so the commands can only be assigned inside this class, which
            // happens once in the constructor.
            private set
            {
                if (Equals(_showchangeModuleOrUserCommand, value)) return;
                _showchangeModuleOrUserCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand ClosechangeModuleOrUserCommand
        {
            get => _closechangeModuleOrUserCommand;
            private set
            {
                if (Equals(_closechangeModuleOrUserCommand, value)) return;
                _closechangeModuleOrUserCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand EnterCredentialCommand
        {
            get => _enterCredentialCommand;
            private set
            {
                if (Equals(_enterCredentialCommand, value)) return;
                _enterCredentialCommand = value;
                OnPropertyChanged();
            }
        }
        public bool IsVisiblePopUp
        {
            get => _isVisiblePopUp;
            set
            {
                if (_isVisiblePopUp == value) return;
                _isVisiblePopUp = value;
                OnPropertyChanged();
            }
        }
        public List<ListUserActive> ListUser
        {
            get => _listUser;
            set
            {
                // List<T> compares by reference, so assigning a freshly built list always notifies
                // the view, even when its contents match the old list.
                if (Equals(_listUser, value)) return;
                _listUser = value;
                OnPropertyChanged();
            }
        }
        public ListUserActive UserSelect
        {
            get => _UserSelect;
            set
            {
                if (Equals(_UserSelect, value)) return;
                _UserSelect = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Declared without an access modifier, so this property is private. It holds the
        /// user-table helper that getDataLogin, loginTree and GetNodes read the active account
        /// from.
        /// </summary>
        configTableUserDB readUserInformation
        {
            get => _readUserInformation;
            set
            {
                if (Equals(_readUserInformation, value)) return;
                _readUserInformation = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Private helper for server endpoints; "Security" is the key that every request in this
        /// class uses as its base address.
        /// </summary>
        configTableServerDB readServerInformation
        {
            get => _readServerInformation;
            set
            {
                if (Equals(_readServerInformation, value)) return;
                _readServerInformation = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Private helper for the stored credential row that getDataLogin reads.
        /// </summary>
        configTableUserCredentialDB readUserCredentialDB
        {
            get => _readUserCredentialDB;
            set
            {
                if (Equals(_readUserCredentialDB, value)) return;
                _readUserCredentialDB = value;
                OnPropertyChanged();
            }
        }

        private configTableUserDB _readUserInformation;
        private configTableServerDB _readServerInformation;
        private configTableUserCredentialDB _readUserCredentialDB;

        /// <summary>
        /// Creates the three database helpers and then wires the commands. Any exception is only
        /// written to the console, which leaves any member that was not yet assigned as null.
        /// </summary>
        public configViewModel()
        {
            try
            {
                readUserInformation = new configTableUserDB();
                readServerInformation = new configTableServerDB();
                readUserCredentialDB = new configTableUserCredentialDB();

                //Activa el menu
                ShowchangeModuleOrUserCommand = new Command(changeModuleOrUser);
                //Ingresar
                EnterCredentialCommand = new Command<ListUserActive>(EnterCredential);
                ClosechangeModuleOrUserCommand = new Command(ClosechangeModuleOrUser);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        void changeModuleOrUser()
        {
            try
            {
                //Muestra el pop-up
                IsVisiblePopUp = true;
                // The list is loaded only when it is null or empty, so the table is read once per
                // view model. Rows added to the table later stay hidden unless
                // getAllUserFromDbLocal is called again.
                if (this.ListUser == null || this.ListUser.Count == 0)
                {
                    getAllUserFromDbLocal();
                }
                if (ListUser.Count > 0)
                {
                    // FirstOrDefault sets UserSelect to null when no listed account matches the
                    // stored "UserActive" value.
                    UserSelect = ListUser.Where(x => x.uuidUser == Preferences.Get("UserActive", string.Empty)).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Only hides the pop-up; the selection and the loaded list are kept for the next time it
        /// opens.
        /// </summary>
        void ClosechangeModuleOrUser()
        {
            try
            {
                //Qutitar pop-up
                IsVisiblePopUp = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds ListUser from every row of the local user table and copies userFullName into
        /// fullName. A new list is assigned each time, so the view always refreshes. If the read
        /// throws, ListUser keeps its previous value.
        /// </summary>
        public void getAllUserFromDbLocal()
        {
            try
            {
                configTableUserDB read = new configTableUserDB();
                ListUser = read.getAll().Select(user => new ListUserActive
                {
                    uuidUser = user.uuidUser,
                    username = user.username,
                    ValueServer = user.ValueServer,
                    nameModule = user.nameModule,
                    fullName = user.userFullName
                }).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Declared async void because it runs as a Command handler, and its own catch stops
        /// exceptions from escaping it. Navigation happens only when RenovarToken returns true; its
        /// false paths have already shown an alert or written to the console.
        /// </summary>
        private async void EnterCredential(ListUserActive active)
        {
            try
            {
                // Recibe la informacion del PopUp
                // Toma la informacion y ejecuta procesos
                // Valida la informacion del usuario y cuadno todo es exitoso redirico a la paginas siguiente
                if(await RenovarToken(active))
                {
                    // The leading "//" makes this an absolute Shell route, which replaces the
                    // navigation stack instead of pushing onto it.
                    string page = "//validateConfigUserView";
                    await Shell.Current.GoToAsync(page, false);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Renews the token of the passed account (or, without one, of the "UserActive" account)
        /// and makes it the active one. Returns true only after the new token is stored both
        /// locally and in eUserInformation.
        /// </summary>
        public async Task<bool> RenovarToken(ListUserActive active=null, string uuidNode=null)
        {
            try
            {
                // The loading dialog is shown before any work, and each return below hides it
                // first.
                UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));

                // Uses the account passed in, otherwise the stored active account. EnterCredential
                // passes the selected item, so its uuid is used, while a call with no arguments
                // renews the current active account.
                var userPreview = active?.uuidUser ?? Preferences.Get("UserActive", string.Empty);
                configTableUserDB configTableUserDB = new configTableUserDB();

                //Recibe los user, el preview y el actual
                var dataInformation = configTableUserDB.getByUuid(userPreview);
                var allUsers = configTableUserDB.getAll();
                
                configTableServerDB configTableServerDB = new configTableServerDB();
                ApiService _apiService = new ApiService();
                var dataServer = configTableServerDB.getAllEndPoint();
               
                // Request body: the account's stored token, the caller's uuidNode (null when none
                // is given), the account's module uuid, and partial set to false.
                JObject jsonObject = new JObject(
                    new JProperty("token", dataInformation.uuidToken),
                    new JProperty("uuidNode", uuidNode),
                    new JProperty("uuidModule", dataInformation.uuidModule),
                    new JProperty("partial", false)
                );
                var uri = configTableServerDB.get("Security") + "/token.svc/tokens/renewalNode";

                var response = await _apiService.Post(uri, jsonObject);
                // Transport-level failure: the service message is shown in an alert and the method
                // returns false without touching any stored token.
                if (!response.IsSuccess)
                {
                    await Shell.Current.DisplayAlert("Fallo", response.Message, "Cerrar");
                    UserDialogs.Instance.HideLoading();
                    return false;
                }
                // HTTP success is not enough, because the body carries its own success flag, which
                // is checked next.
                var datosRenewalToken = Newtonsoft.Json.JsonConvert.DeserializeObject<Entities.RenewalTokenResponse>(response.Result);

                if (!datosRenewalToken.success)
                {
                    await Shell.Current.DisplayAlert("Fallo", datosRenewalToken.message, "Cerrar");
                    UserDialogs.Instance.HideLoading();
                    return false;
                }
                // The preference changes only after a successful renewal, so a failed attempt
                // leaves the previous account active.
                configTableUserDB.putToken(datosRenewalToken.token, userPreview);
                Preferences.Set("UserActive", userPreview);
                eUserInformation.uuidToken=datosRenewalToken.token;
                UserDialogs.Instance.HideLoading();
                return true;

            }
            catch (Exception ex)
            {
                // Any exception, such as a failed deserialization, returns false with no alert, so
                // the caller gets no visible message.
                UserDialogs.Instance.HideLoading();
                Console.WriteLine(ex.ToString());
                return false;
                
            }
        }

        /// <summary>
        /// Reads the active account's login config and the stored credential row. It encrypts the
        /// password with that account's publicKey and calls loginApi with the device fingerprint
        /// and "Mobile" as the app name. A failure while gathering this data is logged and the
        /// loading dialog is hidden.
        /// </summary>
        private async Task getDataLogin()
        {
            try
            {
                dGetLoginConfig informationUser = readUserInformation.getByUuid(Preferences.Get("UserActive", String.Empty));
                userCredentialTable_V2 userCrede = readUserCredentialDB.get();

                var securityServer = readServerInformation.get("Security");
                await loginApi(securityServer, userCrede.name, informationUser.uuidBridge, fingerPrintDeviceModel.getDeviceFingerprint(), "Mobile", EncryptPlus.EncryptText(userCrede.password,informationUser.publicKey));
            }
            catch (Exception ex)
            {
                Console.WriteLine("No se pudo obtener toda la informacion para consumir el servicio " + ex.Message);
                UserDialogs.Instance.HideLoading();
            }
        }
        /// <summary>
        /// password arrives already encrypted by getDataLogin, and loginTree receives the same
        /// encrypted value later.
        /// </summary>
        private async Task loginApi(string server, string user, string bridge, string fingerPrint, string appName, string password)
        {
            try
            {
                ApiService _apiService = new ApiService();

                requestLogin loginRequest = new requestLogin()
                {
                    user = user,
                    bridge = bridge,
                    fingerPrintDeviceId = fingerPrint,
                    appName = appName,
                    password = password
                };

                var uri = server + "/userInteraction.svc/login";

                var jsonConvert = Newtonsoft.Json.JsonConvert.SerializeObject(loginRequest);
                Console.WriteLine("Break");
                var response = await _apiService.Post(uri, loginRequest);
                // Network or HTTP failure: an alert is shown and the serialized response is sent
                // to serviceMonitorPlus.sendLogApiInformation with no request body.
                if (!response.IsSuccess)
                {
                    Console.WriteLine("No se puedo acceder a la api " + response.Message);
                    UserDialogs.Instance.HideLoading();
                    showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("t21"), "Ok");
                    serviceMonitorPlus.sendLogApiInformation(uri, null, Newtonsoft.Json.JsonConvert.SerializeObject(response));
                    return;
                }
                else
                {
                    var datosLogin = Newtonsoft.Json.JsonConvert.DeserializeObject<Entities.eDatosResponseLogin>(response.Result);

                    // The server answered but rejected the login, so its own message is shown and
                    // logged.
                    if (!datosLogin.success)
                    {
                        UserDialogs.Instance.HideLoading();
                        showAlert.Alert(getTranslation.getTag("t12"), datosLogin.message, "Ok");
                        serviceMonitorPlus.sendLogApiInformation(uri, null, Newtonsoft.Json.JsonConvert.SerializeObject(response));
                        return;
                    }
                    else
                    {


                        // Finds the module whose uuid equals the active account's uuidModule and
                        // reads its mobile flag. FirstOrDefault gives false when no module
                        // matches. For example, if the list holds only module A with mobile true
                        // and the account's module is B, access is denied.
                        if (datosLogin.organizationNode.moduleList.Where(m => m.uuid == readUserInformation.getByUuid(Preferences.Get("UserActive", String.Empty)).uuidModule).Select(m => m.mobile).FirstOrDefault())
                        {
                            // The token is stored before loginTree runs because loginTree sends
                            // eUserInformation.uuidToken.
                            eUserInformation.uuidToken = datosLogin.token;
                            serviceMonitorPlus.sendUserInformation(true);

                            await loginTree(password);
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("T_AccesoDenegado"), "Ok");
                            // The logged request is rebuilt without the password field, so the
                            // denial log carries only the user, bridge, fingerprint and app name.
                            requestLogin logRequest = new requestLogin()
                            {
                                user = user,
                                bridge = bridge,
                                fingerPrintDeviceId = fingerPrint,
                                appName = appName
                            };
                            serviceMonitorPlus.sendLogApiInformation(uri, Newtonsoft.Json.JsonConvert.SerializeObject(logRequest), Newtonsoft.Json.JsonConvert.SerializeObject(datosLogin));
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                Console.WriteLine("No se pudo consumir el servicio loginApi " + ex.Message);
            }
        }

        /// <summary>
        /// Second login step: posts the active account's bridge, language, module, node and role
        /// uuids together with the token that loginApi set in eUserInformation.
        /// </summary>
        private async Task loginTree(string passwordEncrytp)
        {
            try
            {
                ApiService _apiService = new ApiService();
                dGetLoginConfig config = readUserInformation.getByUuid(Preferences.Get("UserActive", String.Empty));

                JObject jsonObject = new JObject(
                    new JProperty("bridge", config.uuidBridge),
                    new JProperty("language", config.uuidLanguage),
                    new JProperty("module", config.uuidModule),
                    new JProperty("organizationNode", config.uuidNode),
                    new JProperty("role", config.uuidRole),
                    new JProperty("token", eUserInformation.uuidToken),
                    new JProperty("appName", "Mobile")
                );

                // Uses the same "Security" base address as the first login step, with the mobile
                // tree path.
                var uri = readServerInformation.get("Security") + "/userInteraction.svc/login/tree/mobile";

                var response = await _apiService.Post(uri, jsonObject);
                if (!response.IsSuccess)
                {
                    UserDialogs.Instance.HideLoading();
                    showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                    serviceMonitorPlus.sendLogApiInformation(uri, null, Newtonsoft.Json.JsonConvert.SerializeObject(response));
                    return;
                }
                var datosLogin = Newtonsoft.Json.JsonConvert.DeserializeObject<Entities.ResponseLoginTree>(response.Result);

                if (!datosLogin.success)
                {
                    UserDialogs.Instance.HideLoading();
                    showAlert.Alert(getTranslation.getTag("t12"), datosLogin.message, "Ok");
                    serviceMonitorPlus.sendLogApiInformation(uri, null, Newtonsoft.Json.JsonConvert.SerializeObject(response));
                    return;
                }

                // Order matters: the user uuid is stored first, then updateUserActive writes the
                // current token to the local row, and only then does the app navigate and hide the
                // loading dialog.
                eUserInformation.uuidUser = datosLogin.uuidUser;
                updateUserActive();
                await Shell.Current.GoToAsync("//validateConfigUserView", false);
                UserDialogs.Instance.HideLoading();

            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Console.WriteLine("No se pudo finaliza el loginTree " + ex.Message);
            }
        }

        /// <summary>
        /// Copies eUserInformation.uuidToken into the local user row of the "UserActive" account,
        /// so a later RenovarToken call sends this token. Failures are only logged.
        /// </summary>
        private void updateUserActive()
        {
            try
            {
                configTableUserDB configTableUserDB = new configTableUserDB();
                configTableUserDB.putToken(eUserInformation.uuidToken, Preferences.Get("UserActive", string.Empty));

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }


        /// <summary>
        /// Fetches the organization nodes for the active account and its module, using the token
        /// stored in the local table rather than eUserInformation. Returns null on any failure, so
        /// callers must check for null before using the result.
        /// </summary>
        public async Task<List<Monitor_Mobile.Entities.Node>> GetNodes()
        {
            try
            {
                UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
                ApiService _apiService = new ApiService();
                dGetLoginConfig config = readUserInformation.getByUuid(Preferences.Get("UserActive", String.Empty));

                JObject jsonObject = new JObject(
                    new JProperty("token", config.uuidToken),
                    new JProperty("uuidModule", config.uuidModule)
                );
                var uri = readServerInformation.get("Security") + "/node.svc/nodes/userAndModule";

                var response = await _apiService.Post(uri, jsonObject);
                if (!response.IsSuccess)
                {
                    UserDialogs.Instance.HideLoading();
                    showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                    serviceMonitorPlus.sendLogApiInformation(uri, null, Newtonsoft.Json.JsonConvert.SerializeObject(response));
                    return null;
                }
                var datosNodos = Newtonsoft.Json.JsonConvert.DeserializeObject<Entities.eDatosGetNodes>(response.Result);

                if (!datosNodos.success)
                {
                    UserDialogs.Instance.HideLoading();
                    showAlert.Alert(getTranslation.getTag("t12"), datosNodos.message, "Ok");
                    serviceMonitorPlus.sendLogApiInformation(uri, null, Newtonsoft.Json.JsonConvert.SerializeObject(response));
                    return null;
                }
                UserDialogs.Instance.HideLoading();
                return datosNodos.OrganizationNodeList;

            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters above can call
        /// this with no arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
