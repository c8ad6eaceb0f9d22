using System;
using System.Collections.Generic;
using System.Windows.Input;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using Microsoft.Maui.Controls;

namespace FenvoVex.ViewModels;

/// <summary>
/// Confirms a completed hub ownership transfer, naming the new owner, and hands the hub back to the
/// previous screen on close.
/// </summary>
public class TransferOwnershipSuccessViewModel : BaseViewModel
{
	private Hub _hub;
	private ICommand _closeCommand;
	private string _detailedMessage;

	#region Constructor

	/// <inheritdoc />
	public TransferOwnershipSuccessViewModel(INavigationService navigationService, IPopupService popupService) : base(
		navigationService, popupService)
	{
		CloseCommand = new Command(ExecuteCloseCommand);
	}


	#endregion

	#region Properties

	/// <summary>
	/// The property for the ICommand used by the close button
	/// </summary>
	public ICommand CloseCommand
	{
		get => _closeCommand;
		set
		{
			if (Equals(_closeCommand, value)) return;
			_closeCommand = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// The detailed message
	/// </summary>
	public string DetailedMessage
	{
		get => _detailedMessage;
		set
		{
			// Ordinal comparison so only an exact text change raises a property change
			// notification.
			if (string.Equals(_detailedMessage, value, StringComparison.Ordinal)) return;
			_detailedMessage = value;
			OnPropertyChanged();
		}
	}

	#endregion


	#region Public Methods

	public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
	{
		base.ApplyQueryAttributes(parameters);

		try
		{
			// This view model expects to only be navigated to with a hub
			if (parameters.ContainsKey("selectedHub"))
			{
				// Read as "selectedHub" here but passed back as "SelectedHub" on close; keys are
				// case-sensitive in a default dictionary, so both screens must agree on each
				// spelling.
				_hub = parameters.GetValue<Hub>("selectedHub");
			}

			if (parameters.ContainsKey("userName"))
			{
				// The user name fills the placeholder in the localized template; without
				// "userName" the message stays null.
				DetailedMessage = string.Format(LanguageResources.TransferOwnershipCompleteDetail, parameters.GetValue<string>("userName"));
			}
		}
		catch (Exception ex)
		{
			// A missing key or wrong value type is logged rather than thrown, leaving the screen
			// without a hub or message.
			Logger.LogException(ex, this);
		}
		finally
		{
			// Clear paramer payload, because we don't need it anymore
			parameters.Clear();
		}
	}

	#endregion


	#region Private Methods

	/// <summary>
	/// Method called when the close button is clicked. Navigates back to the previous page, passing the selected hub.
	/// </summary>
	private async void ExecuteCloseCommand(object obj)
	{
		// The hub may be null here if it never arrived, so the log uses a null-conditional read.
		Logger.LogEvent("User has pressed the close button. Hub Id: " + _hub?.HubId, this);

		if (CanNavigate)
		{
			// Blocks repeated taps from starting a second navigation while one is awaited.
			CanNavigate = false;

			try
			{

				var param = new Dictionary<string, object>
				{
					{ "SelectedHub", _hub }
				};

				Logger.LogEvent("Navigating back from TransferOwnershipSuccessViewModel", this);
				await NavigationService.GoBackAsync(param);
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, this);
			}
			finally
			{
				// Re-enabled even after a failed navigation so the button is not left dead.
				CanNavigate = true;
			}
		}
	}

	#endregion
}
