/*
 * Acts as the app's launcher activity. On creation it passes the launch intent to the Firebase
 * push plugin, lets the fingerprint plugin find this activity, and then checks whether
 * notifications are allowed. If they are off, it opens this app's system settings screen, picking
 * the screen and extras by Android version. The check runs on every OnCreate, so the settings
 * screen comes back each time while notifications stay disabled.
 */
using Android.OS;
using Android.App;
using Android.Content;
using Android.Content.PM;
using AndroidX.Core.App;
using Plugin.FirebasePushNotification;
using Plugin.Fingerprint;

namespace SelfServiceApp;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density, Label = "SELF SERVICE")]
public class MainActivity : MauiAppCompatActivity
{
    /// <summary>
    /// App-op name checked only below API 24, where NotificationManagerCompat is not used.
    /// </summary>
    const string OPSTR_POST_NOTIFICATION = "android:post_notification";

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Hands the starting intent to the push plugin so that a launch from a tapped notification
        // gets processed.
        FirebasePushNotificationManager.ProcessIntent(this, Intent, true);
        CrossFingerprint.SetCurrentActivityResolver(() => this);
        RequestNotificationPermission();

    }
    public bool AreNotificationsEnabled()
    {
        // From API 24 the compat manager answers directly; older versions fall through to the
        // app-ops check for this app's uid and package.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            return NotificationManagerCompat.From(Application.Context).AreNotificationsEnabled();

        var appOpsManager = (AppOpsManager)Application.Context.GetSystemService(AppOpsService);
        var packageName = Application.Context.PackageName;
        var appInfo = Application.Context.ApplicationInfo;
        int uid = appInfo.Uid;
        var result = appOpsManager.CheckOpNoThrow(OPSTR_POST_NOTIFICATION, uid, packageName);
        // Any mode other than Allowed counts as disabled.
        return result == AppOpsManagerMode.Allowed;
    }

    public void RequestNotificationPermission()
    {
        if (!AreNotificationsEnabled())
        {
            var intent = new Intent();

            // API 26 and later take the documented package extra; the Lollipop branch passes
            // package and uid as plain string keys instead.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                intent.SetAction(Android.Provider.Settings.ActionAppNotificationSettings);
                intent.PutExtra(Android.Provider.Settings.ExtraAppPackage, Application.Context.PackageName);
            }
            else if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                intent.SetAction(Android.Provider.Settings.ActionAppNotificationSettings);
                intent.PutExtra("app_package", Application.Context.PackageName);
                intent.PutExtra("app_uid", Application.Context.ApplicationInfo.Uid);
            }
            else
            {
                intent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
                intent.AddCategory(Intent.CategoryDefault);
                intent.SetData(Android.Net.Uri.Parse("package:" + Application.Context.PackageName));
            }
            // NewTask is needed because the settings screen is started from the application
            // context, not from this activity.
            intent.SetFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
