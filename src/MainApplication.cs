/*
 * Configures Firebase push notifications when the Android process starts, and builds the MAUI app
 * through MauiProgram.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Plugin.FirebasePushNotification;


namespace SelfServiceApp;

[Application]
public class MainApplication : MauiApplication
{
    public override void OnCreate()
    {
        base.OnCreate();

        // Notification channels exist only from API 26, so the default channel id and name are set
        // only there, and before Initialize runs.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
        {
            FirebasePushNotificationManager.DefaultNotificationChannelId = "FirebasePushNotificationChannel";
            FirebasePushNotificationManager.DefaultNotificationChannelName = "General";
        }
        FirebasePushNotificationManager.Initialize(this, false, true, true);
        
        CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) => {
        };
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

    /// <summary>
    /// The Android runtime uses this constructor to wrap the existing Java application object.
    /// </summary>
    public MainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }
}
