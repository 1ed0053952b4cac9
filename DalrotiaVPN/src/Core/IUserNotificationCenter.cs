/*
 * Contract for showing a UserNotification to the user.
 */
namespace Dalrotia.VPN.Core
{
    public interface IUserNotificationCenter
    {
        void Show(UserNotification notification);
    }
}
