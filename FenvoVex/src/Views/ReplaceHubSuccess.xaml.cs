/*
 * Page bound to an injected view model that ignores the hardware back button.
 */
using FenvoVex.ViewModels;

namespace FenvoVex.Views {
    public partial class ReplaceHubSuccess : BaseContentPage {
        public ReplaceHubSuccess(ReplaceHubSuccessViewModel vm) {
            InitializeComponent();
            BindingContext = vm;
        }

        /// <summary>
        /// Returning true marks the press as handled, so the page is not popped.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            // Do Nothing.
            return true;
        }
    }
}
