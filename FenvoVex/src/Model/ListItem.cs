namespace FenvoVex.Model
{
    /// <summary>
    /// One choice of a picker or dialog: its id, the text shown and optional extra data (e.g. a time
    /// zone's IANA id).
    /// </summary>
    public class ListItem
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public string ExtraInfo { get; set; }
    }
}
