/*
 * Builds a page whose view model arrives through the constructor and reads back as a typed binding
 * context.
 */
namespace FenvoVex.Views;

public partial class AddApplianceVerifyPage : BaseContentPage
{
    public AddApplianceVerifyPage(ViewModels.AddApplianceVerifyPageViewModel vm)
    {
        InitializeComponent();
        // Must set through base, since the typed BindingContext below is read-only.
        base.BindingContext = vm;
    }

    /// <summary>
    /// Yields null if the context later holds another type.
    /// </summary>
    public new ViewModels.AddApplianceVerifyPageViewModel? BindingContext => base.BindingContext as ViewModels.AddApplianceVerifyPageViewModel;

}
