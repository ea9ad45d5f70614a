/*
 * Configures the app from a scanned QR code. The QR text is parsed as JSON into connection data,
 * and its token is used to request login configuration from the server it names. The returned
 * endpoints and user settings are saved to local tables, and then a public key is requested and
 * saved on that user's row. The chain runs readBarCode → GetLoginConfig → saveServerConfig →
 * saveUserConfig → GetPublicKey → updateDataUserDb, and it shares uuidUser as the key for every
 * local write. Failures hide the loading dialog, show a translated alert and clear the
 * isSavedConfiguration preference.
 */
using PropertyChanged;
using Monitor_Mobile.Entities;
using Monitor_Mobile.DBLocal;
using Microsoft.Maui.Storage;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.Services;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.Views;
using Newtonsoft.Json;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Microsoft.Maui.Devices.Sensors;
using System.Collections.Generic;
using System.Linq;


namespace Monitor_Mobile.MVVM.ViewModels
{
    /// <summary>
    /// Request body shape with user, bridge, device fingerprint, app name and password, all as
    /// plain string auto-properties.
    /// </summary>
    public class requestLogin
    {
        public string user { get; set; }
        public string bridge { get; set; }
        public string fingerPrintDeviceId { get; set; }
        public string appName { get; set; }
        public string password { get; set; }
    }
    /// <summary>
    /// The PropertyChanged weaver adds INotifyPropertyChanged to the public properties, so bound
    /// views see changes to uuidUser and UserExxist.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class qrViewModel
    {
        configTableServerDB _configTableServerDB;
        public configTableServerDB configTableServerDB { get { return _configTableServerDB; } set { _configTableServerDB = value; } }
        configTableUserDB _userConfigDB;
        public configTableUserDB userConfigDB { get { return _userConfigDB; } set { _userConfigDB = value; } }
        configTableUserDB _userDb;
        /// <summary>
        /// Id of the user row being configured; GetLoginConfig sets it to a new uppercase GUID, and
        /// saveUserConfig can replace it with the stored active user.
        /// </summary>
        string _uuidUser;
        public string uuidUser { get { return _uuidUser; }set { _uuidUser = value; } }
        bool _userExxist;
        public bool UserExxist { get { return _userExxist; } set { _userExxist = value; } }

        #region main_read_method

        /// <summary>
        /// If creating a table wrapper throws, the error is only logged, so the properties set
        /// before it stay and the rest stay null.
        /// </summary>
        public qrViewModel()
        {
            try
            {
                configTableServerDB = new configTableServerDB();
                userConfigDB = new configTableUserDB();
                _userDb = new configTableUserDB();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Fallo al iniciar el view model: " + ex.Message);
            }

        }
        /// <summary>
        /// Entry point for scanned text; empty input returns without any alert or dismissing the
        /// loading dialog.
        /// </summary>
        public async Task readBarCode(string dataQR)
        {
            try
            {
                if (dataQR != string.Empty)
                {

                    // A null result means the text was not parseable QR data, so it is reported to
                    // the user as a scan failure.
                    eDatosQr _eDatosQr = await deserializeEdatosQR(dataQR);

                    if (_eDatosQr != null)
                    {
                        // Passing false marks this as the scanned-QR path, which saves credentials
                        // and navigates back when it completes.
                        await GetLoginConfig(_eDatosQr, false);

                    }
                    else
                    {

                        Preferences.Set("isSavedConfiguration", false);
                        await showAlert.AlertAsync(getTranslation.getTag("t12"), getTranslation.getTag("T_EscaneoQR"), "Ok");
                        UserDialogs.Instance.HideLoading();

                    }

                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Fallo en rearBarCode metodo principal " + ex.Message);
                UserDialogs.Instance.HideLoading();
            }
        }
        #endregion
        /// <summary>
        /// Only resets the isSavedConfiguration preference to false; any error is logged.
        /// </summary>
        private async Task clearDbLocal()
        {
            try
            {
                var userDB = new configTableUserDB();
                var serverConfigurationDB = new configTableServerDB();
                var viewerDB = new configTableViewerAlertConfig();
                var userCredentialDB = new configTableUserCredentialDB();
                Preferences.Set("isSavedConfiguration", false);
            }
            catch (Exception error)
            {
                System.Console.WriteLine(error.Message);
            }
        }

        #region metodos para obtener informacion y gargar db local
        /// <summary>
        /// Any parse failure, including JSON that yields null and then fails on reading uuidToken,
        /// is caught and returns null for readBarCode to report.
        /// </summary>
        private async Task<eDatosQr> deserializeEdatosQR(string dataQR)
        {
            try
            {
                eDatosQr _eDatosQr = new eDatosQr();
                _eDatosQr = JsonConvert.DeserializeObject<eDatosQr>(dataQR);
                // The token is persisted before any network call, so it stays stored even if the
                // later login steps fail.
                Preferences.Set("uuidToken", _eDatosQr.uuidToken);
                return _eDatosQr;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("No se serializa el qr " + ex.Message);
                UserDialogs.Instance.HideLoading();
                return null;
            }
        }





        #region getLoginConfig
        /// <summary>
        /// Public so that other callers can pass isDefaultServer true, which skips the credential
        /// row and the final navigation and success alert.
        /// </summary>
        public async Task GetLoginConfig(eDatosQr eDatosQr, bool isDefaultServer)
        {
            try
            {
                
                ApiService _ApiService = new ApiService();
                JObject _jObject = new JObject(new JProperty("uuidToken", eDatosQr.uuidToken));
                // srv is joined to the path as is, so a trailing slash in srv produces a double
                // slash in the URL.
                var url = eDatosQr.srv + "/userInteraction.svc/get/mobile/login/config";
                var response = await _ApiService.Post<JObject>(url, _jObject);

                // The first check is the transport result and the second is the server's own
                // success flag; both clear the saved flag, alert and send the response to the API
                // log.
                if (!response.IsSuccess)
                {
                    Console.WriteLine("No se puedo acceder a la api " + response.Message);
                    Preferences.Set("isSavedConfiguration", false);
                    UserDialogs.Instance.HideLoading();
                    showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                    serviceMonitorPlus.sendLogApiInformation(url, null, JsonConvert.SerializeObject(response));
                    return;
                }

                eDatosGetLoginConfig loginConfig = JsonConvert.DeserializeObject<eDatosGetLoginConfig>(response.Result);

                if (!loginConfig.success)
                {
                    Preferences.Set("isSavedConfiguration", false);
                    UserDialogs.Instance.HideLoading();
                    showAlert.Alert(getTranslation.getTag("t13"), loginConfig.message, "Ok");
                    serviceMonitorPlus.sendLogApiInformation(url, null, JsonConvert.SerializeObject(response));
                  
                    return;
                }
                // A fresh id is generated for every call, before anything is saved under it.
                uuidUser = Guid.NewGuid().ToString().ToUpper();
                // Order matters: the user row needs the "Server" endpoint value, and GetPublicKey
                // reads that row back by uuidUser. The two save methods catch their own errors, so
                // the chain continues even if saving failed.
                await saveServerConfig(loginConfig.connectionEndpoint);
                // With no endpoint named "Server", FirstOrDefault yields null and the exception
                // lands in the catch below.
                await saveUserConfig(loginConfig, isDefaultServer, loginConfig.connectionEndpoint.Where(x => x.name == "Server").FirstOrDefault().value);
                await GetPublicKey(eDatosQr, _ApiService, isDefaultServer);

            }
            catch (Exception error)
            {
                System.Console.WriteLine("No se obtuvo informacion de login " + error.Message);
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
            }
        }

        private async Task saveServerConfig(List<eDatosConnectionEndpoint> connectionEndpoint)
        {
            try
            {
                configTableServerDB.post(connectionEndpoint);
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                System.Console.WriteLine("No se pudo configurar la base de datos local del servidor " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the user row and, on the QR path, a credential row, all keyed by uuidUser.
        /// </summary>
        private async Task saveUserConfig(eDatosGetLoginConfig eDatosGetLoginConfig, bool isDefaultServer, string nameServer)
        {
            try
            {
                // UserActive is set before post so the preference and the new row share the same
                // id.
                Preferences.Set("UserActive", uuidUser);
                UserExxist = userConfigDB.post(eDatosGetLoginConfig, uuidUser, nameServer);
                // When post reports the user as existing, the id is read back from the UserActive
                // preference, and later steps use that value.
                if (UserExxist) uuidUser = Preferences.Get("UserActive", string.Empty);

                // The credential row starts with an empty password and biometrics off, using the
                // user name from the login config.
                if (!isDefaultServer)
                {
                    var _userCredentialDB = new configTableUserCredentialDB();
                    var _userCredentialTable_V2 = new userCredentialTable_V2
                    {
                        uuid = uuidUser,
                        name = eDatosGetLoginConfig.username,
                        password = string.Empty,
                        accesBiometric = false,
                    };
                    _userCredentialDB.post(_userCredentialTable_V2);
                }
                await changeIdiom.change();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                System.Console.WriteLine("No se pudo configurar la base de datos local de usuario " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the saved user row to obtain its bridge id, posts it with the device fingerprint,
        /// and stores the returned key.
        /// </summary>
        private async Task GetPublicKey(eDatosQr eDatosQr, ApiService _ApiService, bool isDefaultServer)
        {
            try
            {
                configTableUserDB _configTableUserDB = new configTableUserDB();
                dGetLoginConfig _dGetLoginConfig = _configTableUserDB.getByUuid(uuidUser);

                var GetPublicKeyData = new JObject
                {
                    new JProperty("uuidToken", "YOUR_UUID_TOKEN"),
                    new JProperty("bridge", _dGetLoginConfig.uuidBridge),
                    new JProperty("fingerPrintDeviceId", fingerPrintDeviceModel.getDeviceFingerprint()),
                };

                var url = eDatosQr.srv + "/userInteraction.svc/login/getPublicKey";
                var response = await _ApiService.Post<JObject>(url, GetPublicKeyData);
                if (!response.IsSuccess)
                {
                    Preferences.Set("isSavedConfiguration", false);
                    System.Console.WriteLine("No se puedo acceder a la api " + response.Message);
                    UserDialogs.Instance.HideLoading();
                    showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                    serviceMonitorPlus.sendLogApiInformation(url, null, JsonConvert.SerializeObject(response));
                    return;
                }

                eDatosPublicKey eDatosPublicKey = JsonConvert.DeserializeObject<eDatosPublicKey>(response.Result);

                if (!eDatosPublicKey.success)
                {
                    Preferences.Set("isSavedConfiguration", false);
                    System.Console.WriteLine("No se obtuvo la public key");
                    UserDialogs.Instance.HideLoading();
                    showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
                    serviceMonitorPlus.sendLogApiInformation(url, null, JsonConvert.SerializeObject(response));
                    return;

                }

                // changeIdiom.change is called again after the key is stored, having already run
                // in saveUserConfig.
                await updateDataUserDb(_configTableUserDB, eDatosPublicKey.uuidPublicKey);
                await changeIdiom.change();
                // Only the QR path marks the configuration as saved. It navigates one level up
                // with "..", and the success alert is raised after that navigation.
                if (!isDefaultServer)
                {
                    UserDialogs.Instance.HideLoading();
                    Preferences.Set("isSavedConfiguration", true);
                    await Shell.Current.GoToAsync("..");
                    showAlert.Alert(getTranslation.getTag("t12"), getTranslation.getTag("T_AmbienteConfigurado"), "Ok");
                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine("No se obtuvo informacion de public key " + ex.Message);
                UserDialogs.Instance.HideLoading();
                showAlert.Alert(getTranslation.getTag("t13"), getTranslation.getTag("t21"), "Ok");
            }
        }

        /// <summary>
        /// Re-reads the row to get its ValueServer, then passes the key, the user id and that
        /// server value to putPublicKey; errors are only logged.
        /// </summary>
        private async Task updateDataUserDb(configTableUserDB configTableUserDB, string uuidPublicKey)
        {
            try
            {
                dGetLoginConfig _dGetLoginConfig = configTableUserDB.getByUuid(uuidUser);
                configTableUserDB.putPublicKey(uuidPublicKey, uuidUser, _dGetLoginConfig.ValueServer);
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                System.Console.WriteLine("No se pudo actualizar la public key de la base de datos local de usuario " + ex.Message);
            }
        }

        #endregion
        #endregion
    }
}
