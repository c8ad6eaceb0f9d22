namespace FenvoVex.Controls
{
    /// <summary>
    /// The app's list cell for item templates built in code.
    /// </summary>
    public class CustomViewCell : ViewCell
    {
    }
}
