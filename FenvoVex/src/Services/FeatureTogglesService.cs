using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Services.Interfaces;
using Plugin.BLE;

namespace FenvoVex.Services
{
    /// <summary>
    /// Holds the feature toggle groups the API (or the logon result) gave last; they are loaded on
    /// first use.
    /// </summary>
    public class FeatureTogglesService : IFeatureTogglesService
    {
        private readonly IAPIService _apiService;
        private List<FeatureToggleGroup> _toggles;

        public FeatureTogglesService(IAPIService apiService)
        {
            _apiService = apiService;
        }

        /// <inheritdoc />
        public async Task<List<FeatureToggleGroup>> GetAsync(bool refresh)
        {
            if (refresh || _toggles == null)
            {
                _toggles = await _apiService.GetFeatureToggles() ?? new List<FeatureToggleGroup>();
            }

            return _toggles;
        }

        /// <summary>
        /// Loads the toggles again, unless a Bluetooth device is connected (a hub being set up).
        /// </summary>
        public async Task RefreshAsync()
        {
            if (CrossBluetoothLE.Current.Adapter.ConnectedDevices.Any())
            {
                Logger.LogEvent("A BLE device is connected - feature toggles not refreshed", this);
                return;
            }

            await GetAsync(true);
        }

        /// <summary>
        /// Active when the group of that name is visible, Inactive when it is not, Unknown when
        /// there is no such group or the toggles could not be loaded.
        /// </summary>
        public async Task<EToggleStatus> GetStatusAsync(string feature)
        {
            List<FeatureToggleGroup> toggles;
            try
            {
                toggles = await GetAsync(false);
            }
            catch (Exception ex)
            {
                ex.LogException(this, feature);
                return EToggleStatus.Unknown;
            }

            var group = toggles.FirstOrDefault(g => g.Name == feature);
            if (group == null)
            {
                return EToggleStatus.Unknown;
            }

            return group.IsVisible ? EToggleStatus.Active : EToggleStatus.Inactive;
        }

        /// <inheritdoc />
        public Task UpdateWithToggles(IEnumerable<FeatureToggleGroup> toggles)
        {
            _toggles = toggles?.ToList();
            return Task.CompletedTask;
        }
    }
}
