/*
 * View model for a page that chooses between Fahrenheit and Celsius. On arrival it reads an
 * integer stored under "TemperatureUnit" in the Akavache local cache: 1 marks Fahrenheit as
 * selected, and any other value, or a failed read, marks Celsius. The selection is shown by
 * swapping two image resource names between the properties. The two activate commands update the
 * images first and then store 1 or 0. The back command returns to the previous page with a refresh
 * flag.
 */
using Akavache;
using FenvoVex.Common.Util;
using FenvoVex.Services.Interfaces;
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using Command = Microsoft.Maui.Controls.Command;

namespace FenvoVex.ViewModels
{
    /// <summary>
    /// The <see cref="TempUnitSelectionPageViewModel"/>
    /// </summary>
    public class TempUnitSelectionPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Image resource names for the unselected and selected radial states. They are assigned
        /// only in OnNavigatedTo, and the activate handlers reuse them.
        /// </summary>
        private string selectionOff;
        private string selectionOn;
        private ICommand navigateBackToSettingsCommand;
        private ICommand activateFahrenheitCommand;
        private ICommand activateCelsiusCommand;
        private string fahrenheitImage;
        private string celsiusImage;

        ///<inheritdoc/>
        public TempUnitSelectionPageViewModel(INavigationService navigationService,
            IPopupService popupService) :
            base(navigationService,
                 popupService)
        {
            // Each command is created once here. The setters below raise PropertyChanged only when
            // a different instance is assigned.
            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            ActivateFahrenheitCommand = new Command(ActivateFahrenheit);
            ActivateCelsiusCommand = new Command(ActivateCelsius);
        }

        /// <summary>
        /// The <see cref="NavigateBackToSettingsCommand"/>
        /// </summary>
        public ICommand NavigateBackToSettingsCommand
        {
            get
            {
                return navigateBackToSettingsCommand;
            }

            set
            {
                if (Equals(navigateBackToSettingsCommand, value))
                    return;

                navigateBackToSettingsCommand = value;
                OnPropertyChanged(nameof(NavigateBackToSettingsCommand));
            }
        }

        /// <summary>
        /// The <see cref="ActivateFahrenheitCommand"/>
        /// </summary>
        public ICommand ActivateFahrenheitCommand
        {
            get
            {
                return activateFahrenheitCommand;
            }

            set
            {
                if (Equals(activateFahrenheitCommand, value))
                    return;

                activateFahrenheitCommand = value;
                OnPropertyChanged(nameof(ActivateFahrenheitCommand));
            }
        }

        /// <summary>
        /// The <see cref="ActivateCelsiusCommand"/>
        /// </summary>
        public ICommand ActivateCelsiusCommand
        {
            get
            {
                return activateCelsiusCommand;
            }

            set
            {
                if (Equals(activateCelsiusCommand, value))
                    return;

                activateCelsiusCommand = value;
                OnPropertyChanged(nameof(ActivateCelsiusCommand));
            }
        }

        /// <summary>
        /// The <see cref="FahrenheitImage"/>
        /// </summary>
        public string FahrenheitImage
        {
            get { return fahrenheitImage; }
            set
            {
                // Assigning the same name again is ignored, so the view is not notified a second
                // time.
                if (fahrenheitImage == value) return;
                fahrenheitImage = value;
                OnPropertyChanged(nameof(FahrenheitImage));
            }
        }

        /// <summary>
        /// The <see cref="CelsiusImage"/>
        /// </summary>
        public string CelsiusImage
        {
            get { return celsiusImage; }
            set
            {
                if (celsiusImage == value) return;
                celsiusImage = value;
                OnPropertyChanged(nameof(CelsiusImage));
            }
        }

        ///<inheritdoc/>
        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            try
            {
                // The names are set before the cache read, so both images can still be assigned
                // when the stored value falls back to the default.
                selectionOn = "ic_small_radial_on";
                selectionOff = "ic_small_radial_off";

                // Catch turns any error from the read, such as a key that was never written, into
                // 0. Wait then blocks the calling thread until the cache answers.
                var units = BlobCache.LocalMachine
                    .GetObject<int>("TemperatureUnit")
                    .Catch(Observable.Return(0))
                    .Wait();


                // For example, a stored 1 shows Fahrenheit on and Celsius off, while a stored 0 or
                // 2 shows Celsius on.
                if (units == 1)
                {
                    FahrenheitImage = selectionOn;
                    CelsiusImage = selectionOff;
                }
                else
                {
                    CelsiusImage = selectionOn;
                    FahrenheitImage = selectionOff;
                }

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }
        /// <summary>
        /// Being async void, it has no caller to receive exceptions, so failures are only logged.
        /// </summary>
        private async void BackToSettingsPage(object obj)
        {
            Logger.LogEvent("User has pressed the back to settings button", this);
            // The CanNavigate flag makes repeated taps during an ongoing navigation do nothing.
            // The finally block restores it even when GoBackAsync fails.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("Navigating back from TempUnitSelectionPageViewModel", this);
                    // The refreshSettings entry set to true is passed to the page being returned
                    // to.
                    await NavigationService.GoBackAsync(new Dictionary<string, object> { { "refreshSettings", true } });
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ActivateFahrenheit(object obj)
        {
            try
            {
                Logger.LogEvent("Executing ActivateFahrenheit", this);
                // The images change before the write, so the view updates at once. If the write
                // fails it is only logged, and the view and the stored value can then differ until
                // the next OnNavigatedTo.
                FahrenheitImage = selectionOn;
                CelsiusImage = selectionOff;


                try
                {
                    // 1 is the value that OnNavigatedTo reads as Fahrenheit.
                    await BlobCache.LocalMachine.InsertObject<int>("TemperatureUnit", 1);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Mirrors ActivateFahrenheit with the images swapped the other way and 0 stored.
        /// </summary>
        private async void ActivateCelsius(object obj)
        {
            try
            {
                Logger.LogEvent("Executing ActivateCelsius", this);
                CelsiusImage = selectionOn;
                FahrenheitImage = selectionOff;

                try
                {
                    // 0 matches the default that OnNavigatedTo falls back to, so Celsius is also
                    // shown when nothing was saved.
                    await BlobCache.LocalMachine.InsertObject<int>("TemperatureUnit", 0);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

    }
}
