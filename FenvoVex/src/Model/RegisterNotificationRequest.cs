namespace FenvoVex.Model;

/// <summary>
/// Push registration of this device (RegisterForNotificationsAndGetRegistrationId): the earlier
/// registration id, if any, and the push handle.
/// </summary>
public class RegisterNotificationRequest
{
    public string RegistrationId { get; set; }

    public string PnsHandle { get; set; }
}
