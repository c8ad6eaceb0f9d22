/*
 * Pairs a hub id with its security code for hub requests.
 */
namespace FenvoVex.Model;
public class HubParameter
{
    public string? HubId { get; set; }
    public string? SecurityCode { get; set; }
}
