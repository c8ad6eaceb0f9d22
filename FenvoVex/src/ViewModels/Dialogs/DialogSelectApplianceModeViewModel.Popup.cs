/*
 * Backs a popup for choosing an appliance mode. The view binds SetApplianceModeCommand with a
 * numeric CommandParameter, which is converted to an EApplianceModes value and returned through
 * ClosePopupAction. ShowLimitedOptions is a bindable flag for the view that this class only
 * stores. CanNavigate drops repeat taps while the close is being awaited.
 */
using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using Microsoft.Maui.Controls;

namespace FenvoVex.ViewModels.Dialogs
{
    public class DialogSelectApplianceModeViewModel : ObservableObject
    {
        /// <summary>
        /// Only defined when a conversion succeeds. A failed conversion never calls it, so the
        /// popup stays open.
        /// </summary>
        public Func<EApplianceModes?, System.Threading.Tasks.Task> ClosePopupAction;


        private ICommand _setApplianceModeCommand;

        public ICommand SetApplianceModeCommand
        {
            get { return _setApplianceModeCommand; }
            set
            {
                if (Equals(_setApplianceModeCommand, value)) return;
                _setApplianceModeCommand = value;
                OnPropertyChanged(nameof(SetApplianceModeCommand));
            }
        }

        private bool _showLimitedOptions;

        public bool ShowLimitedOptions
        {
            get => _showLimitedOptions;
            set
            {
                if (_showLimitedOptions == value)
                    return;

                _showLimitedOptions = value;
                OnPropertyChanged();
            }
        }

        private bool canNavigate = true;

        public bool CanNavigate
        {
            get => canNavigate;
            set
            {
                if (canNavigate == value)
                    return;

                canNavigate = value;
                OnPropertyChanged();
            }
        }

        public DialogSelectApplianceModeViewModel()
        {
            SetApplianceModeCommand = new Command(ExecuteSetApplianceModeCommand);
        }

        private async void ExecuteSetApplianceModeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Convert.ToInt16 accepts boxed numbers and numeric strings, so "2" becomes 2
                    // and is then cast to EApplianceModes. A null parameter gives 0. Text that is
                    // not a number throws FormatException, and a value outside the short range
                    // throws OverflowException; both are logged by the catch. The cast does not
                    // check that the number is a defined enum member, so an undefined value is
                    // passed on as it is.
                    var mode = Convert.ToInt16(obj);

                    Logger.LogEvent(
                        $"User has pressed the set appliance mode button. New Mode Selected: {((EApplianceModes) mode)}");
                    await ClosePopupAction?.Invoke((EApplianceModes) mode);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
