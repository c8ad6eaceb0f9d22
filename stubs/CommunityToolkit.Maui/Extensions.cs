// Stand-in for CommunityToolkit.Maui.Core (not served here): collection helper.
using System.Collections.ObjectModel;

namespace CommunityToolkit.Maui.Core.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            ArgumentNullException.ThrowIfNull(source);
            return new ObservableCollection<T>(source);
        }
    }
}
