using CommunityToolkit.Maui.Views;
using System.Threading.Tasks;

namespace FenvoVex.Services.Interfaces
{
    /// <summary>
    /// ShowPopupAsync completes with the popup's result as an untyped object, so callers must cast
    /// it. ClearPopupStackAsync closes every open popup.
    /// </summary>
    public interface IPopupService
    {
        /// <summary>
        /// Shows a popup
        /// </summary>
        /// <param name="popup">The popup.</param>
        Task<object> ShowPopupAsync(Popup popup);

        /// <summary>
        /// Closes a popup
        /// </summary>
        /// <param name="popup">The popup.</param>
        void ClosePopup(Popup popup);

        /// <summary>
        /// Clears the popup stack
        /// </summary>
        Task ClearPopupStackAsync();
    }
}
