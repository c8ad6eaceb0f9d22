/*
 * Shows CommunityToolkit popups over Shell's current page on the main thread and remembers the
 * shown one so ClearPopupStackAsync can close it. Only one popup is tracked, and the field is
 * cleared whenever a ShowPopupAsync call finishes or a clear runs.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Views;
using FenvoVex.Services.Interfaces;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace FenvoVex.Services
{
    public class PopupService : IPopupService
    {
        private CommunityToolkit.Maui.Views.Popup currentPopup = null;

        /// <summary>
        /// Returns the popup's result once it closes; the finally resets the field even when no
        /// current page exists and NullReferenceException is thrown.
        /// </summary>
        public async Task<object> ShowPopupAsync(CommunityToolkit.Maui.Views.Popup popup)
        {
            try
            {
                currentPopup = popup;
                var page = Shell.Current?.CurrentPage;
                if (page == null)
                {
                    throw new NullReferenceException();
                }
                return await MainThread.InvokeOnMainThreadAsync(async () => await page.ShowPopupAsync(popup));
            }
            finally
            {
                currentPopup = null;
            }
        }

        public void ClosePopup(CommunityToolkit.Maui.Views.Popup popup)
        {
            popup.Close();
        }

        /// <summary>
        /// Closes the tracked popup, if any, on the main thread, and clears the field whether or
        /// not closing succeeds.
        /// </summary>
        public async Task ClearPopupStackAsync()
        {
            try
            {
                if (currentPopup is not null)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await currentPopup.CloseAsync();
                    });
                }
            }
            finally
            {
                currentPopup = null;
            }
        }
    }
}
