using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using Microsoft.Maui.Controls;

namespace FenvoVex.ViewModels.Dialogs;

/// <summary>
/// Backing viewmodel for DialogCountryPicker.cs
/// </summary>
public class DialogCountryPickerViewModel : ObservableObject
{
    /// <summary>
    /// Only OKCommand exists, so there is no cancel path. The popup always closes with the current
    /// SelectedListItem.
    /// </summary>
    public DialogCountryPickerViewModel()
    {
        OKCommand = new Command(ExecuteOkCommand);
    }

    /// <summary>
    /// The method to run when the popup has completed.
    /// </summary>
    public Func<CountryListItem, Task> ClosePopupAction;

    private ObservableCollection<CountryListItem> listItems;
    private CountryListItem selectedListItem;
    private ICommand okCommand;
    private eSelectCountryMode mode;
    private bool isRefreshing;
    
    /// <summary>
    /// The list of children objects the popup will display
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local", Justification = "Bound in the view")]
    public ObservableCollection<CountryListItem> ListItems
    {
        get => listItems;
        set
        {
            if(Equals(listItems, value))
                return;
            listItems = value;
            OnPropertyChanged(nameof(ListItems));
        }
    }

    /// <summary>
    /// The currently selected item in the list items
    /// </summary>
    public CountryListItem SelectedListItem
    {
        get => selectedListItem;
        set
        {
            if(Equals(selectedListItem, value))
                return;
            selectedListItem = value;
            OnPropertyChanged(nameof(SelectedListItem));
        }
    }
    
    /// <summary>
    /// Command to run when the OK button is tapped.
    /// </summary>
    public ICommand OKCommand
    {
        get => okCommand;
        private set
        {
            if(Equals(okCommand, value))
                return;
            okCommand = value;
            OnPropertyChanged(nameof(OKCommand));
        }
    }

    /// <summary>
    /// This property controls the intended behavior of this popup.
    /// Depending on the mode given by the calling viewmodel, this 
    /// popup will either return a culture code for country or language.
    /// </summary>
    public eSelectCountryMode Mode
    {
        get => mode;
        set
        {
            if(mode == value)
                return;
            mode = value;
            OnPropertyChanged(nameof(Mode));
        }
    }

    /// <summary>
    /// Indicates whether the list is refreshing.
    /// </summary>
    [SuppressMessage("ReSharper", "PropertyCanBeMadeInitOnly.Global", Justification = "We should allow the setter")]
    public bool IsRefreshing
    {
        get => isRefreshing;
        set
        {
            if(isRefreshing == value)
                return;
            isRefreshing = value;
            OnPropertyChanged(nameof(IsRefreshing));
        }
    }

    /// <summary>
    /// If nothing was selected, SelectedListItem is null and the caller receives null. If
    /// ClosePopupAction is unset, awaiting the null task throws inside an async void method.
    /// </summary>
    async void ExecuteOkCommand(object obj)
    {
        Logger.LogEvent("User pressed the Ok button.");

        await ClosePopupAction?.Invoke(SelectedListItem);
    }
}
