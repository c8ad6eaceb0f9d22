using System.Collections.ObjectModel;
using System.Windows.Input;
using Akavache;
using FenvoVex.Common.Util;
using FenvoVex.Services.Interfaces;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Networking;

namespace FenvoVex.ViewModels
{
	/// <summary>
	/// Lists partners from the local Akavache cache and refreshes them from the server, then
	/// navigates to a chosen partner's detail page.
	/// </summary>
	public class PartnersPageViewModel : BaseViewModel
	{
		private readonly IAPIService _apiService;
		private ICommand partnerSelectedCommand;
		private ObservableCollection<Model.Partner> partners;
		private Model.Partner selectedPartner;
		private bool hasNoPartners;

		public PartnersPageViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService) : base(navigationService, popupService)
		{
			_apiService = apiService;

			PartnerSelectedCommand = new Command(ExecutePartnerSelectedCommand);
		}

		public ICommand PartnerSelectedCommand
		{
			get => partnerSelectedCommand;
			set
			{
				if (Equals(partnerSelectedCommand, value))
					return;

				partnerSelectedCommand = value;
				OnPropertyChanged(nameof(PartnerSelectedCommand));
			}
		}

		public ObservableCollection<Model.Partner> Partners
		{
			get => partners;
			set
			{
				if (Equals(partners, value))
					return;

				partners = value;
				OnPropertyChanged(nameof(Partners));
			}
		}

		public Model.Partner SelectedPartner
		{
			get => selectedPartner;
			set
			{
				if (Equals(selectedPartner, value))
					return;

				selectedPartner = value;
				OnPropertyChanged(nameof(SelectedPartner));
			}
		}

		public bool HasNoPartners
		{
			get => hasNoPartners;
			set
			{
				if (hasNoPartners == value)
					return;

				hasNoPartners = value;
				OnPropertyChanged(nameof(HasNoPartners));
			}
		}

		/// <summary>
		/// Partners load only when the query carries a "loadPartners" key, and the parameters are
		/// cleared afterwards so the same query is not applied twice.
		/// </summary>
		public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
		{
			base.ApplyQueryAttributes(parameters);

			try
			{
				if (parameters.ContainsKey("loadPartners"))
				{
					GetPartners();
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
			}
			finally
			{
				parameters.Clear();
			}
		}


		/// <summary>
		/// Throws NoInternetException when offline, so the cache fetch reports an error instead of
		/// an empty list.
		/// </summary>
		public async Task<List<Model.Partner>> GetPartnersFromServer()
		{
			Logger.LogEvent("Executing ");

			//Throw exception if no internet
			if (Connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				throw new NoInternetException("No internet connection - cant get partners from server");
			}

			Logger.LogEvent("Calling API to get partners from server");
			var partners = await _apiService.GetPartners();
			Logger.LogEvent($"Returned from Api successfully");
			return partners;
		}


		/// <summary>
		/// The cache may call back twice, first with the cached list and then with the server list;
		/// each result rebuilds the display.
		/// </summary>
		private void GetPartners(bool force = false)
		{
			Logger.LogEvent("Executing ");

			try
			{
				//Load from Akavache - retrieves the list of partners from Akavache and in the background gets the latest partners from the server
				BlobCache.LocalMachine.GetAndFetchLatest("Partners", () => GetPartnersFromServer(),
					offset =>
					(
						DateTimeOffset.Now - offset > new TimeSpan(days: 0, hours: 0, minutes: 0, seconds: 1))
						||
						force // Expire after one 1sec
					).Subscribe(
						(partners) =>
						{
							// A null result shows the empty state rather than throwing.
							UpdateDisplay(partners);
							Logger.LogEvent($"Successfully received partners. Number of Partners: {partners?.Count}");
						},
						ex =>
						{
							//Uh, oh! Maybe don't have a cache, maybe it's corrupted? - update the display to have no partners and handle the error
							UpdateDisplay(null);
							// On any cache or server failure the list is emptied first, so stale
							// partners are not left on screen beside the error.
							HandleError(ex, nameof(GetPartners), nameof(PartnersPageViewModel));
						}
					);
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
			}
		}

		private void UpdateDisplay(List<Model.Partner> partners)
		{
			Logger.LogEvent("Executing UpdateDisplay");

			try
			{
				if (partners != null)
				{
					//Update bindable list of partners on UI
					HasNoPartners = false;
					// The list is replaced rather than edited in place, so the binding sees a
					// single change, sorted by DisplayName.
					Partners = new ObservableCollection<Model.Partner>(partners.OrderBy(p => p.DisplayName));
				}
				else
				{
					//If no partners received update the UI to state that no partners have been found
					Partners = new ObservableCollection<Model.Partner>();
					// Partners is set before HasNoPartners, so the empty message appears only once
					// the list is already empty.
					HasNoPartners = true;
				}

				Logger.LogEvent($"Successfully updated the display. Number of Partners: {Partners.Count}");
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
			}
		}

		/// <summary>
		/// CanNavigate blocks repeat taps while a navigation is in progress and is restored in
		/// finally even if navigation throws.
		/// </summary>
		private async void ExecutePartnerSelectedCommand(object obj)
		{
			if (CanNavigate)
			{
				CanNavigate = false;
				try
				{
					//Navigate to the partner in detail - pass the selectedpartner type as parameter to the navigation object
					SelectedPartner = obj as Model.Partner;
					Logger.LogEvent($"User has selected a partner. Selected Partner: {SelectedPartner?.DisplayName}");
					Dictionary<string, object> param = new Dictionary<string, object>
				{
					{"partner", SelectedPartner}
				};
					await NavigationService.NavigateAsync("PartnersDetailPage", param, true);
				}
				catch (Exception e)
				{
					Logger.LogException(e);
				}
				finally
				{
					CanNavigate = true;
				}
			}
		}
	}
}
