using FenvoVex.Common.Effects;
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class RenameAppliance : BaseContentPage
{
    #region Constructor

    /// <summary>
    /// The view model is supplied by the caller and becomes the page's binding context.
    /// </summary>
    public RenameAppliance(RenameApplianceViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    #endregion Constructor

    #region Override Methods

    /// <summary>
    /// The hardware back press runs the view model's close command instead of the default
    /// navigation.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if (BindingContext is RenameApplianceViewModel vm)
            vm.CloseCommand.Execute(null);

        // Returning true marks the back press as handled, even when the binding context isn't this
        // view model.
        return true;
    }

    #endregion Override Methods
}
