/*
 * Shows one partner passed in through navigation and opens that partner's link in the device
 * browser when tapped. ApplyQueryAttributes sets SelectedPartner, and the link command reads it
 * later.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Services.Interfaces;

namespace FenvoVex.ViewModels
{
    public class PartnersDetailPageViewModel : BaseViewModel
    {
        #region Constructor

        public PartnersDetailPageViewModel(INavigationService navigationService, IPopupService popupService) : base(navigationService, popupService)
        {
            LinkTappedCommand = new Command(ExecuteLinkTappedCommand);
        }

        #endregion

        #region Public Properties 

        public ICommand LinkTappedCommand
        {
            get => _LinkTappedCommand;
            set
            {
                if (Equals(_LinkTappedCommand, value))
                    return;

                _LinkTappedCommand = value;
                OnPropertyChanged(nameof(LinkTappedCommand));
            }
        }

        #endregion

        #region Binding Members

        private ICommand _LinkTappedCommand;

        private Partner _SelectedPartner;
        /// <summary>
        /// PropertyChanged is raised only when Equals reports a different partner.
        /// </summary>
        public Partner SelectedPartner
        {
            get => _SelectedPartner;
            set
            {
                if (Equals(_SelectedPartner, value))
                    return;

                _SelectedPartner = value;
                OnPropertyChanged(nameof(SelectedPartner));
            }
        }
        #endregion

        #region Navigation Methods

        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            try
            {
                if (parameters.ContainsKey("partner"))
                {
                    // Only a present partner key replaces SelectedPartner; otherwise the earlier
                    // value stays.
                    SelectedPartner = parameters.GetValue<Partner>("partner");
                }
            }
            catch (Exception e)
            {
                // A failed read is logged and not rethrown.
                Logger.LogException(e, this);
            }
            finally
            {
                // The dictionary is emptied even after an error, so applying it again finds no
                // partner key.
                parameters.Clear();
            }
        }        

        #endregion

        #region Command methods

        /// <summary>
        /// CanNavigate stops a second tap from opening the browser again while the first launch is
        /// awaited.
        /// </summary>
        private async void ExecuteLinkTappedCommand(object obj)
        {
            Logger.LogEvent("User has pressed the link button. Selected Partner: " + SelectedPartner?.DisplayName + " Selected Link: " + SelectedPartner?.LinkValue, this);

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // A null partner or a null link does nothing beyond the log line.
                    if (SelectedPartner?.LinkValue != null)
                    {
                        Logger.LogEvent("Launching " + SelectedPartner.LinkValue + " in browser.", this);
                        // A LinkValue that is not an absolute URI makes the Uri constructor throw,
                        // and the exception is logged below.
                        await Browser.OpenAsync(new Uri(SelectedPartner.LinkValue));
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception, this);
                }
                finally
                {
                    // The flag is always reset, so the link stays tappable after a failure.
                    CanNavigate = true;
                }
            }
        }

        #endregion
    }
}
