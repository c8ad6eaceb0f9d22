/*
 * Backs a success screen shown after a profile is applied: navigation query parameters become a
 * localized detail message, and a close command returns to the previous page. ApplyQueryAttributes
 * reads the profile name and appliance count before the keys whose messages use them, so both
 * values are in place when the format strings run. The close command shares the base class
 * CanNavigate flag to block overlapping navigation.
 */
using FenvoVex.Common.Util;
using FenvoVex.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using FenvoVex.Resx;

namespace FenvoVex.ViewModels
{
    public class ApplyProfileSuccessViewModel : BaseViewModel
    {
        #region Properties

        private int _numberOfAppliances;
        private string _profileName;
        private ICommand _closeCommand;
        private string _profileSuccessDetail;
        #endregion

        public ApplyProfileSuccessViewModel(INavigationService navigationService, IPopupService popupService) : base(navigationService, popupService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
        }

        #region Command

        public ICommand CloseCommand
        {
            get => _closeCommand;
            set
            {
                if (Equals(_closeCommand, value)) return;
                _closeCommand = value;
                OnPropertyChanged();
            }
        }
        #endregion

        public string ProfileSuccessDetail
        {
            get => _profileSuccessDetail;
            set
            {
                if (string.Equals(_profileSuccessDetail, value, StringComparison.Ordinal)) return;
                _profileSuccessDetail = value;
                OnPropertyChanged();
            }
        }

        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            try
            {
                if (parameters.ContainsKey("profileName"))
                {
                    // Stored in a field rather than shown directly, because it only appears inside
                    // the appliance or zone message built below.
                    _profileName = parameters.GetValue<string>("profileName");
                }
                if (parameters.ContainsKey("applianceName"))
                {
                    var applianceName = parameters.GetValue<string>("applianceName");                    
                    // When both applianceName and zoneName are supplied, the zone message assigned
                    // later replaces this one.
                    ProfileSuccessDetail = string.Format(LanguageResources.ProfileSuccessDetailAppliance, _profileName, applianceName);
                }

                if (parameters.ContainsKey("noOfAppliances"))
                {
                    _numberOfAppliances = parameters.GetValue<int>("noOfAppliances");
                }

                if (parameters.ContainsKey("zoneName"))
                {
                    var zoneName = parameters.GetValue<string>("zoneName");
                    // A count above 1 picks the plural format, e.g. noOfAppliances 3 gives
                    // ProfileSuccessDetailZone with the name, 3 and the zone; 1, or a missing key
                    // leaving the field at 0 on a new instance, picks the one-appliance format.
                    ProfileSuccessDetail = string.Format((_numberOfAppliances>1) ? LanguageResources.ProfileSuccessDetailZone : LanguageResources.ProfileSuccessDetailZoneOneAppliance, _profileName, _numberOfAppliances, zoneName);
                }
            }
            catch (Exception ex)
            {
                // A failure skips the remaining keys, so ProfileSuccessDetail keeps whatever was
                // set before it.
                Logger.LogException(ex, this, "");
            }
            finally
            {
                // Runs after success or failure, leaving the dictionary empty.
                parameters.Clear();
            }
        }

        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent("User has pressed the close button.", this, "");
            // Ignores further taps while a back navigation is still awaited; the finally block
            // re-enables navigation even if it throws.
            if (!CanNavigate)
                return;
            CanNavigate = false;
            try
            {
                await NavigationService.GoBackAsync(null);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this, "");
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }
}
