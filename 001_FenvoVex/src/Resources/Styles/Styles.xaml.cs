namespace FenvoVex.Resources.Styles
{
    /// <summary>
    /// The app-wide styles, colours, converters and the chart tooltip template (Styles.xaml).
    /// </summary>
    public partial class Styles : ResourceDictionary
    {
        public Styles()
        {
            InitializeComponent();
        }
    }
}
