/*
 * Starts the app: the constructor resets a preference, registers Shell routes, may wipe local
 * configuration tables, moves data from the old user and endpoint tables into the newer user,
 * server and credential tables, and then sets the main shell. The steps run in that order. Because
 * clearDbLocal contains no await, it completes synchronously, so any wipe finishes before
 * migrateData reads the tables. Migration is keyed on the "UserActive" preference, which is
 * written only after every migration step succeeds, so an interrupted or failed run is attempted
 * again on the next launch. Errors in both database steps are logged to the console and swallowed,
 * so a failure there does not stop startup.
 */
using System.Threading.Tasks;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Devices;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Monitor_Mobile;

public partial class App : Application
{
    // Agregar referencia a la DB
    private configTableUserDB _userDb { get; }
    /// <summary>
    /// Routes are registered before the shell exists, and MainPage is assigned last so the shell is
    /// built after migration has written its data.
    /// </summary>
    public App()
    {
        InitializeComponent();
        _userDb = new configTableUserDB();

        // Reset on every launch, so "isConfigSave" starts each session as false whatever the
        // previous session stored.
        Preferences.Set("isConfigSave", false );
        registerRoutes();
        // The returned task is not awaited, but clearDbLocal has no await inside, so it runs to
        // completion before this line returns.
        clearDbLocal().ConfigureAwait(false);

        // Runs after the optional wipe, so it sees the tables as clearDbLocal left them.
        migrateData();
        // The task from changeIdiom.change is not awaited, so it may still be running when the
        // shell below is created.
        changeIdiom.change().ConfigureAwait(false);
        MainPage = new mainShell();
    }

