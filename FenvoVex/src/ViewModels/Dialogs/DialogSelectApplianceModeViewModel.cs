/*
 * Backs the appliance-mode selection popup. Its command takes the chosen mode as its parameter,
 * writes a user-action log entry naming that mode, and awaits ClosePopupAction with it. The owning
 * view must assign ClosePopupAction before the command runs, because it starts as null.
 */
using System.Windows.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Utils;
using FenvoVex.ViewModels.Base;

namespace FenvoVex.ViewModels.Dialogs;

public class DialogSelectApplianceModeViewModel : BaseViewModel
{
    #region - Properties -
    public Func<EApplianceModes?, Task> ClosePopupAction { get; set; } = null!;
    public bool ShowLimitedOptions { get; set; }
    public ICommand SetApplianceModeCommand { get; } = null!;

    #endregion

    #region - Constructors & destructors-
    public DialogSelectApplianceModeViewModel()
    {
        SetApplianceModeCommand = new AsyncCommand(
            execute: CloseAction
        );
    }

    #endregion

    #region - Methods -

    #region Private Methods

    private async Task CloseAction(object obj)
    {
        string modeStr;
        switch (obj)
        {
            case EApplianceModes.Eco:
                modeStr = Strings.Eco;
                break;
            case EApplianceModes.Frost:
                modeStr = Strings.Frost;
                break;
            case EApplianceModes.Home:
                modeStr = Strings.Home;
                break;
            // A null parameter, Off, or any other value that is not Eco, Frost or Home is logged
            // as Off and replaced with EApplianceModes.Off, so the cast below always receives a
            // mode.
            default:
                modeStr = Strings.Off;
                obj = EApplianceModes.Off;
                break;
        }
        LogEventUtils.AddCustomLog(LogEventUtils.UserAction, Resx.LanguageResources.ClickChangeModeSelectAppliance + ": " + modeStr);

        await ClosePopupAction((EApplianceModes)obj);
    }
    #endregion
    #endregion
}
