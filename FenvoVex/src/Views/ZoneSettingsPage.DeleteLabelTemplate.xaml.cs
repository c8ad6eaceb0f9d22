/*
 * Builds a data template for an uppercase delete-zone label whose style is looked up in the page
 * resources first, then in the application resources.
 */
using CommunityToolkit.Maui.Core.Extensions;
using FenvoVex.ViewModels;
using FenvoVex.Services;
using FenvoVex.Resx;
using UserDialogs = Acr.UserDialogs.UserDialogs;
using FenvoVex.Common;
using static FenvoVex.Shared;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Buttons;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using FenvoVex.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZoneSettingsPage : BaseContentPage
    {
        public ZoneSettingsPage()
        {
            InitializeComponent();
        }

        private DataTemplate CreateDeleteZoneLabelTemplate()
        {
            // The factory runs each time the template is inflated, so every use gets a new label
            // and repeats the style lookup.
            return new DataTemplate(() =>
            {
                var label = new StaticLabel
                {
                    FontAutoScalingEnabled = false,
                    Text = LanguageResources.DeleteZoneUppercase,
                    Style = FindStyle("roundedSolidOutlineButtonLabel")
                };
                // Screen readers skip this label and its children.
                AutomationProperties.SetExcludedWithChildren(label, true);
                return label;
            });
        }

        private Style FindStyle(string key)
        {
            // A page-level entry with the same key wins over the application one, and an entry
            // that is not a Style is passed over.
            if (Resources != null && Resources.TryGetValue(key, out var value) && value is Style style)
                return style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue) && appValue is Style appStyle)
                return appStyle;
            // When neither level holds the key, the label gets a null style.
            return null;
        }
    }
}
