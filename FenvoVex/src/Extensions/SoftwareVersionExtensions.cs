using System;
using Shared.RemoteAccess.Model;

namespace FenvoVex.Extensions;

/// <summary>
/// Extension methods for Software Version handling
/// </summary>
public static class SoftwareVersionExtensions
{
    /// <summary>
    /// Checks if the software version is 9.0.1 or greater
    /// </summary>
    public static bool IsVersion901OrHigher(this SoftwareVersion version)
    {
        // A missing version counts as older than 9.0.1.
        if (version == null)
        {
            return false;
        }

        // Compares major, then minor, then patch, so 9.1.0 and 10.0.0 pass while 9.0.0 and 8.9.9
        // fail.
        return version.Major > 9 ||
               (version.Major == 9 && version.Minor > 0) ||
               (version.Major == 9 && version.Minor == 0 && version.Patch >= 1);
    }
}
