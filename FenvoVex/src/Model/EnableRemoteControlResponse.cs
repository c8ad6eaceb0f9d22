/*
 * Integer result code of enabling remote control, with optional hub details.
 */
namespace FenvoVex.Model;

public class EnableRemoteControlResponse
{
    public int ResultCode { get; set; }

    public Hub? HubDetails { get; set; }
}
