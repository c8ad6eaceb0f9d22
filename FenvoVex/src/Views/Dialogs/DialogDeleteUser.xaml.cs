/*
 * Popup code-behind that gives its view model the user to remove and a formatted detail message,
 * and lets the view model close the popup.
 */
using System.CodeDom.Compiler;
using CommunityToolkit.Maui.Views;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.ViewModels.Dialogs;

namespace FenvoVex.Views.Dialogs;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DialogDeleteUser
{
    public DialogDeleteUser(HubUser hubUser)
    {
        InitializeComponent();

        // Setup runs only when InitializeComponent leaves this view model as the binding context;
        // otherwise nothing is wired.
        if (BindingContext is DialogDeleteUserViewModel vm)
        {
            vm.HubUser = hubUser;

            vm.DetailText = string.Format(LanguageResources.RemoveHubAccessDetail, hubUser.FullName, hubUser.HubFriendlyName);

            vm.ClosePopupAction = async (param) =>
            {
                await CloseAsync(param);
            };
        }
    }
}