    /// <summary>
    /// Migrar datos de base de datos old a la nueva estructura
    /// </summary>
    private void migrateData()
    {
        try
        {
            // An empty "UserActive" means no migration has completed yet; any stored value skips
            // the whole block.
            string uuid            = Preferences.Get("UserActive", string.Empty);
            if (string.IsNullOrEmpty(uuid))
            {
                // The new identifier only becomes the active user if every step below succeeds;
                // otherwise a different one is generated on the next start.
                string uuidNewUser = Guid.NewGuid().ToString();

                GetDataFromOldTableUser getDataFromOldTableUser = new GetDataFromOldTableUser();

                userCredentialTable dCredentialOldTable = getDataFromOldTableUser.get();
           
                Console.WriteLine("---------------------------CREDENTIAL----------------------------");
                Console.WriteLine(dCredentialOldTable?.name);
                Console.WriteLine("---------------------------CREDENTIAL----------------------------");

                GetDataFromOldTableConnectionEndPoint getDataFromOldTableConnectionEndPoint = new GetDataFromOldTableConnectionEndPoint();

                List<dConnectionEndpoint> dConnectionEndpointsOldTable = getDataFromOldTableConnectionEndPoint.get();

                Console.WriteLine("---------------------------ENDPOINTS ANTERIORES----------------------------");
                Console.WriteLine(dConnectionEndpointsOldTable.Count());
                Console.WriteLine("---------------------------ENDPOINTS ANTERIORES----------------------------");
                // With no old credential nothing is migrated and "UserActive" stays empty, so this
                // check repeats on every launch.
                if (dCredentialOldTable != null)
                {
                    configTableUserDB getUserLocal = new configTableUserDB();
                    // Sin perfil guardado (p. ej. borrado por clearDbLocal) se migran igual los endpoints y la credencial
                    dGetLoginConfig dGetLoginConfigTableOldUser = getUserLocal.getByUuid(uuid) ?? new dGetLoginConfig();

                    Console.WriteLine("---------------------------USER ANTERIOR----------------------------");
                    Console.WriteLine(dGetLoginConfigTableOldUser.username);
                    Console.WriteLine("---------------------------USER ANTERIOR----------------------------");

                    
                    configTableServerDB getServerLocal = new configTableServerDB();
                    // Maps each old endpoint to the new entity, keeping only name and value; an
                    // empty old list produces an empty list to post.
                    List<eDatosConnectionEndpoint> eDatosConnectionEndpointOldTable = dConnectionEndpointsOldTable
                    .Select(endPoint => new eDatosConnectionEndpoint {
                        name = endPoint.name,
                        value = endPoint.value
                    }).ToList();
                    // Si no se guardan, las tablas anteriores se conservan y se intenta de nuevo en el siguiente inicio
                    if (!getServerLocal.post(eDatosConnectionEndpointOldTable)) return;
                    // The "Server" entry read back from the newly saved endpoints becomes the
                    // profile's ValueServer below.
                    string ServerOLd = getServerLocal.get("Server");
                    Console.WriteLine("---------------------------SERVER ACTUAL----------------------------");
                    Console.WriteLine(ServerOLd);
                    Console.WriteLine("---------------------------SERVER ACTUAL----------------------------");

                    // Re-keys the stored profile from its old uuidUser to the new identifier
                    // before the in-memory copy is updated and saved with put.
                    getUserLocal.putUuidUser(uuidNewUser, dGetLoginConfigTableOldUser.uuidUser);
                    dGetLoginConfigTableOldUser.uuidUser = uuidNewUser;
                    dGetLoginConfigTableOldUser.ValueServer = ServerOLd; 
                    // A failed save stops before the credential copy and the old-table deletion,
                    // leaving "UserActive" empty so migration is retried.
                    if (!getUserLocal.put(dGetLoginConfigTableOldUser)) return;

                    configTableUserCredentialDB userCredentialDB = new configTableUserCredentialDB();
                    // The credential row is stored under the same new uuid as the profile and
                    // carries over name, password and the biometric flag; its result is not
                    // checked.
                    userCredentialDB.post(new userCredentialTable_V2
                    {
                        uuid = uuidNewUser,
                        name = dCredentialOldTable.name,
                        password = dCredentialOldTable.password,
                        accesBiometric = dCredentialOldTable.accesBiometric
                    });
                    
                    // Old tables are removed only after the new rows are written, so an earlier
                    // failure leaves the source data in place.
                    getDataFromOldTableUser.Delete();
                    getDataFromOldTableConnectionEndPoint.Delete();

                    // Set last: this marks the migration as done and makes the new identifier the
                    // active user.
                    Preferences.Set("UserActive", uuidNewUser);
                }
            }
        }
        catch (Exception e)
        {
            // Exceptions are only logged; "UserActive" stays unset, so the next start tries again.
            Console.WriteLine(e.Message);
        }
        
    }

