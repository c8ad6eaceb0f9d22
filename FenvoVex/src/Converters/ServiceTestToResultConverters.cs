using System;
using System.Globalization;
using FenvoVex.Common.Constants;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace FenvoVex.Converters
{
    /// <summary>
    /// Base of the converters that show a service test step's result (TestResult or its number:
    /// 0 waiting, 1 passed, 2 failed).
    /// </summary>
    public abstract class ServiceTestResultConverter : IValueConverter
    {
        protected static readonly Color PassedColor = Color.FromArgb("#4CAF50");
        protected static readonly Color FailedColor = Color.FromArgb("#D62945");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = value == null ? TestResult.WaitingTest : (TestResult)System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return Convert(result);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        protected abstract object Convert(TestResult result);
    }

    /// <summary>
    /// Outline of the result badge: grey while waiting, then green or red.
    /// </summary>
    public class ServiceTestToResultBorderColorConverter : ServiceTestResultConverter
    {
        protected override object Convert(TestResult result) => result switch
        {
            TestResult.Passed => PassedColor,
            TestResult.Failed => FailedColor,
            _ => Color.FromArgb("#AAAAAA")
        };
    }

    /// <summary>
    /// Fill of the result badge: none while waiting, then green or red.
    /// </summary>
    public class ServiceTestToResultColorConverter : ServiceTestResultConverter
    {
        protected override object Convert(TestResult result) => result switch
        {
            TestResult.Passed => PassedColor,
            TestResult.Failed => FailedColor,
            _ => Colors.Transparent
        };
    }

    /// <summary>
    /// Icon on the result badge: a tick or a cross; none while waiting.
    /// </summary>
    public class ServiceTestToResultIconConverter : ServiceTestResultConverter
    {
        protected override object Convert(TestResult result) => result switch
        {
            TestResult.Passed => "ic_check",
            TestResult.Failed => "ic_small_cancel_white",
            _ => null
        };
    }

    /// <summary>
    /// The busy indicator is shown while the step waits for its result.
    /// </summary>
    public class ServiceTestToResultActivityVisibleConverter : ServiceTestResultConverter
    {
        protected override object Convert(TestResult result) => result == TestResult.WaitingTest;
    }

    /// <summary>
    /// The busy indicator runs while the step waits for its result.
    /// </summary>
    public class ServiceTestToResultActivityRunningConverter : ServiceTestResultConverter
    {
        protected override object Convert(TestResult result) => result == TestResult.WaitingTest;
    }
}
