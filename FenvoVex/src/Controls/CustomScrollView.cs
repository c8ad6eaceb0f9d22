namespace FenvoVex.Controls
{
    /// <summary>
    /// The app's scroll view for page and popup bodies.
    /// </summary>
    public class CustomScrollView : ScrollView
    {
    }
}
