namespace FenvoVex.Common.Constants
{
    /// <summary>
    /// Tab indexes of the main page. A home user has hubs, users, reports (notifications) and more;
    /// a service user has hubs, notifications and more (index 2).
    /// </summary>
    public enum HubTabs
    {
        MyHubs = 0,
        Hubs = MyHubs,
        Users = 1,
        Notifications = 1,
        Reports = 2,
        More = 3
    }
}
