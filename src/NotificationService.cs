/*
 * Implements INotificationService by cancelling every notification this app has posted, through
 * the system NotificationManager.
 */
using Android.App;
using Android.Content;
using Plugin.FirebasePushNotification;

namespace SelfServiceApp;

public class NotificationService : INotificationService
{
    public void ClearAllNotifications()
    {
        var notificationManager = (NotificationManager)Platform.AppContext.GetSystemService(Context.NotificationService);
        notificationManager.CancelAll();
    }
}
