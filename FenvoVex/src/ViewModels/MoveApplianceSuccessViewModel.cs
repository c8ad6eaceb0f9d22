/*
 * Backs the confirmation page shown after appliances are moved or a zone is deleted.
 * ApplyQueryAttributes reads the page mode and zone name from the navigation parameters, builds
 * Title and DetailedMessage from localized resources, and then empties the parameters. The close
 * command returns to the root page with tab 0 selected, and the stored mode, zone name and hub id
 * appear in its log line.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Services.Interfaces;
using FenvoVex.Resx;

namespace FenvoVex.ViewModels
{
    public class MoveApplianceSuccessViewModel : BaseViewModel
    {
        #region Private Members

        /// <summary>
        /// Set only when the mode parameter is present; otherwise it keeps the enum default.
        /// </summary>
        private MoveApplianceSuccessPageType _mode;

        #endregion

        #region Constructor

        public MoveApplianceSuccessViewModel(INavigationService navigationService, IPopupService popupService) : base(navigationService, popupService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
        }

        #endregion

        #region Public Properties 
        
        public ICommand CloseCommand
        {
            get => _CloseCommand;
            set
            {
                // Assigning the same command skips the change notification.
                if (Equals(_CloseCommand, value))
                    return;

                _CloseCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }

        public string Title
        {
            get => _Title;
            set
            {
                // The comparison is ordinal, so a value that differs only in case still counts as
                // a change and raises a notification.
                if (string.Equals(_Title, value, StringComparison.Ordinal))
                    return;

                _Title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string DetailedMessage
        {
            get => _DetailedMessage;
            set
            {
                if (string.Equals(_DetailedMessage, value, StringComparison.Ordinal))
                    return;

                _DetailedMessage = value;
                OnPropertyChanged(nameof(DetailedMessage));
            }
        }

        #endregion

        #region Binding Members

        private ICommand _CloseCommand;
        private string _Title;
        private string _DetailedMessage;
        private string __ZoneName;
        private string __HubId;

        /// <summary>
        /// These private properties still raise PropertyChanged under their own names. Their values
        /// are read here only for message formatting and logging.
        /// </summary>
        private string _ZoneName
        {
            get => __ZoneName;
            set
            {
                if (string.Equals(__ZoneName, value, StringComparison.Ordinal))
                    return;

                __ZoneName = value;
                OnPropertyChanged(nameof(_ZoneName));
            }
        }
        private string _HubId
        {
            get => __HubId;
            set
            {
                if (string.Equals(__HubId, value, StringComparison.Ordinal))
                    return;

                __HubId = value;
                OnPropertyChanged(nameof(_HubId));
            }
        }

        #endregion

        #region Navigation Methods

        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            // The base handling runs first, before this method clears the dictionary.
            base.ApplyQueryAttributes(parameters); 

            try
            {
                if (parameters.ContainsKey("moveApplianceSuccessMode"))
                {
                    _mode = parameters.GetValue<MoveApplianceSuccessPageType>("moveApplianceSuccessMode");
                    // The zone name is read only when the mode key is present, and it fills each
                    // message's format placeholder.
                    _ZoneName = parameters.GetValue<string>("zoneName");

                    // A mode not listed here leaves Title and DetailedMessage at their previous
                    // values.
                    switch (_mode)
                    {
                        case MoveApplianceSuccessPageType.SingleAppliance:
                            Title = LanguageResources.ProductMovedUppercase;
                            DetailedMessage = string.Format(LanguageResources.ProductMovedDetail, _ZoneName);
                            break;
                        case MoveApplianceSuccessPageType.MultipleAppliances:
                            Title = LanguageResources.ProductsMovedUppercase;
                            DetailedMessage = string.Format(LanguageResources.ProductsMovedDetail, _ZoneName);
                            break;
                        case MoveApplianceSuccessPageType.ZoneDeletedAppliancesMoved:
                            Title = LanguageResources.ZoneDeletedUppercase;
                            DetailedMessage = string.Format(LanguageResources.ZoneDeletedAndProductsMoved, _ZoneName);
                            break;
                    }
                }

                if (parameters.ContainsKey("hubId"))
                {
                    // The hub id is read independently of the mode, so either key can arrive
                    // alone.
                    _HubId = parameters.GetValue<string>("hubId");
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, and fields set before the failure keep their
                // new values.
                Logger.LogException(e, this);
            }
            finally
            {
                // This runs whether or not reading succeeded, so a later call with the same
                // dictionary finds no keys.
                parameters.Clear();
            }
        }

        #endregion

        #region Command methods

        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close button. Hub Id: {_HubId} Zone Name: {_ZoneName} Mode: {_mode}", this);

            // CanNavigate blocks repeated taps while navigation is in progress. Because the
            // handler is async void, callers cannot await it, so failures are caught here.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent($"Going back to root", this);
                    // The root page receives selectedTab 0 along with the navigation.
                    await NavigationService.GoBackToRootAsync(new Dictionary<string, object>() { { "selectedTab", 0 } });
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception, this);
                }
                finally
                {
                    // Resetting in finally keeps a failed navigation from leaving the close button
                    // disabled.
                    CanNavigate = true;
                }
            }
        }

        #endregion
    }
}
