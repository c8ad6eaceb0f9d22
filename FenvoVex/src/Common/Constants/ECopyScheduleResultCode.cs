/*
 * Schedule copy outcome; Successful is 0, so it is also the default.
 */
namespace FenvoVex.Common.Constants
{
    public enum ECopyScheduleResultCode
    {
        Successful = 0x0,
        CouldNotLoadScheduleFromAppliance = 0x1,
        CouldNotSendScheduleToAppliances = 0x2
    }
}
