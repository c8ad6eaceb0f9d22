using Prism.Navigation;
using System;
using Xamarin.Forms;
using ZXing;
using System.Windows.Input;

namespace FenvoVex.ViewModels
{
    /// <summary>
    /// ScanQRCodePageViewModel
    /// 
    /// </summary>
    ///<seealso cref="FenvoVex.ViewModels.BaseViewModel" />
    public class ScanQRCodePageViewModel : BaseViewModel
    {
        #region -- Public Properties --

        /// <summary>
        /// Gets the scan command.
        /// 
        /// </summary>
        /// <value>The scan command.</value>
        public ICommand ScanCommand
        {
            // Created lazily on first read and then reused, so bindings always see the same
            // command instance.
            get { return _ScanCommand ??= new Command<Result>(this.ExecuteScanCommand, this.CanExecuteScanCommand); }
        }

        /// <summary>
        /// Determines whether this instance [can execute scan command] the specified object.
        /// 
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can execute scan command] the specified object; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteScanCommand(Result obj) { return true; }

        #endregion

        #region -- Private fields --

        /// <summary>
        /// The scan command.
        /// 
        /// </summary>
        ICommand _ScanCommand;

        #endregion

        #region -- Public Commands --

        /// <summary>
        /// Property to manage ICommand BackCommand
        /// 
        /// </summary>
        /// <value>The back command.</value>
        public ICommand BackCommand { get; set; }

        #endregion

        #region -- Overrides --

        /// <summary>
        /// Initializes a new instance of the <see cref="ScanQRCodePageViewModel"/> class.
        /// 
        /// </summary>
        /// <param name="navigationService">The navigation service.</param>
        public ScanQRCodePageViewModel(INavigationService navigationService) : base(navigationService)
        {
            this.BackCommand = new Command(this.ExecuteBackCommand);
        }

        #endregion

        #region -- Private helpers --

        /// <summary>
        /// Executes the back command.
        /// 
        /// </summary>
        /// <param name="obj">The object.</param>
        private async void ExecuteBackCommand(object obj)
        {
            // CanNavigate gates repeated taps, so a second tap during the pending back navigation
            // does nothing.
            if (this.CanNavigate)
            {
                this.CanNavigate = false;

                try
                {
                    await this.NavigationService.GoBackAsync();
                }
                finally
                {
                    // Reset in finally so a failed GoBackAsync does not leave the page unable to
                    // navigate.
                    this.CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Executes the scan command.
        /// 
        /// </summary>
        /// <param name="obj">The object.</param>
        async void ExecuteScanCommand(Result obj)
        {
            // Passes the scanned text back to the previous page under "qr_code"; a null result
            // would throw before navigating.
            await this.NavigationService.GoBackAsync(new NavigationParameters { { "qr_code", obj.Text } });
        }
        #endregion
    }
}
