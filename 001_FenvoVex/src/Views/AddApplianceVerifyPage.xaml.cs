using FenvoVex.Models;
using FenvoVex.Resources.Localization;

using FenvoVex.Helpers;

namespace FenvoVex.Views;

public partial class AddApplianceVerifyPage : BaseContentPage
{
    /// <summary>
    /// Hides the inherited property; yields null when the context is another type.
    /// </summary>
    public new ViewModels.AddApplianceVerifyPageViewModel? BindingContext => base.BindingContext as ViewModels.AddApplianceVerifyPageViewModel;

}
