/*
 * Static helpers that talk to the monitoring API: a version check with loading and confirm
 * dialogs, a report of the active user and device, and a log of one API exchange. Each call builds
 * a new ApiService, forms its address from urlMonitorApi and posts a request object. User fields
 * come from the local user table keyed by the "UserActive" preference, server fields from the
 * local server table, and device fields from MAUI's DeviceInfo and AppInfo. All three methods
 * catch and log exceptions instead of throwing them.
 */
using Acr.UserDialogs;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.Models.data_users;
using Monitor_Mobile.Services;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Monitor_Mobile.MVVM.ViewModels
{
    public static class serviceMonitorPlus
    {
        /// <summary>
        /// Base del API de monitoreo; la variable de entorno MONITOR_API_URL la cambia.
        /// </summary>
        public static string urlMonitorApi => Environment.GetEnvironmentVariable("MONITOR_API_URL") ?? "https://monitor-api.example";

        /// <summary>
        /// Returns true when the app may continue: either the installed version is current, or the
        /// request failed with count above 3. On a failed request with count 3 or less the user is
        /// offered a retry, and accepting it recurses with count+1. Called with 1, failing every
        /// time and with each retry accepted, the fourth call (count 4) returns true after three
        /// prompts. Declining a retry, or declining or accepting the update prompt, returns false.
        /// </summary>
        public static async Task<bool> getLastestVersion(int count)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(getTranslation.getTag("t1"));
                ApiService api = new ApiService();
                eDatosAppVerssionRequest request = new eDatosAppVerssionRequest
                {
                    osName = DeviceInfo.Current.Platform.ToString(),
                    ManuFacturer = DeviceInfo.Manufacturer.ToString()
                };

                string urlRequest = $"{urlMonitorApi}/appversion/get";

                eResponse response = await api.Post<eDatosAppVerssionRequest>(urlRequest, request);

                if (!response.IsSuccess)
                {
                    // Hidden before the confirm dialog; a retried call shows its own loading
                    // indicator again.
                    UserDialogs.Instance.HideLoading();
                    if (count <= 3)
                    {
                        var confirm = await UserDialogs.Instance.ConfirmAsync(response.Message, getTranslation.getTag("t12"), getTranslation.getTag("T_Reintentar"), getTranslation.getTag("T_Cerrar"));

                        if (confirm)
                        {
                            return await serviceMonitorPlus.getLastestVersion(++count);
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    eDatosAppVersionResponse data = JsonConvert.DeserializeObject<eDatosAppVersionResponse>(response.Result);

                    // An installed version equal to or newer than latestVersion ends the check
                    // with true and no prompt.
                    if (validateLastVersion(data.latestVersion))
                    {
                        return true;
                    }

                    var confirm = await UserDialogs.Instance.ConfirmAsync(getTranslation.getTag("T_UpdateVersion"), getTranslation.getTag("t12"), getTranslation.getTag("T_Reintentar"), getTranslation.getTag("T_Cerrar"));

                    if (confirm)
                    {
                        // Opens data.url in the external browser; the method still returns false
                        // afterward.
                        await Browser.Default.OpenAsync(data.url, BrowserLaunchMode.External);
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                UserDialogs.Instance.HideLoading();
                return false;
            }

        }

        /// <summary>
        /// Compares the server's latest version (versionApp) with the installed one (oldAppVersion)
        /// part by part. The first part that differs decides, and equal versions return true. For
        /// example, latest "1.10.0" against installed "1.9" compares 10 with 9 and returns false.
        /// Any part that int.Parse rejects, such as "1.0-beta", is logged and returns false, so it
        /// is treated the same as an outdated version.
        /// </summary>
        private static bool validateLastVersion(string version)
        {
            //el codigo lo que hace es tomar la version de la app y la version a la que concuerda asi podremos comparar los numeros de la version
            //en caso de que la version sea la nueva retorna true en caso de final false

            try
            {
                var versionApp = version.Split('.').ToList().Select(number => int.Parse(number)).ToList();
                var oldAppVersion = AppInfo.Current.VersionString.Split('.').ToList().Select(number => int.Parse(number)).ToList();

                for (int i = 0; i < Math.Max(versionApp.Count, oldAppVersion.Count); i++)
                {
                    // Missing parts count as 0, so latest "2.1" against installed "2.1.0" compares
                    // as equal and returns true.
                    int latest = i < versionApp.Count ? versionApp[i] : 0;
                    int current = i < oldAppVersion.Count ? oldAppVersion[i] : 0;

                    if (current != latest)
                    {
                        return current > latest;
                    }
                }

                return true;


            }
            catch (Exception ex)
            {
                Console.WriteLine("NO SE PUDO VALIDAR LA VERSION: " + ex.Message);

                return false;
            }
        }
        /// <summary>
        /// Builds a user-and-device record with a new upper-case GUID, the local time split into
        /// fields plus the local time zone id, the server table's "Server" and "Security" values,
        /// and loginSucces as the valid flag.
        /// </summary>
        public static async Task sendUserInformation(bool loginSucces)
        {
            try
            {
                ApiService api = new ApiService();

                var now = DateTime.Now;
                var localSystemTimeZone = TimeZoneInfo.Local;
                configTableServerDB _dbServer = new configTableServerDB();
                configTableUserDB _dbUser = new configTableUserDB();

                // Each user field repeats the getByUuid lookup with the same preference key, so
                // one record triggers four lookups of the same user.
                eDatosUserRequest req = new eDatosUserRequest
                {
                    uuid = Guid.NewGuid().ToString().ToUpper(),
                    userName = _dbUser.getByUuid(Preferences.Get("UserActive", string.Empty)).username,
                    fullName = _dbUser.getByUuid(Preferences.Get("UserActive", string.Empty)).userFullName,
                    registrationDate = new datePlus
                    {
                        year = now.Year,
                        month = now.Month,
                        day = now.Day,
                        hour = now.Hour,
                        minute = now.Minute,
                        second = now.Second
                    },
                    timeZoneId = localSystemTimeZone.Id,
                    hostname = _dbServer.get("Server"),
                    ip = _dbServer.get("Security"),
                    valid = loginSucces,
                    namemodule = _dbUser.getByUuid(Preferences.Get("UserActive", string.Empty)).nameModule,
                    nicknamemodule = _dbUser.getByUuid(Preferences.Get("UserActive", string.Empty)).nickNameModule,
                    device = new Monitor_Mobile.MVVM.Models.data_users.Device
                    {
                        deviceFingerprint = fingerPrintDeviceModel.getDeviceFingerprint(),
                        platform = DeviceInfo.Current.Platform.ToString().ToUpper(),
                        deviceType = DeviceInfo.Current.DeviceType.ToString().ToUpper(),
                        virtualDevice = DeviceInfo.Current.DeviceType == DeviceType.Virtual ? "true" : "false",
                        manuFacturer = DeviceInfo.Manufacturer.ToUpper(),
                        deviceName = DeviceInfo.Name.ToUpper(),
                        osVersion = DeviceInfo.VersionString.ToUpper(),
                        model = DeviceInfo.Model.ToUpper(),
                        appVersion = AppInfo.VersionString.ToString().ToUpper(),
                    }

                };

                string urlRequest = $"{urlMonitorApi}/user";

                // The post is not awaited: the method returns before the request completes, and
                // nothing reads its result.
                _ = api.Post(urlRequest, req);

                Console.WriteLine("Se envia informacion de usuario a guardar en db Monitor APP");


            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Records one API call (route, request text and response text) with the user id from
        /// eUserInformation, the device fingerprint, the server host and the local time. Unlike
        /// sendUserInformation, this post is awaited; a failed response is ignored and only success
        /// is logged.
        /// </summary>
        public static async Task sendLogApiInformation(string apiRoute, string request, string response)
        {
            try
            {
                ApiService api = new ApiService();

                var now = DateTime.Now;
                var localSystemTimeZone = TimeZoneInfo.Local;
                configTableServerDB _dbServer = new configTableServerDB();


                eDatosLogApiRequest req = new eDatosLogApiRequest
                {
                    uuid = Guid.NewGuid().ToString().ToUpper(),
                    uuiduser = eUserInformation.uuidUser,
                    devicefingerprint = fingerPrintDeviceModel.getDeviceFingerprint(),
                    hostname = _dbServer.get("Server"),
                    date = new datePlus
                    {
                        year = now.Year,
                        month = now.Month,
                        day = now.Day,
                        hour = now.Hour,
                        minute = now.Minute,
                        second = now.Second
                    },
                    api = apiRoute,
                    request = request,
                    response = response,
                    timezone = localSystemTimeZone.Id,
                    platform = DeviceInfo.Platform.ToString().ToUpper(),
                    appversion = AppInfo.Version.ToString().ToString(),
                    osversion = DeviceInfo.VersionString.ToUpper(),
                    devicetype = DeviceInfo.Current.DeviceType.ToString().ToUpper()
                };


                string urlRequest = $"{urlMonitorApi}/logapi";

                eResponse _response = await api.Post<eDatosLogApiRequest>(urlRequest, req);

                if (_response.IsSuccess)
                {
                    Console.WriteLine("Se envia informacion a log api a guardar en db Monitor APP");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }



    }
}
