using FenvoVex.ViewModels;

namespace FenvoVex.Views
{
    /// <summary>
    /// Base of the app's pages: a content page bound to its view model, which it tells when the
    /// page is navigated to and from.
    /// </summary>
    public class BaseContentPage : ContentPage
    {
        public BaseContentPage()
        {
        }

        public BaseContentPage(object viewModel)
        {
            BindingContext = viewModel;
        }

        protected override void OnNavigatedTo(NavigatedToEventArgs args)
        {
            base.OnNavigatedTo(args);
            (BindingContext as BaseViewModel)?.OnNavigatedTo();
        }

        protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
        {
            base.OnNavigatedFrom(args);
            (BindingContext as BaseViewModel)?.OnNavigatedFrom();
        }
    }
}
