using System.Collections.Generic;
using System.Threading.Tasks;

namespace FenvoVex.Services.Interfaces
{
    /// <summary>
    /// PerformAbsoluteNavigation must be called only once the user is authenticated and the hubs
    /// are in session, because it resets the root. NavigateAsync pushes a page onto the back stack.
    /// GoBackAsync and GoBackToRootAsync pop pages off it, and the optional parameters are passed
    /// to the page that is reached.
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// This should be called after user is authenticated and hubs is set in session
        /// </summary>
        Task PerformAbsoluteNavigation();

        /// <summary>
        /// Get the current navigation root - should be the current tab if authorized
        /// </summary>
        string GetCurrentShellRoot();

        /// <summary>
        /// Navigate to a new page and add the page to the back stack
        /// </summary>
        /// <param name="path">route to navigate to</param>
        /// <param name="parameters">navigation parameters to pass to the page</param>
        Task NavigateAsync(string path, Dictionary<string, object> parameters = null, bool animate = true);

        /// <summary>
        /// Go back to the previous page as per the back stack.
        /// </summary>
        /// <param name="parameters">navigation parameters to pass to the page</param>
        Task GoBackAsync(Dictionary<string, object> parameters = null);

        /// <summary>
        /// Navigate to the root page of the current stack
        /// </summary>
        /// <param name="parameters">navigation parameters to pass to the page</param>
        Task GoBackToRootAsync(Dictionary<string, object> parameters = null);
    }
}
