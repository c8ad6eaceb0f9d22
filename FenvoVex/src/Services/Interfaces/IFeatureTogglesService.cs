using FenvoVex.Common.Constants;
using FenvoVex.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FenvoVex.Services.Interfaces
{
    /// <summary>
    /// Holds the feature toggle groups. GetAsync(false) may return what is already held, while
    /// GetAsync(true) and RefreshAsync load the toggles again from the API. UpdateWithToggles
    /// replaces them with the given groups.
    /// </summary>
    public interface IFeatureTogglesService
    {
        /// <summary>
        /// Gets the feature toggles
        /// </summary>
        /// <param name="refresh">True if we need to force download from the api</param>
        Task<List<FeatureToggleGroup>> GetAsync(bool refresh);

        /// <summary>
        /// Force refreshs the toggles
        /// </summary>
        Task RefreshAsync();

        /// <summary>
        /// Gets the current feature status.
        /// </summary>
        Task<EToggleStatus> GetStatusAsync(string feature);

        /// <summary>
        /// Updates with toggles.
        /// </summary>
        /// <param name="toggles">The toggles.</param>
        Task UpdateWithToggles(IEnumerable<FeatureToggleGroup> toggles);
    }
}
