// Stand-in for Plugin.FirebasePushNotification (no registry serves it): the push token is a random
// value kept in the phone's data folder, and a push that the phone stand-in delivers is shown in the
// notification shade and raised as OnNotificationReceived.
using Android.App;
using Android.Content;
using PhoneHost;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public IDictionary<string, object> Data { get; }
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) { Data = data; }
    }

    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);

    public interface IFirebasePushNotification
    {
        string Token { get; }
        event FirebasePushNotificationDataEventHandler OnNotificationReceived;
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current => FirebasePushNotificationManager.Instancia;
    }

    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        internal static readonly FirebasePushNotificationManager Instancia = new();
        public static string DefaultNotificationChannelId { get; set; }
        public static string DefaultNotificationChannelName { get; set; }

        public string Token { get; private set; } = "";
        public event FirebasePushNotificationDataEventHandler OnNotificationReceived;

        public static void Initialize(Context context, bool resetToken, bool createDefaultNotificationChannel = true, bool autoRegistration = true)
        {
            string archivo = Path.Combine(context.FilesDir, "push_token");
            if (resetToken || !File.Exists(archivo))
                File.WriteAllText(archivo, Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)));
            if (autoRegistration)
                Instancia.Token = File.ReadAllText(archivo);
        }

        // A notification tapped while the app was closed would arrive in the launch intent; the
        // phone stand-in starts the app from its icon, so there is nothing to process.
        public static void ProcessIntent(Activity activity, Intent intent, bool enableDelayedResponse = true) { }

        // A push arrives from the server.
        public static void Deliver(string text)
        {
            Telefono.Notifications.Notify(text);
            Instancia.OnNotificationReceived?.Invoke(Instancia, new FirebasePushNotificationDataEventArgs(new Dictionary<string, object> { ["body"] = text }));
        }
    }
}
