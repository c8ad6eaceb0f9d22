using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common.Validation;
using System.Collections.Generic;
using Color = Microsoft.Maui.Graphics.Color;

namespace FenvoVex.Model.Common
{
    /// <summary>
    /// Represents the configuration for a dialog component.
    /// </summary>
    public class DialogConfig : ValidatableBase
    {
        /// <summary>
        /// Dialogs start with a white background unless a caller sets another colour.
        /// </summary>
        private Color backgroundColor = Color.FromArgb("#FFFFFF");
        private string title;
        private string detail;
        private List<ButtonConfig> buttons;
        /// <summary>
        /// Tapping outside the dialog closes it unless this is turned off.
        /// </summary>
        private bool closeOnBackgroundClick = true;
        private string image;
        private string initials;
        private List<ListItem> options;

        public DialogConfig()
        {
        }

        /// <summary>
        /// The values go through the property setters so that HasTitle and HasDetail are raised as
        /// well.
        /// </summary>
        public DialogConfig(string title, string detail)
        {
            Title = title;
            Detail = detail;
        }

        /// <summary>
        /// Gets or sets the color of the background.
        /// </summary>
        public Color BackgroundColor
        {
            get => backgroundColor;
            set
            {
                if (Equals(backgroundColor, value))
                    return;

                backgroundColor = value;
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        /// <summary>
        /// Gets or sets the title of the dialog.
        /// </summary>
        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;

                title = value;
                OnPropertyChanged(nameof(HasTitle));
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Gets or sets the detail of the dialog.
        /// </summary>
        public string Detail
        {
            get => detail;
            set
            {
                if (string.Equals(detail, value, StringComparison.Ordinal))
                    return;

                detail = value;
                OnPropertyChanged(nameof(HasDetail));
                OnPropertyChanged(nameof(Detail));
            }
        }

        /// <summary>
        /// Gets or sets the list of buttons in the dialog.
        /// </summary>
        public List<ButtonConfig> Buttons
        {
            get => buttons;
            set
            {
                // Equality here is by reference, so changing items inside the same list raises no
                // change; assign a new list to notify.
                if (Equals(buttons, value))
                    return;

                buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }

        /// <summary>
        /// Gets or sets the image of the dialog.
        /// </summary>
        public string Image
        {
            get => image;
            set
            {
                if (string.Equals(image, value, StringComparison.Ordinal))
                    return;

                image = value;
                // HasInitials also depends on Image, because an image hides the initials.
                OnPropertyChanged(nameof(HasImage));
                OnPropertyChanged(nameof(HasInitials));
                OnPropertyChanged(nameof(Image));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the dialog has an image.
        /// </summary>
        public bool HasImage
        {
            get
            {
                return !string.IsNullOrEmpty(Image);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the dialog has a title.
        /// </summary>
        public bool HasTitle
        {
            get
            {
                return !string.IsNullOrEmpty(Title);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the dialog has a detail.
        /// </summary>
        public bool HasDetail
        {
            get
            {
                return !string.IsNullOrEmpty(Detail);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the dialog should close when clicking outside of it.
        /// </summary>
        public bool CloseOnBackgroundClick
        {
            get => closeOnBackgroundClick;
            set
            {
                if (closeOnBackgroundClick == value)
                    return;

                closeOnBackgroundClick = value;
                OnPropertyChanged(nameof(CloseOnBackgroundClick));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the dialog has initials.
        /// </summary>
        public bool HasInitials
        {
            get
            {
                // The image wins over the initials, and the two are never both shown.
                return !string.IsNullOrEmpty(Initials) && !HasImage;
            }
        }

        /// <summary>
        /// Gets or sets the initials of the dialog.
        /// </summary>
        public string Initials
        {
            get => initials;
            set
            {
                if (string.Equals(initials, value, StringComparison.Ordinal))
                    return;

                initials = value;
                OnPropertyChanged(nameof(HasInitials));
                OnPropertyChanged(nameof(Initials));
            }
        }

        /// <summary>
        /// Gets or sets the options of the dialog.
        /// </summary>
        public List<ListItem> Options
        {
            get => options;
            set
            {
                // Equality here is by reference, as with Buttons.
                if (Equals(options, value))
                    return;

                options = value;
                OnPropertyChanged(nameof(Options));
            }
        }
    }
}
