/*
 * A TabbedPage that carries three bindable values (an unread flag, a count and a tab index) for
 * whatever renders or binds to it. The page never reads these values itself and draws nothing from
 * them. Each value is stored through GetValue/SetValue, so setting one raises PropertyChanged for
 * listeners and works with XAML bindings. No propertyChanged callbacks are registered, so reacting
 * to a change is left entirely to outside code.
 */
using Xamarin.Forms;

namespace FenvoVex.Controls
{
    public class BottomTabbedPage : TabbedPage 
    {

        /// <summary>
        /// Sets or retrieves whether the Notifications tab should display notifications
        /// 
        /// </summary>
        public bool HasUnreadNotifications
        {
            get
            {
                return (bool)GetValue(HasUnreadNotificationsProperty);
            }
            set
            {
                SetValue(HasUnreadNotificationsProperty, value);
            }
        }

        /// <summary>
        /// Sets or retrieves the number of unread notifications
        /// 
        /// </summary>
        public int NotificationCount
        {
            get
            {
                return (int)GetValue(NotificationCountProperty);
            }
            set
            {
                SetValue(NotificationCountProperty, value);
            }
        }

        public int TabIndexForNotificationIcon
        {
            get
            { return (int)GetValue(TabIndexForNotificationIconProperty); }
            set { SetValue(TabIndexForNotificationIconProperty, value); }
        }

        /// <summary>
        /// Defaults are false, 0 and -1, so a fresh page reports no unread items, a zero count and
        /// a negative index that is outside zero-based tab positions.
        /// </summary>
        public static readonly BindableProperty HasUnreadNotificationsProperty =
        BindableProperty.Create(nameof(HasUnreadNotifications), typeof(bool), typeof(bool),
                        false, propertyChanged: null);

        public static readonly BindableProperty NotificationCountProperty =
        BindableProperty.Create(nameof(NotificationCount), typeof(int), typeof(int),
                        0, propertyChanged: null);

        public static readonly BindableProperty TabIndexForNotificationIconProperty =
        BindableProperty.Create(nameof(TabIndexForNotificationIcon), typeof(int), typeof(int),
                        -1, propertyChanged: null);
    }
}
