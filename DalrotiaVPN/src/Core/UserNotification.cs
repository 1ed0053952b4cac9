/*
 * A notification for IUserNotificationCenter.Show, with an OnClick action.
 */
using System;

namespace Dalrotia.VPN.Core
{
    public class UserNotification
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public Action OnClick { get; set; }
    }
}
