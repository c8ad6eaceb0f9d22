// Stand-in for Syncfusion.Maui.TabView (not served here): only the tab selection event data, which the app's code names; no tab control is used.
namespace Syncfusion.Maui.TabView
{
    public class TabSelectionChangedEventArgs : EventArgs
    {
        public TabSelectionChangedEventArgs(double oldIndex, double newIndex)
        {
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public double OldIndex { get; }

        public double NewIndex { get; }
    }
}
