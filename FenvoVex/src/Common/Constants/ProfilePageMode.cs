/*
 * Profile page scope: zone 0 or appliance 1.
 */
namespace FenvoVex.Common.Constants
{
    public enum ProfilePageMode
    {
        Zone = 0x0,
        Appliance = 0x1
    }
}
