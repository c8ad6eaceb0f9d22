/*
 * The popup's constructor loads its XAML. If the binding context is the mode-selection view model,
 * it passes in the limited-options flag and wires the model's close callback so the chosen mode is
 * handed to CloseAsync.
 */
using FenvoVex.Common.Constants;
using FenvoVex.ViewModels.Dialogs;

namespace FenvoVex.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogSelectApplianceMode
    {
        #region - Constructors & destructors -
        public DialogSelectApplianceMode(bool showLimitedOptions)
        {
            InitializeComponent();

            // Setting VM props
            if (BindingContext is DialogSelectApplianceModeViewModel vm)
            {
                vm.ShowLimitedOptions = showLimitedOptions;
                vm.ClosePopupAction = async (EApplianceModes? param) =>
                {
                    await CloseAsync(param);
                };
            }
        }
        #endregion
    }
}
