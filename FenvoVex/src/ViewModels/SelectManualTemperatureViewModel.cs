/*
 * View model for a screen where the user picks a whole-degree temperature from a carousel and
 * sends it back to the previous page. Navigation query attributes supply the zone name, the range
 * and the starting temperature. From these it builds one carousel label per degree, with
 * _temperatureRangeList mapping carousel positions to degrees. Each run of the temperature-changed
 * command stores the degree and restyles the page: background colour plus mode icon, text and
 * instructions, using the bands 7 frost, 8 to 19 eco, otherwise manual. The set command returns
 * the value under a key chosen by the same bands, and CanNavigate keeps both commands from
 * overlapping.
 */
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Carousel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;
using Command = Microsoft.Maui.Controls.Command;

namespace FenvoVex.ViewModels
{
    public class SelectManualTemperatureViewModel : BaseViewModel
    {
        #region Variable definitions

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _selectedTemperatureIndex;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private short _selectedTemperatureValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private ICommand _setTemperatureCommand;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private ICommand _temperatureChangedCommand;
        /// <summary>
        /// Maps a carousel position to its degree, e.g. for the range 7 to 30 it holds 24 entries,
        /// where index 0 is 7 and index 23 is 30. It is replaced, not edited, by UpdateTempRange.
        /// </summary>
        private List<int> _temperatureRangeList = new();
        /// <summary>
        /// All three colours start as the same value and keep it until
        /// UpdateBackgroundColourBasedOnTempValue first runs.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Color _backgroundColour = Color.FromArgb("#FF2F3F51");
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Color _startColor = Color.FromArgb("#FF2F3F51");
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Color _endColor = Color.FromArgb("#FF2F3F51");
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _zoneName;
        /// <summary>
        /// The defaults 7 and 30 match the constructor's UpdateTempRange call, so the bounds and
        /// _temperatureRangeList agree before any query attributes arrive.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _minValue = 7;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _maxValue = 30;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _mode;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _buttonIcon;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _instructionsText;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private ObservableCollection<SfCarouselItem> _collectionOfItems = new();

        #endregion

