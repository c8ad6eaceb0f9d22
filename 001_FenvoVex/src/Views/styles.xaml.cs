using FenvoVex.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HotWaterSettingsPage : BaseContentPage
    {
        public HotWaterSettingsPage()
        {
            // Must run before ApplyBindings, because the named recognizers and labels are only
            // created here and would be null otherwise.
            this.InitializeComponent();
            // Bindings hold no source of their own; their paths resolve against whatever
            // BindingContext the page is given, so the view model can be assigned before or after
            // this call.
            this.ApplyBindings();
        }

        private void ApplyBindings()
        {
            // Paths come from nameof on the view model, so renaming a view-model member breaks the
            // build instead of silently leaving the binding empty.
            this.SetBinding(BackCommandProperty, nameof(HotWaterSettingsPageViewModel.BackCommand), BindingMode.TwoWay);
            this.SetBinding(ApplianceSettingsCanBeEditedProperty, nameof(HotWaterSettingsPageViewModel.ApplianceSettingsCanBeEdited), BindingMode.TwoWay);

            this.NormalTemperatureChangeTapRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HotWaterSettingsPageViewModel.ChangeNormalTemperatureCommand), BindingMode.TwoWay);
            // Label text uses the property's default mode, so values flow from the view model to
            // the label only.
            this.NormalTempLabel.SetBinding(Label.TextProperty, nameof(HotWaterSettingsPageViewModel.NormalTemp));

            this.BoostTempChangeTapRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HotWaterSettingsPageViewModel.ChangeBoostTemperatureCommand), BindingMode.TwoWay);
            this.BoostTempLabel.SetBinding(Label.TextProperty, nameof(HotWaterSettingsPageViewModel.BoostTemp));

            this.HygieneSettingsChangeTapRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HotWaterSettingsPageViewModel.ChangeHygieneSettingsCommand), BindingMode.TwoWay);
            this.HygieneFrequencyLabel.SetBinding(Label.TextProperty, nameof(HotWaterSettingsPageViewModel.HygieneFrequency));
            this.HygieneTemperatureLabel.SetBinding(Label.TextProperty, nameof(HotWaterSettingsPageViewModel.HygieneTemp));

            this.RenameApplianceRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HotWaterSettingsPageViewModel.RenameApplianceCommand), BindingMode.TwoWay);
            this.OpenEnergyUsageRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HotWaterSettingsPageViewModel.OpenEnergyUsageCommand), BindingMode.TwoWay);
            this.NavigateToApplianceDetailsRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HotWaterSettingsPageViewModel.NavigateToApplianceDetailsCommand), BindingMode.TwoWay);
            this.HelpRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HotWaterSettingsPageViewModel.HelpCommand), BindingMode.TwoWay);

            // Bound on the page itself rather than on the delete recognizer.
            this.SetBinding(CanDeleteProperty, nameof(HotWaterSettingsPageViewModel.CanDelete), BindingMode.TwoWay);
            this.DeleteApplianceRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HotWaterSettingsPageViewModel.DeleteApplianceCommand), BindingMode.TwoWay);
        }
    }
}
