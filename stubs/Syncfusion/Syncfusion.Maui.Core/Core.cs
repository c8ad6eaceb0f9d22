// Stand-in for Syncfusion.Maui.Core (not served here): hosting call, the button base and SfTextInputLayout.
using System.Windows.Input;
using Syncfusion.Licensing;

namespace Syncfusion.Maui.Core.Hosting
{
    public static class AppHostBuilderExtensions
    {
        /// <summary>Nothing to register: the stand-in controls need no platform handlers.</summary>
        public static MauiAppBuilder ConfigureSyncfusionCore(this MauiAppBuilder builder)
        {
            return builder;
        }
    }
}

namespace Syncfusion.Maui.Core
{
    /// <summary>A button: <see cref="SendClicked"/> (a tap) raises Clicked and runs Command.</summary>
    public abstract class ButtonBase : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ButtonBase));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ButtonBase));
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(ButtonBase), 14d);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(ButtonBase), TextAlignment.Center);
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(ButtonBase), TextAlignment.Center);
        public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Brush), typeof(ButtonBase));
        public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create(nameof(StrokeThickness), typeof(double), typeof(ButtonBase), 0d);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(ButtonBase), default(CornerRadius));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ButtonBase));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ButtonBase));
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(DataTemplate), typeof(ButtonBase));

        protected ButtonBase()
        {
            SyncfusionLicenseProvider.ValidateLicense();
        }

        public event EventHandler<EventArgs> Clicked;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }

        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }

        public Brush Stroke { get => (Brush)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }

        public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }

        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        /// <summary>The template of what the button shows instead of <see cref="Text"/>.</summary>
        public DataTemplate Content { get => (DataTemplate)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        /// <summary>A tap: ignored while disabled or input-transparent; otherwise raises Clicked and runs Command.</summary>
        public void SendClicked()
        {
            if (!IsEnabled || InputTransparent)
            {
                return;
            }
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true)
            {
                Command.Execute(CommandParameter);
            }
        }
    }

    /// <summary>A labelled frame around an input view (its Content), with a hint and an error state.</summary>
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout));
        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(nameof(HasError), typeof(bool), typeof(SfTextInputLayout), false);

        public SfTextInputLayout()
        {
            SyncfusionLicenseProvider.ValidateLicense();
        }

        public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }

        public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }
    }
}