        #region Constructor
        public SelectManualTemperatureViewModel(INavigationService navigationService, IPopupService popupService) :
            base(navigationService, popupService)
        {
            TemperatureChangedCommand = new Command(ExecuteTemperatureChangedCommand);
            SetTemperatureCommand = new Command(ExecuteSetTemperatureCommand);

            // Builds the lookup list up front, so the temperature-changed command can map an index
            // even when navigation supplies no range.
            UpdateTempRange(7, 30);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Carousel position of the selected degree; this class assigns it only in
        /// ApplyQueryAttributes, while the temperature-changed command updates just the value.
        /// </summary>
        public int SelectedTemperatureIndex
        {
            get => _selectedTemperatureIndex;
            set
            {
                if (_selectedTemperatureIndex == value)
                {
                    return;
                }
                
                _selectedTemperatureIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Degree that drives the colours, the mode labels and the value sent back by the set
        /// command.
        /// </summary>
        public short SelectedTemperatureValue
        {
            get => _selectedTemperatureValue;
            set
            {
                if (_selectedTemperatureValue == value)
                {
                    return;
                }

                _selectedTemperatureValue = value;
                OnPropertyChanged();
            }
        }

        public ICommand SetTemperatureCommand
        {
            get => _setTemperatureCommand;
            set
            {
                if (Equals(_setTemperatureCommand, value))
                {
                    return;
                }
                
                _setTemperatureCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand TemperatureChangedCommand
        {
            get => _temperatureChangedCommand;
            set
            {
                if (Equals(_temperatureChangedCommand, value))
                {
                    return;
                }
                
                _temperatureChangedCommand = value;
                OnPropertyChanged();
            }
        }

        public Color BackgroundColor
        {
            get => _backgroundColour;
            set
            {
                if (Equals(_backgroundColour, value))
                {
                    return;
                }

                _backgroundColour = value;
                OnPropertyChanged();
            }
        }

        public Color StartColor
        {
            get => _startColor;
            set
            {
                if (Equals(_startColor, value))
                {
                    return;
                }

                _startColor = value;
                OnPropertyChanged();
            }
        }

        public Color EndColor
        {
            get => _endColor;
            set
            {
                if (Equals(_endColor, value))
                {
                    return;
                }

                _endColor = value;
                OnPropertyChanged();
            }
        }

        public string ZoneName
        {
            get => _zoneName;
            set
            {
                if (_zoneName == value)
                {
                    return;
                }

                _zoneName = value;
                OnPropertyChanged();
            }
        }

        public int MinValue
        {
            get => _minValue;
            set
            {
                if (_minValue == value)
                {
                    return;
                }

                _minValue = value;
                OnPropertyChanged();
            }
        }

        public int MaxValue
        {
            get => _maxValue;
            set
            {
                if (_maxValue == value)
                {
                    return;
                }

                _maxValue = value;
                OnPropertyChanged();
            }
        }

        public string ModeText
        {
            get => _mode;
            set
            {
                if (_mode == value)
                {
                    return;
                }

                _mode = value;
                OnPropertyChanged();
            }
        }

        public string ModeIcon
        {
            get => _buttonIcon;
            set
            {
                if (_buttonIcon == value)
                {
                    return;
                }

                _buttonIcon = value;
                OnPropertyChanged();
            }
        }

        public string ModeInstructions
        {
            get => _instructionsText;
            set
            {
                if (_instructionsText == value)
                {
                    return;
                }

                _instructionsText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds one label item per degree in the current range, in the same order as
        /// _temperatureRangeList.
        /// </summary>
        public ObservableCollection<SfCarouselItem> CollectionOfItems
        {
            get => _collectionOfItems;
            set
            {
                if (Equals(_collectionOfItems, value))
                {
                    return;
                }

                _collectionOfItems = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Inherited

        /// <summary>
        /// Order matters here: the range list is rebuilt before the carousel items and before the
        /// index lookup, so positions and degrees line up. If min is above max, no items are added
        /// and the range list is empty.
        /// </summary>
        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            try
            {
                if (parameters.ContainsKey("zoneName"))
                {
                    ZoneName = parameters.GetValue<string>("zoneName");
                }

                // When only one bound is supplied, the other keeps its current value, which is the
                // default or whatever an earlier call set. Without either key, the existing range
                // list is kept.
                if (parameters.ContainsKey("minValue") || parameters.ContainsKey("maxValue"))
                {
                    if (parameters.ContainsKey("minValue"))
                    {
                        MinValue = parameters.GetValue<int>("minValue");
                    }

                    if (parameters.ContainsKey("maxValue"))
                    {
                        MaxValue = parameters.GetValue<int>("maxValue");
                    }

                    UpdateTempRange(MinValue, MaxValue);
                }

                // The carousel gets one label per whole degree from MinValue to MaxValue
                // inclusive, so item positions line up with _temperatureRangeList. Items are
                // cleared first, so applying query attributes again rebuilds the same labels.
                CollectionOfItems.Clear();
                for (var i = MinValue; i <= MaxValue; i++)
                {
                    CollectionOfItems.Add(new SfCarouselItem
                    {
                        ItemContent = new Microsoft.Maui.Controls.Label
                        {
                            Text = $"{i}",
                            FontSize = 85,
                            TextColor = Colors.White,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Center,
                            VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Center
                        }
                    });
                }

                // The starting temperature is clamped into the range, e.g. 35 with a range of 7 to
                // 30 becomes 30, which gives index 23 and the manual mode. 4 becomes 7, which
                // gives index 0 and frost.
                if (parameters.ContainsKey("selectedTemp"))
                {
                    var selectedTemp = parameters.GetValue<int>("selectedTemp");

                    if (selectedTemp < MinValue)
                    {
                        selectedTemp = MinValue;
                    }

                    if (selectedTemp > MaxValue)
                    {
                        selectedTemp = MaxValue;
                    }

                    // IndexOf works because the list holds consecutive ascending degrees from
                    // MinValue, so the index is selectedTemp minus MinValue.
                    SelectedTemperatureIndex = _temperatureRangeList.IndexOf(selectedTemp);
                    SelectedTemperatureValue = Convert.ToInt16(selectedTemp);
                    UpdateBackgroundColourBasedOnTempValue();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                // The dictionary is emptied even after an exception, so a later call with the same
                // dictionary sees none of these keys.
                parameters.Clear();
            }
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// Receives the carousel's selected index as obj. A value that does not convert, or an
        /// index outside _temperatureRangeList, throws, and the exception is logged so the previous
        /// value stays. CanNavigate doubles as a re-entry flag and is restored in finally.
        /// </summary>
        private void ExecuteTemperatureChangedCommand(object obj)
        {
            if (!CanNavigate)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                //get the selected index
                var index = Convert.ToInt32(obj);

                // For example, with the range 7 to 30, index 5 gives 12, which falls in the eco
                // band.
                SelectedTemperatureValue = Convert.ToInt16(_temperatureRangeList[index]);
                UpdateBackgroundColourBasedOnTempValue();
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

        /// <summary>
        /// Runs as async void, so exceptions must be caught here. The log line comes before the
        /// CanNavigate check, so presses ignored by the guard are still logged. CanNavigate stays
        /// false until GoBackAsync finishes or throws, so repeated presses in that time do nothing.
        /// </summary>
        private async void ExecuteSetTemperatureCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the set temperature button. Temperature: {SelectedTemperatureValue}", this);

            if (!CanNavigate)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                var param = new Dictionary<string, object>();

                // Exactly one key is added, using the same bands as
                // UpdateBackgroundColourBasedOnTempValue: 7 is sent as selectedFrostTemperature,
                // 15 as selectedEcoTemperature and 21 as selectedManualTemperature. The value is
                // boxed as a short.
                if (SelectedTemperatureValue == 7)
                {
                    param.Add("selectedFrostTemperature", SelectedTemperatureValue);
                }
                else if (SelectedTemperatureValue >= 8 && SelectedTemperatureValue <= 19)
                {
                    param.Add("selectedEcoTemperature", SelectedTemperatureValue);
                }
                else
                {
                    param.Add("selectedManualTemperature", SelectedTemperatureValue);
                }

                Logger.LogEvent("Navigating back from SelectManualTemperatureViewModel", this);
                await NavigationService.GoBackAsync(param);
            }
            catch (Exception ex)
            {
                // Failures here go to HandleError rather than only Logger, unlike the other
                // handlers in this class.
                HandleError(ex);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Produces min through max inclusive; with min 7 and max 30 it holds 24 items, and with
        /// min greater than max the list is empty.
        /// </summary>
        private void UpdateTempRange(int min, int max)
        {
            _temperatureRangeList = new List<int>();

            for (var i = min; i <= max; i++)
            {
                _temperatureRangeList.Add(i);
            }
        }

        /// <summary>
        /// StartColor and EndColor are reset to the same fixed pair on every call, whatever the
        /// temperature; only BackgroundColor and the mode fields depend on it.
        /// </summary>
        private void UpdateBackgroundColourBasedOnTempValue()
        {
            StartColor = Color.FromArgb("#004B137F");
            EndColor =  Color.FromArgb("#FF4B137F");

            // Offsets from 7 so the lowest default degree picks the first colour, e.g. 21 gives
            // index 14. The two checks then clamp into the list's bounds, so values past either
            // end reuse the first or last colour.
            var index = SelectedTemperatureValue - 7;

            if (index >= Constants.TemperatureColourList.Count)
            {
                index = Constants.TemperatureColourList.Count - 1;
            }

            if (index < 0)
            {
                index = 0;
            }

            BackgroundColor = Color.FromArgb(Constants.TemperatureColourList[index]);

            // Anything that is not 7 and not in 8 to 19 is treated as manual, which includes
            // values below 7 when the range allows them.
            if (SelectedTemperatureValue == 7)
            {
                ModeIcon = "ic_frost_white";
                ModeText = LanguageResources.FrostLowercase;
                ModeInstructions = LanguageResources.ApplyFrostProtectTemperature;
            }
            else if (SelectedTemperatureValue >= 8 && SelectedTemperatureValue <= 19)
            {
                ModeIcon = "ic_eco_white";
                ModeText = LanguageResources.EcoLowercase;
                ModeInstructions = LanguageResources.ApplyEcoTemperature;
            }
            else
            {
                ModeIcon = "ic_manual_white";
                ModeText = LanguageResources.ManualLowercase;
                ModeInstructions = LanguageResources.ApplyManualTemperature;
            }
        }
        #endregion
    }
}
