// Stand-in for the Android platform (Mono.Android and AndroidX): only the types and members that
// MainActivity, MainApplication, NotificationService and the Resource designer files use, with plain
// working behaviour on a machine with no Android. PhoneHost.Telefono is the phone that holds them.
using PhoneHost;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes { Lollipop = 21, N = 24, O = 26, Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string texto;
        Uri(string texto) { this.texto = texto; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => texto;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionAppNotificationSettings = "android.settings.APP_NOTIFICATION_SETTINGS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ExtraAppPackage = "android.provider.extra.APP_PACKAGE";
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400,
        SmallestScreenSize = 0x800, Density = 0x1000
    }

    public class ApplicationInfo
    {
        public int Uid { get; } = 10123;
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    public class Intent
    {
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public string Action { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public List<string> Categories { get; } = new();
        public Dictionary<string, object> Extras { get; } = new();

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, int value) { Extras[name] = value; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

        public override string ToString() =>
            Action + (Data == null ? "" : " " + Data) + string.Concat(Extras.Select(e => $" {e.Key}={e.Value}"));
    }

    public class Context
    {
        public const string NotificationService = "notification";
        public const string AppOpsService = "appops";

        public string PackageName => "com.example.fuelapp";
        public Android.Content.PM.ApplicationInfo ApplicationInfo { get; } = new();
        // Where the app's own files live on the phone.
        public string FilesDir => Telefono.DataDir;

        public object GetSystemService(string name) => name switch
        {
            NotificationService => Telefono.Notifications,
            AppOpsService => new Android.App.AppOpsManager(),
            _ => null
        };

        // The phone opens the activity that the intent names; the settings screen is the only one
        // the app opens, and there the user turns the app's notifications on.
        public void StartActivity(Intent intent)
        {
            Telefono.StartedActivities.Add(intent);
            Telefono.Log("opens settings: " + intent);
            if (intent.Action == Android.Provider.Settings.ActionAppNotificationSettings)
                Telefono.Notifications.Enabled = true;
        }
    }
}

namespace Android.App
{
    using Android.Content;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public string Label { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; internal set; } = new Application();
        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        // Android's Activity.Application property; here a nested type, so that inside an activity
        // "Application.Context" reaches Android's Application and not MAUI's, which the implicit
        // usings also bring.
        public abstract class Application : Android.App.Application { }
        public Intent Intent { get; set; } = new Intent();
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        // What Android calls when it starts the activity.
        public void PerformCreate(Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }

    public enum AppOpsManagerMode { Allowed = 0, Ignored = 1, Errored = 2, Default = 3 }

    public class AppOpsManager
    {
        public AppOpsManagerMode CheckOpNoThrow(string op, int uid, string packageName) =>
            Telefono.Notifications.Enabled ? AppOpsManagerMode.Allowed : AppOpsManagerMode.Ignored;
    }

    // What the app shows in the phone's notification shade; whether the user lets it show them is
    // kept in the phone's data folder.
    public class NotificationManager
    {
        public List<string> Shown { get; } = new();

        public bool Enabled
        {
            get => File.Exists(Path.Combine(Telefono.DataDir, "notifications_on"));
            set
            {
                string f = Path.Combine(Telefono.DataDir, "notifications_on");
                if (value) File.WriteAllText(f, "1"); else File.Delete(f);
            }
        }

        public void Notify(string text)
        {
            if (!Enabled) return;
            Shown.Add(text);
            Telefono.Log("notification: " + text);
        }

        public void CancelAll()
        {
            Shown.Clear();
            Telefono.Log("notifications cleared");
        }
    }
}

namespace AndroidX.Core.App
{
    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Android.Content.Context context) => new();
        public bool AreNotificationsEnabled() => Telefono.Notifications.Enabled;
    }
}

namespace PhoneHost
{
    // The phone itself: its data folder, what it prints, what the app started and copied.
    public static class Telefono
    {
        public static string DataDir { get; set; } = Path.Combine(Path.GetTempPath(), "selfservice-phone");
        public static TextWriter Out { get; set; } = Console.Out;
        public static Android.App.NotificationManager Notifications { get; } = new();
        public static List<Android.Content.Intent> StartedActivities { get; } = new();
        public static string ClipboardText { get; set; }

        public static void Log(string line)
        {
            lock (Out) Out.WriteLine("* " + line);
        }
    }
}
