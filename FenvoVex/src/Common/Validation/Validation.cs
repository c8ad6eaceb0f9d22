/*
 * Defines an attached bindable property, Errors, that holds a read-only list of error strings on
 * any BindableObject, with static get and set helpers. The property starts as the shared empty
 * collection from Validator.
 */
using System.Collections.ObjectModel;

namespace FenvoVex.Common.Validation
{
    public static class Validation
    {
        /// <summary>
        /// The binding mode is OneWay, and a null validation delegate is passed, so any value of
        /// the right type is accepted; OnPropertyErrorsChanged runs on every change.
        /// </summary>
        public static readonly BindableProperty ErrorsProperty =
            BindableProperty.CreateAttached("Errors", typeof(ReadOnlyCollection<string>),
                typeof(Validation), Validator.EmptyErrorsCollection, BindingMode.OneWay, null,
                OnPropertyErrorsChanged);

        public static ReadOnlyCollection<string> GetErrors(BindableObject element) =>
            (ReadOnlyCollection<string>)element.GetValue(ErrorsProperty);

        public static void SetErrors(BindableObject element, ReadOnlyCollection<string> value)
        {
            element.SetValue(ErrorsProperty, value);
        }

        private static void OnPropertyErrorsChanged(BindableObject element, object oldValue, object newValue)
        {
            var view = element as View;
            if (view == null || oldValue == null || newValue == null)
                return;
        }
    }
}
