namespace FenvoVex.Model
{
    /// <summary>
    /// A user's role on a hub.
    /// </summary>
    public enum UserType
    {
        Owner,
        Admin,
        HeatingEngineer
    }
}
