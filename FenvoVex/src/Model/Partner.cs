namespace FenvoVex.Model;

/// <summary>
/// A partner offer shown on the partners page; LinkValue is the address it opens.
/// </summary>
public class Partner
{
    public string DisplayName { get; set; }

    public string LinkValue { get; set; }
}
