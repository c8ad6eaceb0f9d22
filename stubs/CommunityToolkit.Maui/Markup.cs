// Stand-in for CommunityToolkit.Maui.Markup (not served here): grid column helpers and the getter/setter Bind.
using System.ComponentModel;

namespace CommunityToolkit.Maui.Markup
{
    public static class GridRowsColumns
    {
        public static GridLength Auto => GridLength.Auto;

        public static GridLength Star => GridLength.Star;

        public static class Columns
        {
            public static ColumnDefinitionCollection Define(params GridLength[] widths)
            {
                var columns = new ColumnDefinitionCollection();
                foreach (var width in widths)
                {
                    columns.Add(new ColumnDefinition(width));
                }
                return columns;
            }
        }
    }

    public static class ElementExtensions
    {
        public static TView Column<TView>(this TView view, int column) where TView : BindableObject, IView
        {
            view.SetValue(Grid.ColumnProperty, column);
            return view;
        }

        /// <summary>
        /// Keeps <paramref name="targetProperty"/> equal to getter(binding context), re-read whenever the context
        /// changes or raises PropertyChanged; with a setter, changes of the property are written back.
        /// </summary>
        public static TBindable Bind<TBindable, TBindingContext, TSource>(this TBindable bindable,
            BindableProperty targetProperty,
            Func<TBindingContext, TSource> getter,
            Action<TBindingContext, TSource> setter = null)
            where TBindable : BindableObject
        {
            INotifyPropertyChanged watched = null;
            var updating = false;

            void Refresh()
            {
                if (bindable.BindingContext is TBindingContext context)
                {
                    updating = true;
                    try
                    {
                        bindable.SetValue(targetProperty, getter(context));
                    }
                    finally
                    {
                        updating = false;
                    }
                }
            }

            void OnSourceChanged(object sender, PropertyChangedEventArgs e) => Refresh();

            void OnContextChanged(object sender, EventArgs e)
            {
                if (watched != null)
                {
                    watched.PropertyChanged -= OnSourceChanged;
                }
                watched = bindable.BindingContext as INotifyPropertyChanged;
                if (watched != null)
                {
                    watched.PropertyChanged += OnSourceChanged;
                }
                Refresh();
            }

            bindable.BindingContextChanged += OnContextChanged;
            if (setter != null)
            {
                bindable.PropertyChanged += (sender, e) =>
                {
                    if (!updating && e.PropertyName == targetProperty.PropertyName && bindable.BindingContext is TBindingContext context)
                    {
                        setter(context, (TSource)bindable.GetValue(targetProperty));
                    }
                };
            }
            OnContextChanged(bindable, EventArgs.Empty);
            return bindable;
        }
    }
}
