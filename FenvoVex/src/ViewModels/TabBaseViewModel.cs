using System;
using Prism;
using Prism.Navigation;

namespace FenvoVex.ViewModels
{
    /// <summary>
    /// Tab Base ViewModel
    /// 
    /// </summary>
    public class TabBaseViewModel : BaseViewModel, IActiveAware, INavigatingAware, IDestructible
    {

        /// <summary>
        /// Tabs start inactive, so the first activation raises IsActiveChanged.
        /// </summary>
        bool _isActive = false;

        #region IActiveAware implementation
        public event EventHandler IsActiveChanged;

        /// <summary>
        /// Gets or sets the is active.
        /// 
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            // SetProperty runs the callback only when the value really changes, so setting the
            // same state twice raises no event.
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }
        #endregion

        /// <summary>
        /// Raises the is active changed.
        /// 
        /// </summary>
        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        public TabBaseViewModel(INavigationService navigationService)
            : base(navigationService)
        {
        }

    }
}
