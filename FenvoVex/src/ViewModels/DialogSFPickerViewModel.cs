/*
 * Backs a modal picker dialog. It fills one list of id/name items based on a picker type passed in
 * the navigation parameters, then hands the chosen item back to the page that opened it. On
 * navigation, OnNavigatedTo reads the type, sets the title and builds the list in one of three
 * ways: countries come from a JSON literal, hygiene frequencies from fixed or generated entries,
 * and time zones from a local Akavache cache that falls back to the API. Optional parameters then
 * preselect an item by setting SelectedListItem and SelectedListItemIndex together. OK returns the
 * selection and the picker type through GoBackAsync, while Cancel returns with no parameters. Both
 * commands share the CanNavigate flag, so only one navigation runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Utils;
using FenvoVex.Helpers;
using FenvoVex.Interfaces;
using FenvoVex.Model;
using FenvoVex.Resx;
using Newtonsoft.Json;
using Prism.Logging;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FenvoVex.ViewModels
{
    /// <summary>
    /// Holds one list at a time in ListItems. Each picker type replaces the whole collection
    /// instead of editing it, so a view bound to ListItems is handed a new collection on every
    /// load.
    /// </summary>
    public class DialogSFPickerViewModel : BaseViewModel
    {
        #region Fields 
        /// <summary>
        /// Used only by GetTimezonesFromServer, when the time zone cache has to be filled or
        /// refreshed from the server.
        /// </summary>
        private IAPIService _apiService;

        /// <summary>
        /// Filled from LanguageResources in each picker case; a picker type with no case leaves the
        /// previous title in place.
        /// </summary>
        private string _Title;
        /// <summary>
        /// Set on navigation and sent back unchanged with the OK result, so the opening page can
        /// tell which kind of picker answered.
        /// </summary>
        private PickerType _PickerType;
        /// <summary>
        /// Becomes true as soon as a picker type is read and is cleared once that type's list is in
        /// place. For time zones it is cleared only inside the asynchronous cache callbacks, not in
        /// OnNavigatedTo itself.
        /// </summary>
        private bool _IsRefreshing;
        private ObservableCollection<ListItem> _ListItems;
        /// <summary>
        /// Null until a preselection matches or the view picks an entry. ExecuteOkCommand passes it
        /// back as it is, so the caller can receive null.
        /// </summary>
        private ListItem _SelectedListItem;
        /// <summary>
        /// Each preselection in this class writes this together with _SelectedListItem, as that
        /// item's position in the current _ListItems.
        /// </summary>
        private int _SelectedListItemIndex;
        #endregion

        #region Properties   

        /// <summary>
        /// Runs ExecuteCancelCommand, which leaves the dialog without a result.
        /// </summary>
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// Runs ExecuteOkCommand, which leaves the dialog and carries the current selection back.
        /// </summary>
        public ICommand OKCommand { get; set; }

        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }

        public PickerType PickerType
        {
            get { return _PickerType; }
            set { SetProperty(ref _PickerType, value); }
        }

        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            set { SetProperty(ref _IsRefreshing, value); }
        }

        /// <summary>
        /// Every loader assigns a fresh collection here instead of adding to the old one, which
        /// also drops whatever the previous picker type showed.
        /// </summary>
        public ObservableCollection<ListItem> ListItems
        {
            get { return _ListItems; }
            set { SetProperty(ref _ListItems, value); }
        }

        public ListItem SelectedListItem
        {
            get { return _SelectedListItem; }
            set { SetProperty(ref _SelectedListItem, value); }
        }

        public int SelectedListItemIndex
        {
            get { return _SelectedListItemIndex; }
            set { SetProperty(ref _SelectedListItemIndex, value); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The commands are built without a can-execute predicate. Repeated taps are instead held
        /// off by the CanNavigate check inside each handler.
        /// </summary>
        public DialogSFPickerViewModel(INavigationService navigationService,
                                       IAPIService apiService) : base(navigationService)
        {
            // Kept for the time zone fetch; the country and frequency pickers build their lists
            // locally and never touch the API.
            _apiService = apiService;

            CancelCommand = new Command(ExecuteCancelCommand);
            OKCommand = new Command(ExecuteOkCommand);
        }

        #endregion 

        #region Events

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The outer try logs anything the inner empty catches do not swallow and stops the
            // spinner.
            try
            {
                // Without a "pickerType" parameter nothing is loaded, and the title, list and
                // selection keep their current values.
                if (parameters.ContainsKey("pickerType"))
                {
                    // Set before the switch so the spinner shows while the list is built. Each
                    // case, or for time zones the cache callback, sets it back to false.
                    IsRefreshing = true;
                    PickerType = parameters.GetValue<PickerType>("pickerType");

                    // A picker type with no case here leaves Title and ListItems as they were and
                    // builds nothing.
                    switch (PickerType)
                    {
                        case PickerType.Country:
                            Title = LanguageResources.SelectYourCountry;

                            // The country list is a JSON array of objects with DisplayName and Id,
                            // parsed by Json.NET, which accepts the unquoted property names and
                            // single-quoted strings used here. The verbatim string leaves each \'
                            // as written, and Json.NET reads it as an escaped quote, so names like
                            // Cote D'Ivoire keep their apostrophe. Ireland and United Kingdom come
                            // first, ahead of the alphabetical rest. "United Kingdom" appears
                            // twice, once with Id 'UK' and once with Id 'GB'.
                            var countries = JsonConvert.DeserializeObject<List<ListItem>>(@"[{DisplayName: 'Ireland', Id: 'IE'},
                                            {DisplayName: 'United Kingdom', Id: 'UK'},
                                            {DisplayName: 'Afghanistan', Id: 'AF'},
                                            {DisplayName: 'Åland Islands', Id: 'AX'}, 
                                             {DisplayName: 'Albania', Id: 'AL'}, 
                                             {DisplayName: 'Algeria', Id: 'DZ'}, 
                                             {DisplayName: 'American Samoa', Id: 'AS'}, 
                                             {DisplayName: 'Andorra', Id: 'AD'}, 
                                             {DisplayName: 'Angola', Id: 'AO'}, 
                                              {DisplayName: 'Anguilla', Id: 'AI'}, 
                                              {DisplayName: 'Antarctica', Id: 'AQ'}, 
                                              {DisplayName: 'Antigua and Barbuda', Id: 'AG'}, 
                                              {DisplayName: 'Argentina', Id: 'AR'}, 
                                              {DisplayName: 'Armenia', Id: 'AM'}, 
                                              {DisplayName: 'Aruba', Id: 'AW'}, 
                                              {DisplayName: 'Australia', Id: 'AU'}, 
                                              {DisplayName: 'Austria', Id: 'AT'}, 
                                              {DisplayName: 'Azerbaijan', Id: 'AZ'}, 
                                              {DisplayName: 'Bahamas', Id: 'BS'}, 
                                              {DisplayName: 'Bahrain', Id: 'BH'}, 
                                              {DisplayName: 'Bangladesh', Id: 'BD'}, 
                                              {DisplayName: 'Barbados', Id: 'BB'}, 
                                              {DisplayName: 'Belarus', Id: 'BY'}, 
                                              {DisplayName: 'Belgium', Id: 'BE'}, 
                                              {DisplayName: 'Belize', Id: 'BZ'}, 
                                              {DisplayName: 'Benin', Id: 'BJ'}, 
                                              {DisplayName: 'Bermuda', Id: 'BM'}, 
                                              {DisplayName: 'Bhutan', Id: 'BT'}, 
                                              {DisplayName: 'Bolivia', Id: 'BO'}, 
                                              {DisplayName: 'Bosnia and Herzegovina', Id: 'BA'}, 
                                              {DisplayName: 'Botswana', Id: 'BW'}, 
                                              {DisplayName: 'Bouvet Island', Id: 'BV'}, 
                                              {DisplayName: 'Brazil', Id: 'BR'}, 
                                              {DisplayName: 'British Indian Ocean Territory', Id: 'IO'}, 
                                              {DisplayName: 'Brunei Darussalam', Id: 'BN'}, 
                                              {DisplayName: 'Bulgaria', Id: 'BG'}, 
                                              {DisplayName: 'Burkina Faso', Id: 'BF'}, 
                                              {DisplayName: 'Burundi', Id: 'BI'}, 
                                              {DisplayName: 'Cambodia', Id: 'KH'}, 
                                              {DisplayName: 'Cameroon', Id: 'CM'}, 
                                              {DisplayName: 'Canada', Id: 'CA'}, 
                                              {DisplayName: 'Cape Verde', Id: 'CV'}, 
                                              {DisplayName: 'Cayman Islands', Id: 'KY'}, 
                                              {DisplayName: 'Central African Republic', Id: 'CF'}, 
                                              {DisplayName: 'Chad', Id: 'TD'}, 
                                              {DisplayName: 'Chile', Id: 'CL'}, 
                                              {DisplayName: 'China', Id: 'CN'}, 
                                              {DisplayName: 'Christmas Island', Id: 'CX'}, 
                                              {DisplayName: 'Cocos (Keeling) Islands', Id: 'CC'}, 
                                              {DisplayName: 'Colombia', Id: 'CO'}, 
                                              {DisplayName: 'Comoros', Id: 'KM'}, 
                                              {DisplayName: 'Congo', Id: 'CG'}, 
                                              {DisplayName: 'Congo, The Democratic Republic of the', Id: 'CD'}, 
                                              {DisplayName: 'Cook Islands', Id: 'CK'}, 
                                              {DisplayName: 'Costa Rica', Id: 'CR'}, 
                                              {DisplayName: 'Cote D\'Ivoire', Id: 'CI'}, 
                                              {DisplayName: 'Croatia', Id: 'HR'}, 
                                              {DisplayName: 'Cuba', Id: 'CU'}, 
                                              {DisplayName: 'Cyprus', Id: 'CY'}, 
                                              {DisplayName: 'Czech Republic', Id: 'CZ'}, 
                                              {DisplayName: 'Denmark', Id: 'DK'}, 
                                              {DisplayName: 'Djibouti', Id: 'DJ'}, 
                                              {DisplayName: 'Dominica', Id: 'DM'}, 
                                              {DisplayName: 'Dominican Republic', Id: 'DO'}, 
                                              {DisplayName: 'Ecuador', Id: 'EC'}, 
                                              {DisplayName: 'Egypt', Id: 'EG'}, 
                                              {DisplayName: 'El Salvador', Id: 'SV'}, 
                                              {DisplayName: 'Equatorial Guinea', Id: 'GQ'}, 
                                              {DisplayName: 'Eritrea', Id: 'ER'}, 
                                              {DisplayName: 'Estonia', Id: 'EE'}, 
                                              {DisplayName: 'Ethiopia', Id: 'ET'}, 
                                              {DisplayName: 'Falkland Islands (Malvinas)', Id: 'FK'}, 
                                              {DisplayName: 'Faroe Islands', Id: 'FO'}, 
                                              {DisplayName: 'Fiji', Id: 'FJ'}, 
                                              {DisplayName: 'Finland', Id: 'FI'}, 
                                              {DisplayName: 'France', Id: 'FR'}, 
                                              {DisplayName: 'French Guiana', Id: 'GF'}, 
                                              {DisplayName: 'French Polynesia', Id: 'PF'}, 
                                              {DisplayName: 'French Southern Territories', Id: 'TF'}, 
                                              {DisplayName: 'Gabon', Id: 'GA'}, 
                                              {DisplayName: 'Gambia', Id: 'GM'}, 
                                              {DisplayName: 'Georgia', Id: 'GE'}, 
                                              {DisplayName: 'Germany', Id: 'DE'}, 
                                              {DisplayName: 'Ghana', Id: 'GH'}, 
                                              {DisplayName: 'Gibraltar', Id: 'GI'}, 
                                              {DisplayName: 'Greece', Id: 'GR'}, 
                                              {DisplayName: 'Greenland', Id: 'GL'}, 
                                              {DisplayName: 'Grenada', Id: 'GD'}, 
                                              {DisplayName: 'Guadeloupe', Id: 'GP'}, 
                                              {DisplayName: 'Guam', Id: 'GU'}, 
                                              {DisplayName: 'Guatemala', Id: 'GT'}, 
                                              {DisplayName: 'Guernsey', Id: 'GG'}, 
                                              {DisplayName: 'Guinea', Id: 'GN'}, 
                                              {DisplayName: 'Guinea-Bissau', Id: 'GW'}, 
                                              {DisplayName: 'Guyana', Id: 'GY'}, 
                                              {DisplayName: 'Haiti', Id: 'HT'}, 
                                              {DisplayName: 'Heard Island and Mcdonald Islands', Id: 'HM'}, 
                                              {DisplayName: 'Holy See (Vatican City State)', Id: 'VA'}, 
                                              {DisplayName: 'Honduras', Id: 'HN'}, 
                                              {DisplayName: 'Hong Kong', Id: 'HK'}, 
                                              {DisplayName: 'Hungary', Id: 'HU'}, 
                                              {DisplayName: 'Iceland', Id: 'IS'}, 
                                              {DisplayName: 'India', Id: 'IN'}, 
                                              {DisplayName: 'Indonesia', Id: 'ID'}, 
                                              {DisplayName: 'Iran, Islamic Republic Of', Id: 'IR'}, 
                                              {DisplayName: 'Iraq', Id: 'IQ'}, 
                                              {DisplayName: 'Isle of Man', Id: 'IM'}, 
                                              {DisplayName: 'Israel', Id: 'IL'}, 
                                              {DisplayName: 'Italy', Id: 'IT'}, 
                                              {DisplayName: 'Jamaica', Id: 'JM'}, 
                                              {DisplayName: 'Japan', Id: 'JP'}, 
                                              {DisplayName: 'Jersey', Id: 'JE'}, 
                                              {DisplayName: 'Jordan', Id: 'JO'}, 
                                              {DisplayName: 'Kazakhstan', Id: 'KZ'}, 
                                              {DisplayName: 'Kenya', Id: 'KE'}, 
                                              {DisplayName: 'Kiribati', Id: 'KI'}, 
                                              {DisplayName: 'Korea, Democratic People\'s Republic of', Id: 'KP'}, 
                                              {DisplayName: 'Korea, Republic of', Id: 'KR'}, 
                                              {DisplayName: 'Kuwait', Id: 'KW'}, 
                                              {DisplayName: 'Kyrgyzstan', Id: 'KG'}, 
                                              {DisplayName: 'Lao People\'s Democratic Republic', Id: 'LA'}, 
                                              {DisplayName: 'Latvia', Id: 'LV'}, 
                                              {DisplayName: 'Lebanon', Id: 'LB'}, 
                                              {DisplayName: 'Lesotho', Id: 'LS'}, 
                                              {DisplayName: 'Liberia', Id: 'LR'}, 
                                              {DisplayName: 'Libyan Arab Jamahiriya', Id: 'LY'}, 
                                              {DisplayName: 'Liechtenstein', Id: 'LI'}, 
                                              {DisplayName: 'Lithuania', Id: 'LT'}, 
                                              {DisplayName: 'Luxembourg', Id: 'LU'}, 
                                              {DisplayName: 'Macao', Id: 'MO'}, 
                                              {DisplayName: 'Macedonia, The Former Yugoslav Republic of', Id: 'MK'}, 
                                              {DisplayName: 'Madagascar', Id: 'MG'}, 
                                              {DisplayName: 'Malawi', Id: 'MW'}, 
                                              {DisplayName: 'Malaysia', Id: 'MY'}, 
                                              {DisplayName: 'Maldives', Id: 'MV'}, 
                                              {DisplayName: 'Mali', Id: 'ML'}, 
                                              {DisplayName: 'Malta', Id: 'MT'}, 
                                              {DisplayName: 'Marshall Islands', Id: 'MH'}, 
                                              {DisplayName: 'Martinique', Id: 'MQ'}, 
                                              {DisplayName: 'Mauritania', Id: 'MR'}, 
                                              {DisplayName: 'Mauritius', Id: 'MU'}, 
                                              {DisplayName: 'Mayotte', Id: 'YT'}, 
                                              {DisplayName: 'Mexico', Id: 'MX'}, 
                                              {DisplayName: 'Micronesia, Federated States of', Id: 'FM'}, 
                                              {DisplayName: 'Moldova, Republic of', Id: 'MD'}, 
                                              {DisplayName: 'Monaco', Id: 'MC'}, 
                                              {DisplayName: 'Mongolia', Id: 'MN'}, 
                                              {DisplayName: 'Montserrat', Id: 'MS'}, 
                                              {DisplayName: 'Morocco', Id: 'MA'}, 
                                              {DisplayName: 'Mozambique', Id: 'MZ'}, 
                                              {DisplayName: 'Myanmar', Id: 'MM'}, 
                                              {DisplayName: 'Namibia', Id: 'NA'}, 
                                              {DisplayName: 'Nauru', Id: 'NR'}, 
                                              {DisplayName: 'Nepal', Id: 'NP'}, 
                                              {DisplayName: 'Netherlands', Id: 'NL'}, 
                                              {DisplayName: 'Netherlands Antilles', Id: 'AN'}, 
                                              {DisplayName: 'New Caledonia', Id: 'NC'}, 
                                              {DisplayName: 'New Zealand', Id: 'NZ'}, 
                                              {DisplayName: 'Nicaragua', Id: 'NI'}, 
                                              {DisplayName: 'Niger', Id: 'NE'}, 
                                              {DisplayName: 'Nigeria', Id: 'NG'}, 
                                              {DisplayName: 'Niue', Id: 'NU'}, 
                                              {DisplayName: 'Norfolk Island', Id: 'NF'}, 
                                              {DisplayName: 'Northern Mariana Islands', Id: 'MP'}, 
                                              {DisplayName: 'Norway', Id: 'NO'}, 
                                              {DisplayName: 'Oman', Id: 'OM'}, 
                                              {DisplayName: 'Pakistan', Id: 'PK'}, 
                                              {DisplayName: 'Palau', Id: 'PW'}, 
                                              {DisplayName: 'Palestinian Territory, Occupied', Id: 'PS'}, 
                                              {DisplayName: 'Panama', Id: 'PA'}, 
                                              {DisplayName: 'Papua New Guinea', Id: 'PG'}, 
                                              {DisplayName: 'Paraguay', Id: 'PY'}, 
                                              {DisplayName: 'Peru', Id: 'PE'}, 
                                              {DisplayName: 'Philippines', Id: 'PH'}, 
                                              {DisplayName: 'Pitcairn', Id: 'PN'}, 
                                              {DisplayName: 'Poland', Id: 'PL'}, 
                                              {DisplayName: 'Portugal', Id: 'PT'}, 
                                              {DisplayName: 'Puerto Rico', Id: 'PR'}, 
                                              {DisplayName: 'Qatar', Id: 'QA'}, 
                                              {DisplayName: 'Reunion', Id: 'RE'}, 
                                              {DisplayName: 'Romania', Id: 'RO'}, 
                                              {DisplayName: 'Russian Federation', Id: 'RU'}, 
                                              {DisplayName: 'RWANDA', Id: 'RW'}, 
                                              {DisplayName: 'Saint Helena', Id: 'SH'}, 
                                              {DisplayName: 'Saint Kitts and Nevis', Id: 'KN'}, 
                                              {DisplayName: 'Saint Lucia', Id: 'LC'}, 
                                              {DisplayName: 'Saint Pierre and Miquelon', Id: 'PM'}, 
                                              {DisplayName: 'Saint Vincent and the Grenadines', Id: 'VC'}, 
                                              {DisplayName: 'Samoa', Id: 'WS'}, 
                                              {DisplayName: 'San Marino', Id: 'SM'}, 
                                              {DisplayName: 'Sao Tome and Principe', Id: 'ST'}, 
                                              {DisplayName: 'Saudi Arabia', Id: 'SA'}, 
                                              {DisplayName: 'Senegal', Id: 'SN'}, 
                                              {DisplayName: 'Serbia and Montenegro', Id: 'CS'}, 
                                              {DisplayName: 'Seychelles', Id: 'SC'}, 
                                              {DisplayName: 'Sierra Leone', Id: 'SL'}, 
                                              {DisplayName: 'Singapore', Id: 'SG'}, 
                                              {DisplayName: 'Slovakia', Id: 'SK'}, 
                                              {DisplayName: 'Slovenia', Id: 'SI'}, 
                                              {DisplayName: 'Solomon Islands', Id: 'SB'}, 
                                              {DisplayName: 'Somalia', Id: 'SO'}, 
                                              {DisplayName: 'South Africa', Id: 'ZA'}, 
                                              {DisplayName: 'South Georgia and the South Sandwich Islands', Id: 'GS'}, 
                                              {DisplayName: 'Spain', Id: 'ES'}, 
                                              {DisplayName: 'Sri Lanka', Id: 'LK'}, 
                                              {DisplayName: 'Sudan', Id: 'SD'}, 
                                              {DisplayName: 'Suriname', Id: 'SR'}, 
                                              {DisplayName: 'Svalbard and Jan Mayen', Id: 'SJ'}, 
                                              {DisplayName: 'Swaziland', Id: 'SZ'}, 
                                              {DisplayName: 'Sweden', Id: 'SE'}, 
                                              {DisplayName: 'Switzerland', Id: 'CH'}, 
                                              {DisplayName: 'Syrian Arab Republic', Id: 'SY'}, 
                                              {DisplayName: 'Taiwan, Province of China', Id: 'TW'}, 
                                              {DisplayName: 'Tajikistan', Id: 'TJ'}, 
                                              {DisplayName: 'Tanzania, United Republic of', Id: 'TZ'}, 
                                              {DisplayName: 'Thailand', Id: 'TH'}, 
                                              {DisplayName: 'Timor-Leste', Id: 'TL'}, 
                                              {DisplayName: 'Togo', Id: 'TG'}, 
                                              {DisplayName: 'Tokelau', Id: 'TK'}, 
                                              {DisplayName: 'Tonga', Id: 'TO'}, 
                                              {DisplayName: 'Trinidad and Tobago', Id: 'TT'}, 
                                              {DisplayName: 'Tunisia', Id: 'TN'}, 
                                              {DisplayName: 'Turkey', Id: 'TR'}, 
                                              {DisplayName: 'Turkmenistan', Id: 'TM'}, 
                                              {DisplayName: 'Turks and Caicos Islands', Id: 'TC'}, 
                                              {DisplayName: 'Tuvalu', Id: 'TV'}, 
                                              {DisplayName: 'Uganda', Id: 'UG'}, 
                                              {DisplayName: 'Ukraine', Id: 'UA'}, 
                                              {DisplayName: 'United Arab Emirates', Id: 'AE'}, 
                                              {DisplayName: 'United Kingdom', Id: 'GB'}, 
                                              {DisplayName: 'United States', Id: 'US'}, 
                                              {DisplayName: 'United States Minor Outlying Islands', Id: 'UM'}, 
                                              {DisplayName: 'Uruguay', Id: 'UY'}, 
                                              {DisplayName: 'Uzbekistan', Id: 'UZ'}, 
                                              {DisplayName: 'Vanuatu', Id: 'VU'}, 
                                              {DisplayName: 'Venezuela', Id: 'VE'}, 
                                              {DisplayName: 'Vietnam', Id: 'VN'}, 
                                              {DisplayName: 'Virgin Islands, British', Id: 'VG'}, 
                                              {DisplayName: 'Virgin Islands, U.S.', Id: 'VI'}, 
                                              {DisplayName: 'Wallis and Futuna', Id: 'WF'}, 
                                              {DisplayName: 'Western Sahara', Id: 'EH'}, 
                                              {DisplayName: 'Yemen', Id: 'YE'}, 
                                              {DisplayName: 'Zambia', Id: 'ZM'}, 
                                              {DisplayName: 'Zimbabwe', Id: 'ZW'} 
                                            ]");

                            if (ListItems == null)
                                ListItems = new ObservableCollection<ListItem>();

                            // The JSON is parsed again on every navigation, so the country list is
                            // rebuilt each time this picker opens. Nothing is pending after this,
                            // so the spinner is cleared right away.
                            ListItems = new ObservableCollection<ListItem>(countries);
                            IsRefreshing = false;
                            break;


                        case PickerType.Timezone:
                            Title = LanguageResources.SelectYourTimezone;

                            // An empty string stands for no preselection; GetTimezones skips its
                            // lookup in that case.
                            var selectedTimeZone = string.Empty;
                            if (parameters.ContainsKey("selectedTimeZone"))
                            {
                                // A value that cannot be read as a string is ignored here, leaving
                                // the empty default and so no preselection.
                                try
                                {
                                    selectedTimeZone = parameters.GetValue<string>("selectedTimeZone");
                                }
                                catch
                                { }
                            }


                            // Starts the cache lookup and returns at once; the list, the
                            // preselection and the IsRefreshing reset arrive later in the
                            // subscription. The hygiene and country lookups after the switch
                            // therefore run against ListItems as it was before this call.
                            GetTimezones(selectedTimeZone);
                            break;

                        // Four fixed entries: Off, Daily, Weekly and Monthly.
                        case PickerType.HygieneFrequency:
                            Title = LanguageResources.SelectAFrequency;

                            // Each Id is the interval as text: "0" for off, then "1", "7" and
                            // "28". The selectedHygieneFrequency lookup below compares against
                            // these, so 7 matches Weekly at index 2.
                            List<ListItem> frequencies = new List<ListItem>();
                            frequencies.Add(new ListItem() { Id = "0", DisplayName = LanguageResources.Off });
                            frequencies.Add(new ListItem() { Id = "1", DisplayName = LanguageResources.Daily });
                            frequencies.Add(new ListItem() { Id = "7", DisplayName = LanguageResources.Weekly });
                            frequencies.Add(new ListItem() { Id = "28", DisplayName = LanguageResources.Monthly });

                            // Built synchronously, so the spinner is cleared straight after the
                            // list is set.
                            ListItems = new ObservableCollection<ListItem>(frequencies);
                            IsRefreshing = false;

                            break;

                        // This variant offers every whole-day interval from 2 to 28, instead of
                        // only the weekly and monthly steps.
                        case PickerType.HygieneFrequencyHeatPumpHwc:
                            Title = LanguageResources.SelectAFrequency;

                            // Off and Daily come first, then the loop adds one entry per day
                            // count.
                            List<ListItem> heatPumpFrequencies = new List<ListItem>();
                            heatPumpFrequencies.Add(new ListItem() { Id = "0", DisplayName = LanguageResources.Off });
                            heatPumpFrequencies.Add(new ListItem() { Id = "1", DisplayName = LanguageResources.Daily });

                            // i runs from 2 to 28 inclusive and adds 27 entries, so the list holds
                            // 29 items and each Id equals its index. For example, "14" sits at
                            // index 14 and its text is EveryXDays formatted with 14.
                            for (int i = 2; i < 29; i++)
                            {
                                // The interpolation only wraps the string.Format result. Where the
                                // number appears in the text is decided by the EveryXDays resource
                                // string.
                                heatPumpFrequencies.Add(new ListItem() { Id = i.ToString(), DisplayName = $"{string.Format(LanguageResources.EveryXDays, i)}" });
                            }

                            ListItems = new ObservableCollection<ListItem>(heatPumpFrequencies);
                            IsRefreshing = false;

                            break;
                    }

                    // Runs after the switch for every picker type, not only the frequency ones.
                    // With no match the selection is left untouched. Errors, such as a value that
                    // cannot be read as an int or a null ListItems, are swallowed by the empty
                    // catch.
                    if (parameters.ContainsKey("selectedHygieneFrequency"))
                    {
                        try
                        {
                            // The value arrives as an int and is compared as text with each Id.
                            // For example, 28 becomes "28", which is Monthly at index 3 in the
                            // plain list and the "every 28 days" entry at index 28 in the heat
                            // pump list.
                            var selectedHygieneFrequency = parameters.GetValue<int>("selectedHygieneFrequency");
                            var item = ListItems.FirstOrDefault(x => x.Id == selectedHygieneFrequency.ToString());
                            if (item != null)
                            {
                                SelectedListItem = item;
                                // The item was taken from this same collection, so IndexOf finds
                                // its position. The index and the item are set together.
                                SelectedListItemIndex = ListItems.IndexOf(item);
                            }
                        }
                        catch
                        { }
                    }

                    // Matches on DisplayName rather than Id, so the caller has to pass the shown
                    // name. For "United Kingdom", FirstOrDefault returns the first of the two
                    // entries, the one with Id 'UK'.
                    if (parameters.ContainsKey("selectedCountry"))
                    {
                        try
                        {
                            var selectedCountry = parameters.GetValue<string>("selectedCountry");
                            // Reads the backing field directly, which holds the same collection
                            // the ListItems property returns.
                            var item = _ListItems.FirstOrDefault(x => x.DisplayName == selectedCountry.ToString());
                            if (item != null)
                            {
                                SelectedListItem = item;
                                SelectedListItemIndex = ListItems.IndexOf(item);
                            }
                        }
                        catch
                        { }
                    }

                }
            }
            catch (Exception ex)
            {
                // Cleared here as well, because an exception can arrive before any case resets the
                // spinner.
                IsRefreshing = false;
                Logger.LogException(ex, "OnNavigatedTo", typeof(DialogSFPickerViewModel).ToString());
            }
        }

        /// <summary>
        /// Uses Akavache's GetAndFetchLatest on the LocalMachine cache under the key "Timezones". A
        /// cached list, if one exists, goes to the subscriber first. The server is called when
        /// there is no entry or when the validator reports the entry as stale, and the fetched list
        /// is stored back in the cache. The subscriber can therefore run twice, first with cached
        /// data and then with fresh data, and each run rebuilds ListItems and reapplies the
        /// preselection.
        /// </summary>
        private void GetTimezones(string selectedTimeZone = "", bool force = false)
        {
            try
            {
                BlobCache.LocalMachine.GetAndFetchLatest("Timezones", // Key name
                            () => GetTimezonesFromServer(),  // If none is found, how we fetch
                            offset =>
                            {
                                // offset is when the cached entry was created. An entry created 26
                                // hours ago gives 26h elapsed, which exceeds 24h, so the server is
                                // asked again. An entry created 3 hours ago is used alone unless
                                // force is true. The only call in this class passes no force, so
                                // age alone decides.
                                TimeSpan elapsed = DateTimeOffset.Now - offset;
                                return force || elapsed > new TimeSpan(24, 0, 0);
                            }) // Optional validator
                        .Subscribe(timezones =>
                        {
                            // A null result becomes an empty collection, so the view and the
                            // lookup below get a list object in either branch.
                            if (timezones != null)
                            {
                                // The received list is copied into a new ObservableCollection for
                                // binding.
                                ListItems = new ObservableCollection<ListItem>(timezones);
                            }
                            else
                            {
                                ListItems = new ObservableCollection<ListItem>();
                            }

                            try
                            {
                                // An empty value means the caller asked for no preselection, so
                                // the lookup is skipped.
                                if (selectedTimeZone != string.Empty)
                                {
                                    //Find the default selection from the stored item settings
                                    var item = ListItems?.FirstOrDefault(x => x.DisplayName == selectedTimeZone.ToString());
                                    // Matching is by DisplayName, as in the country lookup. With
                                    // no match the previous selection stays, which on a second
                                    // delivery is the item picked from the cached list.
                                    if (item != null)
                                    {
                                        SelectedListItem = item;
                                        SelectedListItemIndex = ListItems.IndexOf(item);
                                    }
                                }
                            }
                            catch
                            { }

                            // Cleared on every delivery, so the spinner stops at the first one,
                            // which is the cached list when one exists.
                            IsRefreshing = false;

                        }, err =>
                        {
                            // Reached when the cache read or GetTimezonesFromServer fails,
                            // including the NoInternetException thrown there. The spinner is
                            // stopped, the error goes to HandleError, and ListItems keeps whatever
                            // it already held.
                            IsRefreshing = false;
                            HandleError(err, "GetTimezones", typeof(DialogSFPickerViewModel).ToString());
                        });
            }
            catch (Exception ex)
            {
                // Covers only failures while setting up the subscription. Later failures come
                // through the error callback above instead.
                IsRefreshing = false;
                Logger.LogException(ex, "GetTimezones", typeof(DialogSFPickerViewModel).ToString());
            }
        }

        /// <summary>
        /// Within this class it is called only as the cache's fetch function. It throws
        /// NoInternetException whenever NetworkAccess is anything other than full internet, which
        /// includes constrained or local-only access, and in that case the request is never sent.
        /// Each API item becomes a ListItem whose ExtraInfo carries the item's TimeZone value
        /// beside its Id and DisplayName.
        /// </summary>
        public async System.Threading.Tasks.Task<List<ListItem>> GetTimezonesFromServer()
        {
            // Logged on every server call, so the log shows each time the cache was empty, stale
            // or forced.
            FenvoVex.Common.Utils.Logger.LogEvent($"Calling API to get Timezones from server", "GetTimezonesFromServer", typeof(DialogSFPickerViewModel).ToString());
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet");

            // The awaited API result is projected item by item into a new list, which the cache
            // then stores and emits.
            return (await _apiService.GetTimezones()).Select(item => new ListItem { Id = item.Id, DisplayName = item.DisplayName, ExtraInfo = item.TimeZone }).ToList();

        }
        #endregion


        /// <summary>
        /// CanNavigate is cleared before the await and restored in finally, so taps during
        /// GoBackAsync are ignored and a failed navigation still re-enables both buttons. As an
        /// async void handler it cannot hand exceptions to the command, so failures are logged
        /// here.
        /// </summary>
        private async void ExecuteOkCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The result carries "selectedPickerItem", which may be null when nothing was
                    // chosen, and "pickerType", so the caller can tell which list the answer came
                    // from.
                    var navigationParams = new NavigationParameters();
                    navigationParams.Add("selectedPickerItem", SelectedListItem);
                    navigationParams.Add("pickerType", PickerType);

                    await NavigationService.GoBackAsync(navigationParams);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteOkCommand", typeof(DialogSFPickerViewModel).ToString());
                }
                finally
                {
                    // Runs after success or failure; otherwise a thrown navigation would leave
                    // both buttons ignored for good.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Shares the CanNavigate guard with the OK handler, so the two buttons cannot start
        /// overlapping navigations.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Goes back with no parameters, so no "selectedPickerItem" or "pickerType"
                    // reaches the opening page.
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteCancelCommand", typeof(DialogSFPickerViewModel).ToString());
                }
                finally
                {
                    // Restored even when GoBackAsync throws, matching the OK handler.
                    CanNavigate = true;
                }
            }
        }



    }
}
