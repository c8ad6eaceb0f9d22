/*
 * Page that binds to a DeleteSuccessViewModel and blocks hardware back navigation.
 */
using CommunityToolkit.Mvvm.Input;
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class DeleteSuccess : BaseContentPage
    {
        public DeleteSuccess(DeleteSuccessViewModel vm)
        {
             InitializeComponent();
            BindingContext = vm;
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the platform performs no back
        /// navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Don't go back
            return true;
        }
    }
