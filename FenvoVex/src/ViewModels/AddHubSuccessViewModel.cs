/*
 * Drives the final screen of adding a hub. It receives the hub id through query attributes and
 * offers two actions. Adding a product continues to "AddApplianceVerifyPage" with the hub id.
 * Closing returns through the inherited GoBackToRootOrOverview on the main thread. Both actions
 * first invalidate the cached "AddHubRequest" and use the inherited CanNavigate flag to ignore
 * repeated presses.
 */
using System.Windows.Input;
using Akavache;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Services.Interfaces;

namespace FenvoVex.ViewModels;

public class AddHubSuccessViewModel : BaseViewModel
{
    #region variables

    ICommand addProduct;
    ICommand close;
    /// <summary>
    /// Filled only by ApplyQueryAttributes; until then it is null, and null is what gets logged and
    /// passed on.
    /// </summary>
    string hubId;
    
    #endregion
    #region properties

    public ICommand AddProductCommand
    {
        get => addProduct;
        set
        {
            if (Equals(addProduct, value))
            {
                return;
            }

            addProduct = value;
            OnPropertyChanged(nameof(AddProductCommand));
        }
    }
    
    public ICommand CloseCommand
    {
        get => close;
        set
        {
            if (Equals(close, value))
            {
                return;
            }

            close = value;
            OnPropertyChanged(nameof(CloseCommand));
        }
    }

    private string HubId
    {
        get => hubId;
        set
        {
            // An ordinal comparison means only an exact character match counts as unchanged and
            // suppresses the notification.
            if (string.Equals(hubId, value, StringComparison.Ordinal))
            {
                return;
            }

            hubId = value;
            OnPropertyChanged(nameof(HubId));
        }
    }
    
    #endregion
    #region constructor

    public AddHubSuccessViewModel(INavigationService navigationService, IPopupService popupService)
        : base(navigationService, popupService)
    {
        AddProductCommand = new Command(ExecuteAddProductCommand);
        CloseCommand = new Command(ExecuteCloseCommand);
    }

    #endregion
    #region public methods

    /// <summary>
    /// Navigation calls this with the previous page's parameters, for example a dictionary holding
    /// "hubId".
    /// </summary>
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);

        try
        {
            // If the key is absent, HubId keeps its current value.
            if (parameters.ContainsKey("hubId"))
            {
                HubId = parameters.GetValue<string>("hubId");
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
        finally
        {
            // Runs in finally, so the caller's dictionary is emptied whether or not reading hubId
            // succeeded.
            parameters.Clear();
        }
    }
    
    #endregion
    #region private methods

    private async void ExecuteAddProductCommand(object obj)
    {
        // Logged before the CanNavigate check, so every press is recorded, including presses that
        // are ignored.
        Logger.LogEvent($"User has pressed the add product button. Hub Id: {HubId}", this);
        
        try
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // This drops the finished request so a later add-hub flow does not start from
                    // it; if the call throws, the navigation is skipped.
                    await BlobCache.InMemory.InvalidateObject<AddHubRequest>("AddHubRequest");
                    
                    var param = new Dictionary<string, object>
                    {
                        { "hubId", HubId }
                    };
                        
                    await NavigationService.NavigateAsync(
                        "AddApplianceVerifyPage",
                        param,
                        true);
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
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
    }

    private async void ExecuteCloseCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the close button. Hub Id: {HubId}", this);

        try
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await BlobCache.InMemory.InvalidateObject<AddHubRequest>("AddHubRequest");
                    
                    Logger.LogEvent($"Going back root overview. Hub Id: {HubId}", this);
                    
                    // BeginInvokeOnMainThread only queues the lambda. The finally block therefore
                    // restores CanNavigate before the navigation has run, and the surrounding
                    // catches never see exceptions thrown inside the lambda.
                    MainThread.BeginInvokeOnMainThread(async () => await GoBackToRootOrOverview(HubId, false, true));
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
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
    }
    
    #endregion
}
