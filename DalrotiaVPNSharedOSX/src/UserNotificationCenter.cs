/*
 * Shows macOS user notifications and runs each one's OnClick action when the user activates it.
 * Show gives every delivered notification a fresh GUID identifier and keeps the caller's
 * UserNotification under that key. The nested delegate, installed on the default notification
 * center by the constructor, looks up that key when a notification is activated.
 */
using System.Collections.Concurrent;
using Dalrotia.VPN.Core;
using Foundation;

namespace Dalrotia.VPN.Shared.OSX
{
    public class UserNotificationCenter : IUserNotificationCenter
    {
        ConcurrentDictionary<string, UserNotification> notifications = new ConcurrentDictionary<string, UserNotification>();

        public UserNotificationCenter()
        {
            NSUserNotificationCenter.DefaultUserNotificationCenter.Delegate = new NotificationDelegate(this);
        }

        public void Show(UserNotification notification)
        {
            var notify = new NSUserNotification();
            // A null title falls back to the application name from IProductSettings.
            notify.Title = notification.Title == null ? DiContainer.Resolve<IProductSettings>().ApplicationName : notification.Title;
            notify.Identifier = System.Guid.NewGuid().ToString();
            notify.InformativeText = notification.Text;
            notify.SoundName = NSUserNotification.NSUserNotificationDefaultSoundName;
            // The entry is stored before delivery so that an activation can always find it.
            notifications[notify.Identifier] = notification;

            NSUserNotificationCenter.DefaultUserNotificationCenter.DeliverNotification(notify);
        }

        class NotificationDelegate : NSUserNotificationCenterDelegate
        {
            UserNotificationCenter notificationCenter;

            public NotificationDelegate(UserNotificationCenter notificationCenter)
            {
                this.notificationCenter = notificationCenter;
            }

            public override void DidActivateNotification(NSUserNotificationCenter center, NSUserNotification userNotification)
            {
                UserNotification notification;
                if (notificationCenter.notifications.TryGetValue(userNotification.Identifier, out notification))
                {
                    // The entry is overwritten with null rather than removed, so the key stays in
                    // the dictionary.
                    notificationCenter.notifications[userNotification.Identifier] = null;
                    notification.OnClick?.Invoke();
                }
                
                // The notification is removed from the delivered list whether or not it was found.
                NSUserNotificationCenter.DefaultUserNotificationCenter.RemoveDeliveredNotification(userNotification);
            }

            public override bool ShouldPresentNotification(NSUserNotificationCenter center, NSUserNotification notification)
            {
                // Returning true has the system show notifications even while the app is
                // frontmost.
                return true;
            }
        }
    }
}
