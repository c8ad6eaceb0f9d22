/*
 * Byte-backed status; values 2 and 3 name states beyond active and inactive.
 */
namespace FenvoVex.Common.Constants
{
    public enum EStatus : byte
    {
        Inactive = 0x0,
        Active = 0x1,
		DSMMode = 0x2,
		LocalFrequencyControlActive = 0x3
	}    
}
