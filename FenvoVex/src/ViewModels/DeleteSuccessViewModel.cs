/*
 * Shows a confirmation after an appliance or zone is deleted. Navigation passes the kind of item
 * and its name, which pick the title and message. Closing returns to the root page with the MyHubs
 * tab selected.
 */
using System.Windows.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;

namespace FenvoVex.ViewModels;
public class DeleteSuccessViewModel : BaseViewModel
{
    public DeleteSuccessViewModel(INavigationService navigationService, IPopupService popupService) : base(navigationService, popupService)
    {
        CloseCommand = new Command(ExecuteCloseCommand);
    }

    #region Properties 
    public ICommand CloseCommand
    {
        get => _CloseCommand;
        set
        {
            if (Equals(_CloseCommand, value)) return;
            _CloseCommand = value;
            OnPropertyChanged(nameof(CloseCommand));
        }
    }

    private ICommand _CloseCommand;

    public string Title
    {
        get => _Title;
        set {
            if (string.Equals(_Title , value , StringComparison.Ordinal)) return;
            _Title = value;
            OnPropertyChanged(nameof(Title));
        }
    }
    private string _Title;

    public string DetailedMessage
    {
        get => _DetailedMessage;
        set {
            if (string.Equals(_DetailedMessage , value , StringComparison.Ordinal)) return;
            _DetailedMessage = value;
            OnPropertyChanged(nameof(DetailedMessage));
        }
    }
    private string _DetailedMessage;
    
    #endregion
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);
        try
        {
            // itemName is read only when the mode is present. Any exception from these reads is
            // logged, and Title and DetailedMessage stay unset.
            if (parameters.ContainsKey("deleteSuccessMode"))
            {
                var deleteSuccessMode = parameters.GetValue<DeleteSuccessPageType>("deleteSuccessMode");
                var itemName = parameters.GetValue<string>("itemName");
                // A mode other than Appliance or Zone matches no case, so both texts stay unset.
                switch (deleteSuccessMode)
                {
                    case DeleteSuccessPageType.Appliance :
                        Logger.LogEvent($"{nameof(DeleteSuccessViewModel)} opened with mode: Appliance.",this);
                        Title = LanguageResources.ApplianceDeletedUppercase;
                        DetailedMessage = string.Format(LanguageResources.TheApplianceXHasBeenDeletedSuccessfully, itemName);
                        break;
                    case DeleteSuccessPageType.Zone :
                        Logger.LogEvent($"{nameof(DeleteSuccessViewModel)} opened with mode: Zone.",this);
                        Title = LanguageResources.ZoneDeletedUppercase;
                        DetailedMessage = string.Format(LanguageResources.TheZoneXHasBeenDeletedSuccessfully,itemName);
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
        finally
        {
            // Cleared even after a failure, so a later call with the same dictionary finds no
            // keys.
            parameters.Clear();
        }
    }
    
    #region Private methods

    private async void ExecuteCloseCommand(object obj)
    {
        Logger.LogEvent("User has pressed the close button", this);
        // CanNavigate is cleared while navigating and restored in finally, so repeated taps are
        // ignored until the navigation finishes or throws.
        if (CanNavigate)
        {
            
            CanNavigate = false;
            try
            {
                Logger.LogEvent("Going back to root",this);
                // Goes back to the root rather than one page. The MyHubs tab index is passed as an
                // int under selectedTab.
                await NavigationService.GoBackToRootAsync(new Dictionary<string, object>() { { "selectedTab" , (int)HubTabs.MyHubs} });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    #endregion
}
