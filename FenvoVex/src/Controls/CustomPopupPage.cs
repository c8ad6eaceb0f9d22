using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace FenvoVex.Controls
{

    /// <summary>
    /// A custom Popup Page
    /// </summary>
    public class CustomPopupPage : PopupPage
    {
        /// <summary>
        /// Marker type with no behaviour of its own.
        /// </summary>
        public CustomPopupPage()
        {
        }

    }
}
