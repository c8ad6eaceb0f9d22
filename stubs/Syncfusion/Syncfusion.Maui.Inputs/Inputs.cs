// Stand-in for Syncfusion.Maui.Inputs (not served here): only the selection event data that the app's handlers name.
namespace Syncfusion.Maui.Inputs
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IList<object> previousSelection, IList<object> currentSelection)
        {
            PreviousSelection = previousSelection;
            CurrentSelection = currentSelection;
        }

        public IList<object> PreviousSelection { get; }

        public IList<object> CurrentSelection { get; }
    }
}
