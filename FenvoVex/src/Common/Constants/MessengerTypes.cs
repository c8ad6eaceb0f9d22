/*
 * Defines the message types passed through the CommunityToolkit messenger, each a
 * ValueChangedMessage wrapping one value that receivers read from its Value property. Senders and
 * receivers are matched by message class, not by the value's type, so two messages that both carry
 * a bool, such as OnResumeMessage and OnSleepMessage, still reach different handlers.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using FenvoVex.Model;
using System.Collections.Generic;

namespace FenvoVex.Common.Constants
{
    public static class MessengerTypes
    {
        public class ShowHideEnvironmentMessage : ValueChangedMessage<bool>
        {
            public ShowHideEnvironmentMessage(bool showEnvironment) : base(showEnvironment)
            {
            }
        }

        public class WifiNetworksMessage : ValueChangedMessage<List<WifiInformation>>
        {
            public WifiNetworksMessage(List<WifiInformation> wifiNetworks) : base(wifiNetworks)
            {

            }
        }

        public class OnResumeMessage : ValueChangedMessage<bool>
        {
            public OnResumeMessage(bool value) : base(value)
            {

            }
        }

        public class OnSleepMessage : ValueChangedMessage<bool>
        {
            public OnSleepMessage(bool value) : base(value)
            {

            }
        }

        /// <summary>
        /// The bool carried is the isSignedIn argument passed in.
        /// </summary>
        public class NavigateToMessage : ValueChangedMessage<bool>
        {
            public NavigateToMessage(bool isSignedIn) : base(isSignedIn)
            {
            }
        }

        public class NotificationReceivedMessage : ValueChangedMessage<bool>
        {
            public NotificationReceivedMessage(bool notificationReceived) : base(notificationReceived)
            {
            }
        }

        /// <summary>
        /// Carries the string given as pnsHandle, with no checking in this constructor.
        /// </summary>
        public class PushNotificationRegistrationMessage : ValueChangedMessage<string>
        {
            public PushNotificationRegistrationMessage(string pnsHandle) : base(pnsHandle)
            {
            }
        }

        /// <summary>
        /// Carries an int count of unread notifications; this constructor accepts any value,
        /// including zero or negative.
        /// </summary>
        public class UnreadNotificationCountMessage : ValueChangedMessage<int>
        {
            public UnreadNotificationCountMessage(int unreadNotifications) : base(unreadNotifications)
            {
            }
        }

        /// <summary>
        /// The string value is the id of a hub, given as hubId.
        /// </summary>
        public class ReportsReadyMessage : ValueChangedMessage<string>
        {
            public ReportsReadyMessage(string hubId) : base(hubId)
            {
            }
        }

        public class CheckUserStatusMessage : ValueChangedMessage<bool>
        {
            public CheckUserStatusMessage(bool check) : base(check)
            {
            }
        }
    }
}
