using System;

namespace FenvoVex.Model;

/// <summary>
/// New name for a heating profile (RenameProfile).
/// </summary>
public class RenameProfileRequest
{
    public Guid ProfileId { get; set; }

    public string ProfileName { get; set; }
}
