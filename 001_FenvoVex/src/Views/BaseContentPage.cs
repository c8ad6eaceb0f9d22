namespace FenvoVex.Views
{
    /// <summary>
    /// Base of the app's pages: a content page bound to its view model.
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
    }
}
