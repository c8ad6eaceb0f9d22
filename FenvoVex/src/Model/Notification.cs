using System;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Validation;
using Newtonsoft.Json;

namespace FenvoVex.Model;

/// <summary>
/// An in-app notification (GetNotifications). The notifications list binds IsRead and IsSelected,
/// which change while it is shown.
/// </summary>
public class Notification : ValidatableBase
{
    public string Id { get; set; }

    public NotificationType NotificationType { get; set; }

    public string HubId { get; set; }

    public string HubName { get; set; }

    /// <summary>
    /// First name of the user who caused the notification; empty for system messages.
    /// </summary>
    public string SenderFirstName { get; set; }

    public string Title { get; set; }

    public string Content { get; set; }

    /// <summary>
    /// When the notification was created, in UTC.
    /// </summary>
    public DateTime CreatedOn { get; set; }

    private bool _isRead;
    public bool IsRead
    {
        get => _isRead;
        set => SetProperty(ref _isRead, value);
    }

    private bool _isSelected;
    /// <summary>
    /// Ticked in the list's delete mode.
    /// </summary>
    [JsonIgnore]
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    /// <summary>
    /// General notifications come from the system, the others from another user.
    /// </summary>
    [JsonIgnore]
    public bool IsSystem => NotificationType == NotificationType.General;

    /// <summary>
    /// The sender's initial, shown in place of the system logo.
    /// </summary>
    [JsonIgnore]
    public string Initial => string.IsNullOrEmpty(SenderFirstName) ? string.Empty : SenderFirstName.Substring(0, 1).ToUpperInvariant();

    /// <summary>
    /// The line shown in the list: the title, or the content when there is no title.
    /// </summary>
    [JsonIgnore]
    public string ListDisplayedText => string.IsNullOrEmpty(Title) ? Content : Title;

    [JsonIgnore]
    public string NotificationDateToDisplay => CreatedOn.ToLocalTime().ToString("dd MMM yyyy HH:mm");
}
