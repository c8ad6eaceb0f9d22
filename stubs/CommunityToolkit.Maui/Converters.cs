// Stand-in for CommunityToolkit.Maui (not served here): the value converters the app uses.
using System.Globalization;

namespace CommunityToolkit.Maui.Converters
{
    /// <summary>true to false and back, both ways.</summary>
    public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Invert(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Invert(value);
        }

        private static object Invert(object value)
        {
            return value is bool b ? !b : throw new ArgumentException("Value must be a bool.", nameof(value));
        }
    }

    /// <summary>ItemTappedEventArgs to the tapped item.</summary>
    public class ItemTappedEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value switch
            {
                null => null,
                ItemTappedEventArgs e => e.Item,
                _ => throw new ArgumentException("Value must be an ItemTappedEventArgs.", nameof(value))
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>A converter built from delegates.</summary>
    public class FuncConverter<TSource, TTarget> : IValueConverter
    {
        private readonly Func<TSource, TTarget> convert;
        private readonly Func<TTarget, TSource> convertBack;

        public FuncConverter(Func<TSource, TTarget> convert = null, Func<TTarget, TSource> convertBack = null)
        {
            this.convert = convert;
            this.convertBack = convertBack;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (convert == null)
            {
                throw new NotSupportedException();
            }
            return convert(value is TSource source ? source : default);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (convertBack == null)
            {
                throw new NotSupportedException();
            }
            return convertBack(value is TTarget target ? target : default);
        }
    }
}
