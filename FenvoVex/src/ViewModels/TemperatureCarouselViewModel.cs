using System.Collections.ObjectModel;
using System.Windows.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Services.Interfaces;
using Syncfusion.Maui.Carousel;
using IPopupService = FenvoVex.Services.Interfaces.IPopupService;

namespace FenvoVex.ViewModels;

/// <summary>
/// Shared part of the boost and away settings screens: a carousel of whole degrees from MinValue to
/// MaxValue, the selected temperature, and the background colours that follow it.
/// </summary>
public abstract class TemperatureCarouselViewModel : BaseViewModel
{
    private ObservableCollection<SfCarouselItem> _collectionOfItems = new();
    private int _selectedTemperatureIndex;
    private Color _backgroundColor = Color.FromArgb("#FF2F3F51");
    private Color _startColor = Color.FromArgb("#004B137F");
    private Color _endColor = Color.FromArgb("#FF4B137F");

    protected TemperatureCarouselViewModel(INavigationService navigationService, IPopupService popupService)
        : base(navigationService, popupService)
    {
        TemperatureChangedCommand = new Command(index => SelectTemperatureAt(Convert.ToInt32(index)));
        CancelCommand = new Command(async () => await NavigationService.GoBackAsync());
    }

    public ObservableCollection<SfCarouselItem> CollectionOfItems
    {
        get => _collectionOfItems;
        set => SetProperty(ref _collectionOfItems, value);
    }

    /// <summary>Index of the selected temperature in the carousel (0 = MinValue).</summary>
    public int SelectedTemperatureIndex
    {
        get => _selectedTemperatureIndex;
        set
        {
            if (SetProperty(ref _selectedTemperatureIndex, value))
            {
                OnPropertyChanged(nameof(SelectedTemperature));
                UpdateColours();
            }
        }
    }

    public short MinValue { get; private set; } = 7;

    public short MaxValue { get; private set; } = 30;

    /// <summary>The temperature at the selected carousel position.</summary>
    public short SelectedTemperature => (short)(MinValue + SelectedTemperatureIndex);

    public Color BackgroundColor
    {
        get => _backgroundColor;
        set => SetProperty(ref _backgroundColor, value);
    }

    public Color StartColor
    {
        get => _startColor;
        set => SetProperty(ref _startColor, value);
    }

    public Color EndColor
    {
        get => _endColor;
        set => SetProperty(ref _endColor, value);
    }

    /// <summary>The carousel reports its new index (as text) here.</summary>
    public ICommand TemperatureChangedCommand { get; }

    public ICommand CancelCommand { get; }

    /// <summary>
    /// Reads minValue, maxValue and selectedTemp, builds one carousel item per degree and selects
    /// the given temperature (clamped to the range).
    /// </summary>
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);
        if (parameters.Count == 0)
        {
            return;
        }

        if (parameters.ContainsKey("minValue"))
        {
            MinValue = parameters.GetValue<short>("minValue");
        }

        if (parameters.ContainsKey("maxValue"))
        {
            MaxValue = parameters.GetValue<short>("maxValue");
        }

        var items = new ObservableCollection<SfCarouselItem>();
        for (var degree = MinValue; degree <= MaxValue; degree++)
        {
            items.Add(new SfCarouselItem
            {
                ItemContent = new Label
                {
                    Text = $"{degree}",
                    FontSize = 85,
                    TextColor = Colors.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                }
            });
        }

        CollectionOfItems = items;

        var selected = parameters.ContainsKey("selectedTemp") ? parameters.GetValue<short>("selectedTemp") : MinValue;
        SelectTemperatureAt(Math.Clamp(selected, MinValue, MaxValue) - MinValue);
    }

    private void SelectTemperatureAt(int index)
    {
        SelectedTemperatureIndex = Math.Clamp(index, 0, MaxValue - MinValue);
    }

    private void UpdateColours()
    {
        var colourIndex = Math.Clamp(SelectedTemperature - 7, 0, Constants.TemperatureColourList.Count - 1);
        BackgroundColor = Color.FromArgb(Constants.TemperatureColourList[colourIndex]);
    }
}
