/*
 * Describes the content and behavior of a dialog: title, detail text, up to two links, an image,
 * up to two buttons with text color and weight, and a string Result.
 */
using System.Diagnostics.CodeAnalysis;
using FenvoVex.Common.Constants;

namespace FenvoVex.Model
{
    public class DialogMessage
    {
        public EDialogMessageType Id { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
        public bool HasLink { get; set; }
        public string LinkText { get; set; }
        public string LinkValue { get; set; }
        public bool HasSecondLink { get; set; }
        public string SecondLinkText { get; set; }
        public string SecondLinkValue { get; set; }
        public string ImageSource { get; set; }
        /// <summary>
        /// Dialogs close on a background tap unless this is set to false.
        /// </summary>
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        public bool Button1Visible { get; set; }
        public bool Button2Visible { get; set; }
        public string Button1Text { get; set; }
        /// <summary>
        /// Both buttons start with the same color string and normal weight unless set.
        /// </summary>
        public string Button1TextColor { get; set; } = "#FF70717D";
        public bool Button1IsBold { get; set; } = false;
        public string Button2Text { get; set; }
        public string Button2TextColor { get; set; } = "#FF70717D";
        public bool Button2IsBold { get; set; } = false;
        public string Result { get; set; }
    }
}
