// Stand-in for CommunityToolkit.Maui (not served here): the app-builder call and the page + view model + Shell route registration.
using Microsoft.Extensions.DependencyInjection;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>Nothing to set up: popups, alerts and behaviours here need no platform handlers.</summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder)
        {
            return builder;
        }
    }

    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the page and its view model as transient services and the Shell route, whose factory
        /// resolves the page from the app's service provider, so the view model is injected.
        /// </summary>
        public static IServiceCollection AddTransientWithShellRoute<TView, TViewModel>(this IServiceCollection services, string route)
            where TView : NavigableElement
            where TViewModel : class
        {
            services.AddTransient<TViewModel>();
            services.AddTransient<TView>();
            Routing.RegisterRoute(route, new ServiceRouteFactory(typeof(TView)));
            return services;
        }

        /// <summary>Registers the page and its view model as transient services (no Shell route).</summary>
        public static IServiceCollection AddTransient<TView, TViewModel>(this IServiceCollection services)
            where TView : BindableObject
            where TViewModel : class
        {
            services.AddTransient<TViewModel>();
            services.AddTransient<TView>();
            return services;
        }

        private sealed class ServiceRouteFactory : RouteFactory
        {
            private readonly Type pageType;

            public ServiceRouteFactory(Type pageType)
            {
                this.pageType = pageType;
            }

            public override Element GetOrCreate()
            {
                return GetOrCreate(null);
            }

            public override Element GetOrCreate(IServiceProvider services)
            {
                services ??= Application.Current?.Handler?.MauiContext?.Services ?? IPlatformApplication.Current?.Services;
                if (services == null)
                {
                    throw new InvalidOperationException($"No service provider to create route page {pageType.Name}.");
                }
                return (Element)services.GetRequiredService(pageType);
            }
        }
    }
}

namespace CommunityToolkit.Maui.Core.Hosting
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkitCore(this MauiAppBuilder builder)
        {
            return builder;
        }
    }
}