    /// <summary>
    /// Registrar Rutas
    /// </summary>
    public void registerRoutes()
    {
        // Each name maps to a page type, so Shell can navigate to it by route string.
        Routing.RegisterRoute("qrScanView",                                                            typeof(qrScanView));
        Routing.RegisterRoute("qrScanPreview",                                                         typeof(qrScanPreview));
        Routing.RegisterRoute("loginView",                                                             typeof(loginView));
        Routing.RegisterRoute("validateConfigUserView",                                                typeof(validateConfigUserView));
        Routing.RegisterRoute("configFormatView",                                                      typeof(configFormatView));
        Routing.RegisterRoute("configRecordView",                                                      typeof(configRecordView));
        Routing.RegisterRoute("configQueueView",                                                       typeof(configQueueView));
        Routing.RegisterRoute("configDateRangeView",                                                   typeof(configDateRangeView));
        Routing.RegisterRoute("RoleUserView",                                                          typeof(RoleUserView));
        Routing.RegisterRoute("NodeAndUsersView",                                                      typeof(NodeAndUsersView));
        // RoleUserView is registered both on its own and under NodeAndUsersView, so it resolves
        // from either navigation path.
        Routing.RegisterRoute("NodeAndUsersView/RoleUserView",                                         typeof(RoleUserView));
        Routing.RegisterRoute("alertsDetailView",                                                      typeof(alertsDetailView));
        Routing.RegisterRoute("reportsDetailView",                                                     typeof(reportsDetailView));
        // Slash-separated routes register a page hierarchy, letting Shell resolve each page
        // relative to its parent route, for example alertsDetailPluginsView when navigating from
        // alertsDetailView.
        Routing.RegisterRoute("alertsDetailView/alertsDetailPluginsView",                              typeof(alertsDetailPluginsView));
        Routing.RegisterRoute("alertsDetailView/alertsDetailPluginsView/attachmentView",               typeof(attachmentView));
        Routing.RegisterRoute("alertsDetailView/alertsDetailPluginsView/attachmentView/attachmentDetailView", typeof(attachmentDetailView));
        Routing.RegisterRoute("alertsDetailView/alertsDetailPluginsView/attachmentView/attachmentDetailView/attachmentAddView", typeof(attachmentAddView));
        Routing.RegisterRoute("alertsDetailView/alertsDetailPluginsView/attachmentView/attachmentDetailView/attachmentAddView/attachmentAddTakePhotoView", typeof(attachmentAddTakePhotoView));
        Routing.RegisterRoute("alertsDetailView/alertsDetailPluginsView/attachmentView/attachmentDetailView/attachmentPreviewDetailView", typeof(attachmentPreviewDetailView));
        Routing.RegisterRoute("alertsDetailView/alertsDetailPluginsView/qualificationView", typeof(qualificationView));
        Routing.RegisterRoute("alertsDetailView/alertsDetailPluginsView/qualificationMain", typeof(qualificationMain));
        Routing.RegisterRoute("alertsDetailView/alertsDetailPluginsView/qualificationView/qualificationTypeView", typeof(qualificationTypeView));
        Routing.RegisterRoute("alertsDetailView/alertsDetailPluginsView/qualificationView/qualificationTypeResultView", typeof(qualificationTypeResultView));
        Routing.RegisterRoute("alertsDetailView/alertsDetailPluginsView/qualificationView/qualificationTypePendingView", typeof(qualificationTypePendingView));
        Routing.RegisterRoute("alertsDetailView/alertsDetailPluginsView/qualificationView/qualificationIndicatorsView", typeof(qualificationIndicatorsView));
        Routing.RegisterRoute("alertsDetailView/alertsDetailPluginsView/qualificationView/qualificationActionTakenView", typeof(qualificationActionTakenView));
        // The qualification test pages live in the MVVM.Views.qualification_Test namespace, hence
        // the qualified type names.
        Routing.RegisterRoute("alertsDetailView/alertsDetailPluginsView/qualificationTypeTest", typeof(MVVM.Views.qualification_Test.qualificationTypeTest));
        Routing.RegisterRoute("alertsDetailView/alertsDetailPluginsView/qualificationTypeTest/qualificationOptionsView", typeof(MVVM.Views.qualification_Test.qualificationOptionsView));
        Routing.RegisterRoute("alertsDetailView/alertsDetailPluginsView/qualificationTypeTest/qualificationOptionsView/qualificationReview", typeof(MVVM.Views.qualification_Test.qualificationReview));
    }

    /// <summary>
    /// Clear Data cache from configtableServer
    /// </summary>
    private async Task clearDbLocal() {
        try
        {
            // A missing preference reads as false, so on a device that never stored it the tables
            // are cleared on every start.
            bool isSavedConfig = Preferences.Get("isSavedConfiguration", false);
            if(!isSavedConfig) {
                configTableServerDB configTableServer                               = new configTableServerDB();
                configTableUserDB configTableUser                                   = new configTableUserDB();
                configTableViewerAlertConfig configTableViewerAlertConfigLocal      = new configTableViewerAlertConfig();
                // Clears the server endpoints, user profiles and viewer alert configuration kept
                // in the new tables; the old tables that migrateData reads are not touched here.
                configTableServer.delete();
                configTableUser.delete();
                configTableViewerAlertConfigLocal.delete();
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and ignored so startup continues.
            System.Console.WriteLine(ex.Message);
        }
        
    }
}
