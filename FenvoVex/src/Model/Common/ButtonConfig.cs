using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Validation;
using System;

namespace FenvoVex.Model.Common
{
    /// <summary>
    /// Represents the configuration for a button component.
    /// </summary>
    /// <remarks>
    /// This class contains properties that define the appearance and behavior of a button.
    /// </remarks>
    public class ButtonConfig : ValidatableBase
    {
        private EButtonStyleType buttonStyle = EButtonStyleType.Secondary;
        private bool isSelected = false;
        private string icon;
        private int iconSize = 0;
        private string text;
        private string tintColor;
        private Func<Task> buttonAction;
        private Thickness extraPadding = new Thickness(0);

        /// <summary>
        /// Gets or sets the style of the button.
        /// </summary>
        /// <remarks>
        /// This property determines the visual appearance of the button.
        /// </remarks>
        public EButtonStyleType ButtonStyle
        {
            get => buttonStyle;
            set
            {
                if (buttonStyle == value)
                    return;

                buttonStyle = value;
                OnPropertyChanged(nameof(ButtonStyle));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the button is selected.
        /// </summary>
        /// <remarks>
        /// This property is used to visually indicate if the button is selected.
        /// </remarks>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                    return;

                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Gets or sets the icon of the button.
        /// </summary>
        /// <remarks>
        /// This property is used to display an icon on the button.
        /// </remarks>
        public string Icon
        {
            get => icon;
            set
            {
                if (string.Equals(icon, value, StringComparison.Ordinal))
                    return;

                icon = value;
                // HasIcon is derived from Icon and has no setter, so it must be refreshed whenever
                // Icon changes.
                OnPropertyChanged(nameof(HasIcon));
                OnPropertyChanged(nameof(Icon));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the button has an icon.
        /// </summary>
        /// <remarks>
        /// This property is used to determine if the button has an icon or not.
        /// </remarks>
        public bool HasIcon
        {
            get
            {
                // Both null and "" count as no icon, so clearing the icon either way hides it.
                return !string.IsNullOrEmpty(Icon);
            }
        }

        /// <summary>
        /// Gets or sets the size of the icon.
        /// </summary>
        /// <remarks>
        /// This property is used to specify the size of the icon.
        /// </remarks>
        public int IconSize
        {
            get => iconSize;
            set
            {
                if (iconSize == value)
                    return;

                iconSize = value;
                OnPropertyChanged(nameof(IconSize));
            }
        }

        /// <summary>
        /// Gets or sets the text of the button.
        /// </summary>
        /// <remarks>
        /// This property is used to display text on the button.
        /// </remarks>
        public string Text
        {
            get => text;
            set
            {
                if (string.Equals(text, value, StringComparison.Ordinal))
                    return;

                text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// Gets or sets the tint color of the button.
        /// </summary>
        public string TintColor
        {
            get => tintColor;
            set
            {
                if (string.Equals(tintColor, value, StringComparison.Ordinal))
                    return;

                tintColor = value;
                OnPropertyChanged(nameof(TintColor));
            }
        }

        /// <summary>
        /// Gets or sets the action to be performed when the button is clicked.
        /// </summary>
        /// <remarks>
        /// This property is used to specify the action to be performed when the button is clicked.
        /// </remarks>
        public Func<Task> ButtonAction
        {
            get => buttonAction;
            set
            {
                // Delegates compare by target and method, so assigning an equivalent delegate
                // raises no change.
                if (Equals(buttonAction, value))
                    return;

                buttonAction = value;
                OnPropertyChanged(nameof(ButtonAction));
            }
        }

        /// <summary>
        /// Gets or sets the extra padding for the button.
        /// </summary>
        /// <remarks>
        /// This property is used to specify additional padding around the button's content.
        /// </remarks>
        public Thickness ExtraPadding
        {
            get => extraPadding;
            set
            {
                // Thickness is a value type, so this compares the four sides rather than
                // references.
                if (extraPadding == value)
                    return;

                extraPadding = value;
                OnPropertyChanged(nameof(ExtraPadding));
            }
        }
    }
}
