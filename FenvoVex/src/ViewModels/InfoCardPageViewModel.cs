/*
 * Drives a pager of info cards that another page supplies through the "cardsList" navigation
 * parameter. The current card is tracked in Position, starting at 0. Next advances one card at a
 * time and closes the page after the last card. Skip closes the page at once, and Link navigates
 * to an address relative to the parent route. The Next, Skip and Link commands share the
 * CanNavigate flag, which blocks a second navigation until the first finishes.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using static FenvoVex.Common.Constants.MessengerTypes;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services;
using FenvoVex.Services.Interfaces;

namespace FenvoVex.ViewModels;

public class InfoCardPageViewModel : BaseViewModel
{
    /// <summary>
    /// Starts empty so that Count and the Position checks work before any cards arrive.
    /// </summary>
    private ObservableCollection<InfoCard> _infoCards;
	private ICommand _nextCommand;
	private ICommand _skipCommand;
	private ICommand _linkCommand;
	private ICommand _positionSelectedCommand;
	private string _nextText;
	/// <summary>
	/// Zero-based index of the visible card, valid from 0 to InfoCards.Count - 1.
	/// </summary>
	private int _position;
	private bool _skipButtonVisible;
	
	public InfoCardPageViewModel(INavigationService navigationService, IPopupService popupService) : base(navigationService, popupService)
	{
		NextCommand = new Command(ExecuteNextCommand);
		SkipCommand = new Command(ExecuteSkipCommand);
		LinkCommand = new Command(ExecuteLinkCommand);
		PositionSelectedCommand = new Command(ExecutePositionSelectedCommand);
		_infoCards = new ObservableCollection<InfoCard>();
	}
	
	#region Commands

	public ICommand NextCommand
	{
		get => _nextCommand;
		set
		{
			if (Equals(_nextCommand, value))
				return;
			_nextCommand = value;
			OnPropertyChanged(nameof(NextCommand));
		}
	}
	
	public ICommand SkipCommand
	{
		get => _skipCommand;
		set
		{
			if (Equals(_skipCommand, value))
				return;
			_skipCommand = value;
			OnPropertyChanged(nameof(SkipCommand));
		}
	}
	
	public ICommand LinkCommand
	{
		get => _linkCommand;
		set
		{
			if (Equals(_linkCommand, value))
				return;
			_linkCommand = value;
			OnPropertyChanged(nameof(LinkCommand));
		}
	}
	
	public ICommand PositionSelectedCommand
	{
		get => _positionSelectedCommand;
		set
		{
			if (Equals(_positionSelectedCommand, value))
				return;
			_positionSelectedCommand = value;
			OnPropertyChanged(nameof(PositionSelectedCommand));
		}
	}

	#endregion Commands

	#region Properties

	// The text displayed on the next button.
	public string NextText
	{
		get => _nextText;
		set
		{
			if (string.Equals(_nextText, value, StringComparison.Ordinal))
				return;
			_nextText = value;
			OnPropertyChanged(nameof(NextText));
		} 
	}
	
	public int Position
	{
		get => _position;
		set
		{
			if (_position == value)
				return;
			_position = value;
			OnPropertyChanged(nameof(Position));
		}
	}
	
	public bool SkipButtonVisible
	{
		get => _skipButtonVisible;
		set
		{
			if (_skipButtonVisible == value)
				return;
			_skipButtonVisible = value;
			OnPropertyChanged(nameof(SkipButtonVisible));
		}
	}
	
	public ObservableCollection<InfoCard> InfoCards
	{
		get => _infoCards;
		set
		{
			if (Equals(_infoCards, value))
				return;
			// SetProperty raises the change notification. The Equals check before it compares the
			// collection instances, not their contents.
			SetProperty(ref _infoCards, value);
		}
	}

	#endregion Properties

	#region Public Methods

    /// <summary>
    /// Replaces the card list with a new collection and returns to the first card. With one card
    /// the Skip button is hidden and the button reads Done; with several the button reads Next.
    /// </summary>
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);
        try
        {
            if (parameters.ContainsKey("cardsList"))
            {
                var result = parameters.GetValue<List<InfoCard>>("cardsList");
                InfoCards = new ObservableCollection<InfoCard>(result);
                Position = 0;

                SkipButtonVisible = InfoCards.Count > 1;
                NextText = InfoCards.Count > 1 ? LanguageResources.NextUppercase : LanguageResources.DoneUppercase;
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
        finally
        {
            // The parameter dictionary is cleared whether or not loading succeeded or threw.
            parameters.Clear();
        }
    }
	#endregion Public Methods
	
	#region Command Methods

	/// <summary>
	/// Moves to the next card, or closes the page when the current card is the last. With 3 cards,
	/// positions 0 and 1 step forward, and position 2 closes. An empty list also closes, because 0
	/// &lt; -1 is false.
	/// </summary>
	private void ExecuteNextCommand(object obj)
	{
		Logger.LogEvent($"User has pressed the next button. Current Position: {Position}");

        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // The guard is released right after a step forward. On the close path it stays
                // taken until CloseCardPopup finishes.
                if (Position < _infoCards.Count - 1)
                {
                    Position += 1;
                    CanNavigate = true;
                }
                else
                {	
                    // CloseCardPopup releases the guard once the back navigation finishes.
                    CloseCardPopup();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                CanNavigate = true;
            }
        }
    }
	
	/// <summary>
	/// Closes the page from any card. It takes the same CanNavigate guard as Next, so a Skip tap
	/// during a close is ignored.
	/// </summary>
	private void ExecuteSkipCommand(object obj)
	{
		Logger.LogEvent($"User has pressed the skip button. Current Position: {Position}");
		
		if (CanNavigate)
		{
			CanNavigate = false;
			try
			{
				CloseCardPopup();
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
				CanNavigate = true;
			}
		}
	}
	
	/// <summary>
	/// The command parameter is turned into a string and used as a relative route. A null or empty
	/// parameter does nothing but still releases the guard in the finally block.
	/// </summary>
	private async void ExecuteLinkCommand(object obj)
	{
		if(CanNavigate)
		{
			CanNavigate = false;
			try
			{
				string destinationAddress = obj?.ToString();

				if (!string.IsNullOrEmpty(destinationAddress))
				{
					Logger.LogEvent("User has pressed the link button. Address: " + destinationAddress);
					// The "../" prefix makes the target route relative to the parent of this page.
					await NavigationService.NavigateAsync("../" + destinationAddress);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
			}
			finally
			{
				CanNavigate = true;
			}
		}
	}
	
	/// <summary>
	/// Goes back and only then releases the CanNavigate guard that its callers took. Because this
	/// method is async void, callers return before the navigation completes, and its errors are
	/// logged here.
	/// </summary>
	private async void CloseCardPopup()
	{
		try
		{
			Logger.LogEvent("Navigating back from InfoCardPageViewModel");
			await NavigationService.GoBackAsync();
		}
		catch (Exception ex)
		{
			Logger.LogException(ex);
		}
		finally
		{
			CanNavigate = true;
		}
	}
	
	/// <summary>
	/// Refreshes the button state after the pager reports a new Position.
	/// </summary>
	private void ExecutePositionSelectedCommand(object obj)
	{
		Logger.LogEvent($"User has pressed the position selected button. Position: {Position}");
		
		try
		{
			// With 3 cards, Position 2 gives 2 < 2, which is false, so the button reads Done and
			// Skip is hidden. Positions 0 and 1 give Next with Skip shown.
			NextText = Position < InfoCards.Count - 1 ? LanguageResources.NextUppercase : LanguageResources.DoneUppercase;
			SkipButtonVisible = Position < InfoCards.Count - 1;
		}
		catch (Exception ex)
		{
			Logger.LogException(ex);
		}
	}

	#endregion Command Methods
}
