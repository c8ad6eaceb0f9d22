/*
 * Shows a popup where the user picks a country from a single-column Syncfusion picker and returns
 * the chosen CountryListItem as the popup result. The constructor sets the view model's mode and
 * close action, then calls GetCountries. GetCountries builds the list from Nager.Country with
 * names translated into the current culture, sorts it, preselects an item and only then subscribes
 * picker_SelectionChanged. That handler keeps vm.SelectedListItem in step with the picker row, and
 * the close action unsubscribes it before closing.
 */
using CommunityToolkit.Maui.Views;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.PartialMethods;
using FenvoVex.ViewModels.Dialogs;
using Nager.Country;
using Nager.Country.Translation;
using System.Collections.ObjectModel;
using System.Globalization;
using Syncfusion.Maui.Inputs;
using System.Linq;
using Syncfusion.Maui.Picker;
using FenvoVex.Common.Constants;
using IImage = Microsoft.Maui.Graphics.IImage;

namespace FenvoVex.Views.Dialogs
{
    public partial class DialogCountryPicker : Popup
    {

        public DialogCountryPicker(eSelectCountryMode mode, CountryListItem currentCountryInCache, CountryListItem selectedUserCountry = null)
        {
            InitializeComponent();

            // Nothing is configured unless the BindingContext is a DialogCountryPickerViewModel.
            if (BindingContext is DialogCountryPickerViewModel vm)
            {
                vm.Mode = mode;

                // Only ManualPopup mode can be dismissed by tapping outside, so any other mode
                // ends only through ClosePopupAction.
                CanBeDismissedByTappingOutsideOfPopup = (mode == eSelectCountryMode.ManualPopup);
                
                // The task is discarded. GetCountries contains no await that yields, so it runs to
                // completion inside the constructor, and it logs its own exceptions.
                _ = GetCountries(currentCountryInCache, selectedUserCountry);

                vm.ClosePopupAction = async delegate (CountryListItem param)
                {
                    // The handler is detached before closing, so later picker changes no longer
                    // write into the view model.
                    picker.SelectionChanged -= picker_SelectionChanged;
                    await CloseAsync(param);
                };
            }
        }

        /// <summary>
        /// Moves the Selected flag from the old item to the new one. It reads index 0 of both
        /// lists, so each list must hold at least one item.
        /// </summary>
        void comboBox_SelectionChanged(object sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
        {
            if (e.PreviousSelection[0] is CountryListItem oldItem)
            {
                oldItem.Selected = false;
            }

            if (e.CurrentSelection[0] is CountryListItem newItem)
            {
                newItem.Selected = true;
            }
        }

        async Task GetCountries(CountryListItem currentCountryInCache, CountryListItem selectedUserCountry = null)
        {
            if (this.BindingContext is DialogCountryPickerViewModel vm)
            {
                try
                {
                    vm.IsRefreshing = true;

                    List<CountryListItem> countryList = new List<CountryListItem>();
                    IEnumerable<ICountryInfo> countries = new CountryProvider().GetCountries();

                    try
                    {
                        ITranslationProvider translationProvider = new TranslationProvider();
                        CultureInfo culture = Localize.GetCurrentCultureInfo();

                        foreach (ICountryInfo country in countries)
                        {
                            // Starts from the English common name, which stays in use for English
                            // cultures or when translation fails.
                            string translatedName = country.CommonName;
                            // A failed translation for one country is swallowed, so that country
                            // keeps its common name instead of aborting the whole list.
                            try
                            {
                                if (culture.TwoLetterISOLanguageName != "en")
                                {
                                    translatedName = translationProvider.GetCountryTranslatedName(country.Alpha3Code, culture);
                                }
                            }
                            catch { }
                            // Name keeps the English name for matching cached and user countries.
                            // DisplayName is what is shown and sorted, and a null translation
                            // falls back to the common name.
                            countryList.Add(new CountryListItem() { Name = country.CommonName, DisplayName = translatedName ?? country.CommonName, Code = country.Alpha2Code.ToString() });
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogEvent("Could not get translated country list - falling back to .net english names. " + ex.Message, this);
                        // The partly built list is discarded so the English-only rebuild below
                        // adds no duplicates.
                        countryList.Clear();
                        foreach (ICountryInfo country in countries)
                        {
                            countryList.Add(new CountryListItem() { Name = country.CommonName, DisplayName = country.CommonName, Code = country.Alpha2Code.ToString() });
                        }
                    }

                    // The sort uses DisplayName, so row order follows the translated names.
                    vm.ListItems = new ObservableCollection<CountryListItem>(countryList.OrderBy(x => x.DisplayName));

                    // This is the only column added, which later code relies on when it reads
                    // Columns[0].
                    picker.Columns.Add(new PickerColumn
                    {
                        Width = 310,
                        ItemsSource = vm.ListItems,
                        DisplayMemberPath = "DisplayName"
                    });

                    // The initial selection is chosen in priority order: the user's country first,
                    // then the cached country, then the device's country code.
                    if (selectedUserCountry != null)
                    {
                        // Matching uses the English Name, so it works whatever the display
                        // language.
                        CountryListItem selectedListItem = vm.ListItems.FirstOrDefault(x => x.Name == selectedUserCountry.Name);
                        if (selectedListItem != null)
                        {
                            vm.SelectedListItem = selectedListItem;
                            selectedListItem.Selected = true;
                        }
                    }
                    else if (currentCountryInCache != null && !string.IsNullOrEmpty(currentCountryInCache.Name))
                    {

                        try
                        {
                            CountryListItem selectedListItem = vm.ListItems.FirstOrDefault(x => x.Name == currentCountryInCache.Name);
                            if (selectedListItem != null)
                            {
                                vm.SelectedListItem = selectedListItem;
                                selectedListItem.Selected = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex, this);
                        }
                    }
                    else
                    {
                        try
                        {
                            string currentCountry = Localize.GetCountry();
                            // Matches on the two-letter code. If Localize.GetCountry returns "DE",
                            // the item whose Alpha2Code gives "DE" is selected, and any other form
                            // matches nothing.
                            CountryListItem selectedListItem = vm.ListItems.FirstOrDefault(x => x.Code == currentCountry);
                            if (selectedListItem != null)
                            {
                                vm.SelectedListItem = selectedListItem;
                                selectedListItem.Selected = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex, this);
                        }
                    }

                    try
                    {
                        if (vm.SelectedListItem != null)
                        {
                            // IndexOf gives the picker row because the column's ItemsSource is
                            // this same sorted collection.
                            picker.Columns[0].SelectedIndex = vm.ListItems.IndexOf(vm.SelectedListItem);
                        }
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
                finally
                {
                    // Clears the refresh indicator even if building the list threw.
                    vm.IsRefreshing = false;
                }

                // Subscribed only after the initial SelectedIndex is set, so that assignment never
                // reaches the handler. This runs even if loading failed.
                picker.SelectionChanged += picker_SelectionChanged;
            }

            // Completes at once, so the method does all its work synchronously.
            await Task.CompletedTask;
        }

        private void picker_SelectionChanged(object sender, PickerSelectionChangedEventArgs e)
        {

            try
            {
                if (this.BindingContext is DialogCountryPickerViewModel vm)
                {
                    // NewValue is the row index in column 0. An index outside the list throws, and
                    // the exception is logged by the catch below.
                    int index = e.NewValue;
                    var source = picker.Columns[0].ItemsSource;
                    var items = source as ObservableCollection<CountryListItem>;
                    vm.SelectedListItem = items[index];
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

    }
}
