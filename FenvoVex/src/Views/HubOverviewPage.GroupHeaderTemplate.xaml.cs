/*
 * Builds a template for list group headers: each header is a padded, light-grey stack holding a
 * label bound to the group's Key. The label's style is looked up by key in the page's resources
 * first and then in the application's, so a page-level style wins.
 */
using FenvoVex.Models;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HubOverviewPage : ContentPage, INavigationAware
    {
        public HubOverviewPage()
        {
            InitializeComponent();
        }

        private DataTemplate CreateApplianceGroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var groupLabel = new Label
                {
                    AutomationId = "lblApplianceGroup",
                    VerticalTextAlignment = TextAlignment.End,
                    Style = FindStyle("darkColorLabel")
                };
                // The binding resolves against each header's binding context, so that object must
                // expose a Key property, or the label stays empty.
                groupLabel.SetBinding(Label.TextProperty, "Key");

                var headerLayout = new StackLayout
                {
                    Padding = new Thickness(16, 20, 16, 20),
                    BackgroundColor = Color.FromRgb(242, 242, 246)
                };
                headerLayout.Children.Add(groupLabel);

                return new ViewCell { View = headerLayout };
            });
        }

        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var pageValue))
            {
                // If the page has this key but its value is not a Style, the cast gives null and
                // the application resources are not checked.
                return pageValue as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return appValue as Style;
            }

            // A null Style leaves the label with default styling.
            return null;
        }
    }
}
