/*
 * Pairs a hub ID with a zone ID.
 */
namespace FenvoVex.Model
{
    public class ZoneParameter
    {
        public string HubId { get; set; }

        public string ZoneId { get; set; }
    }
}
