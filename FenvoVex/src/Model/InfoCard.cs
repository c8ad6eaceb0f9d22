namespace FenvoVex.Model
{
    /// <summary>
    /// One card of a help or introduction carousel; the link (text and page route) is optional.
    /// </summary>
    public class InfoCard
    {
        public string CardTitle { get; set; }

        public string CardText { get; set; }

        /// <summary>
        /// Image name.
        /// </summary>
        public string ImageSource { get; set; }

        public string CardLinkText { get; set; }

        /// <summary>
        /// Shell route the link opens.
        /// </summary>
        public string CardLinkAddress { get; set; }
    }
}
