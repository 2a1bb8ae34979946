/*
 * Declares one member, ClearAllNotifications, which takes and returns nothing.
 */
namespace SelfServiceApp;

public interface INotificationService
{
    void ClearAllNotifications();
}
