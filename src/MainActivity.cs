/*
 * Android launcher activity that initializes the dialog and fingerprint plugins after the MAUI
 * activity is created.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Acr.UserDialogs;
using Plugin.Fingerprint;

namespace Monitor_Mobile;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        UserDialogs.Init(this);
                
        // The fingerprint plugin calls this resolver to get the activity that shows its prompt.
        CrossFingerprint.SetCurrentActivityResolver(() => this);
    }
}
