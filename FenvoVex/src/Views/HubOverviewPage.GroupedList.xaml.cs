/*
 * Sets up the page each time it appears, choosing between an empty state and a loading state based
 * on whether the configuration manager has any home heating zones. In the loading state it shows
 * the tabs and busy indicator, hides both lists, and gives each grouped list the same header
 * template. Each step logs exceptions as fatal and swallows them, so appearing carries on.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Akavache;

using FenvoVex.Managers;
using Prism.Commands;
using Prism.Logging;
using Prism.Navigation;

using Syncfusion.SfPicker.XForms;

using Xamarin.Essentials;
using Xamarin.Forms;
using FenvoVex.Models;
using FenvoVex.Models.Hub;
using FenvoVex.Services.Hub;
using FenvoVex.Common.Constants;
using Endpoint.Extensions;
using Endpoint.Models;
using Acr.UserDialogs;
using Endpoint.Models.MELCloud.Schedule;
using Endpoint.Utilities;
using TaskExtensions = FenvoVex.Common.Extensions.TaskExtensions;
using Endpoint.Models.MELCloud;

namespace FenvoVex.Views {
    public partial class HubOverviewPage : ContentPage, INavigationAware {

        #region Main

        /// <summary>
        /// Exceptions from UpdateUI are logged and swallowed here, so base.OnAppearing below still
        /// runs.
        /// </summary>
        protected override void OnAppearing() {
            try {
                UpdateUI();
            }
            catch( Exception ex ) {
                _logger.Fatal( "[HubOverviewPage] OnAppearing", ex );
            }

            base.OnAppearing();
        }

        private void UpdateUI() {
            try {
                // Count() enumerates the zones; with zero zones the else branch shows the empty
                // state and leaves Tabs visibility unchanged.
                if( _ConfigurationManager.HomeHeatingZones.Count() > 0 ) {
                    setupUI();
                }
                else {
                    vwNoZones.IsVisible = true;
                    vwNoAppliances.IsVisible = true;
                    busyindicator.IsVisible = false;
                    lstHeatingZones.IsVisible = false;
                    lstAppliances.IsVisible = false;
                }
            }
            catch( Exception ex ) {
                _logger.Fatal( "[HubOverviewPage] UpdateUI", ex );
            }
        }

        private void setupUI() {
            try {
                Tabs.IsVisible = true;
                vwNoZones.IsVisible = false;
                vwNoAppliances.IsVisible = false;
                busyindicator.IsVisible = true;

                // Both lists stay hidden while the busy indicator shows; nothing in this method
                // reveals them again.
                lstHeatingZones.IsVisible = false;
                lstAppliances.IsVisible = false;

                busyindicator.Title = Languages.BrisaroResources.Initialising;
                busyindicator.TextColor = Color.FromHex( "#fdbd05" );

                // Both lists get identical group headers, so a header change here affects zones
                // and appliances alike.
                setupGroupedListTemplate( lstHeatingZones );
                setupGroupedListTemplate( lstAppliances );
            }
            catch( Exception ex ) {
                _logger.Fatal( "[HubConfigurePage] setupUI", ex );
            }
        }

        private void setupGroupedListTemplate( ListView lvw ) {
            try {
                lvw.HasUnevenRows = true;
                // Color(0) is a gray level of 0 with full alpha, so the separators are opaque
                // black.
                lvw.SeparatorColor = new Color( 0 );
                // The factory builds one header cell per group, bound to that group's Key.
                lvw.GroupHeaderTemplate = new DataTemplate( () => {
                    Label label = new Label { };
                    label.SetBinding( Label.TextProperty, "Key" );
                    // Prefers the page's own darkColorLabel style and falls back to the
                    // application-level resource when the page lacks it.
                    label.Style = ( Style )( Resources != null && Resources.TryGetValue( "darkColorLabel", out object style ) ? style : Application.Current.Resources[ "darkColorLabel" ] );
                    label.AutomationId = "lblZoneGroup";
                    label.VerticalTextAlignment = TextAlignment.End;

                    // Padding is 16 horizontally and 20 vertically, on a light grey band.
                    StackLayout stackLayout = new StackLayout {
                        Padding = new Thickness( 16, 20, 16, 20 ),
                        BackgroundColor = Color.FromRgb( 242, 242, 246 ),
                        Children = { label }
                    };

                    return new ViewCell {
                        View = stackLayout
                    };
                } );
            }
            catch( Exception ex ) {
                _logger.Fatal( "[HubOverviewPage] setupGroupedListTemplate", ex );
            }
        }

        #endregion
    }
}
