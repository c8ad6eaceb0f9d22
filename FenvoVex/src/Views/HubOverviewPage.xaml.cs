/*
 * Hides the navigation bar on this Xamarin.Forms page and, on a background task, warms the
 * FFImageLoading cache with compiled icon resources so that later views can draw them without
 * first loading them. Two icons are cached with a solid tint, and the rest are cached as-is. The
 * Prism navigation callbacks are left empty and virtual for subclasses to override.
 */
using FenvoVex.Common.Utils;
using FFImageLoading;
using FFImageLoading.Transformations;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HubOverviewPage : ContentPage, INavigationAware
    {
        public HubOverviewPage()
        {
            // Builds the XAML-defined visual tree; it must run before anything touches named
            // elements.
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // The task is never awaited, so the constructor returns at once and the page can
            // appear before any icon is cached.
            Task.Factory.StartNew(() =>
            {
                // One try wraps every preload, so an exception on any call skips all the preloads
                // after it.
                try
                {
                    var target1 = ImageService.Instance.LoadCompiledResource("temp_circle");
                    // EnableSolidColor recolours every opaque pixel to the given hex, so the
                    // cached variant is a flat near-white shape.
                    target1.Transformations.Add(new TintTransformation
                    {
                        EnableSolidColor = true,
                        HexColor = "#FFFDFDFD"
                    });
                    // Preload loads the transformed image into the cache without binding it to any
                    // view.
                    target1.Preload();

                    var target = ImageService.Instance.LoadCompiledResource("ic_refresh");

                    target.Transformations.Add(new TintTransformation
                    {
                        EnableSolidColor = true,
                        HexColor = "#FFFFFF"
                    });
                    target.Preload();

                    // Loaded with no transformation, so these are cached in their compiled
                    // colours.
                    ImageService.Instance.LoadCompiledResource("ic_back_white").Preload();
                    ImageService.Instance.LoadCompiledResource("ic_dots_white").Preload();

                    ImageService.Instance.LoadCompiledResource("ic_boost_on").Preload();
                    ImageService.Instance.LoadCompiledResource("ic_boost_off").Preload();
                    ImageService.Instance.LoadCompiledResource("ic_schedule_white").Preload();
                    ImageService.Instance.LoadCompiledResource("ic_away_white").Preload();
                    ImageService.Instance.LoadCompiledResource("ic_manual_white").Preload();
                    ImageService.Instance.LoadCompiledResource("ic_eco_white").Preload();
                    ImageService.Instance.LoadCompiledResource("ic_frost_white").Preload();
                    ImageService.Instance.LoadCompiledResource("ic_storage").Preload();
                    ImageService.Instance.LoadCompiledResource("ic_panel").Preload();

                    ImageService.Instance.LoadCompiledResource("ic_small_schedule").Preload();
                    ImageService.Instance.LoadCompiledResource("ic_small_away").Preload();
                    ImageService.Instance.LoadCompiledResource("ic_small_boost").Preload();
                    ImageService.Instance.LoadCompiledResource("ic_small_eco").Preload();
                    ImageService.Instance.LoadCompiledResource("ic_small_frost").Preload();
                    ImageService.Instance.LoadCompiledResource("ic_small_holiday").Preload();
                    ImageService.Instance.LoadCompiledResource("ic_small_manual").Preload();
                    ImageService.Instance.LoadCompiledResource("ic_small_disable").Preload();

                    ImageService.Instance.LoadCompiledResource("ic_chart_white").Preload();
                    ImageService.Instance.LoadCompiledResource("ic_add_hub_white").Preload();

                }
                catch (Exception ex)
                {
                    // Runs on the background thread, so failures are only logged and never reach
                    // the caller.
                    Logger.LogException(ex, "HubOverviewPage", typeof(HubOverviewPage).ToString(), "");
                }
            });
        }

        /// <summary>
        /// Prism calls these hooks on navigation; each is empty, so navigation has no effect here
        /// unless a subclass overrides it.
        /// </summary>
        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        public virtual void OnNavigatingFrom(INavigationParameters parameters)
        {

        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {

        }
    }
}
