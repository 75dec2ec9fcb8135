/*
 * Drives the "where" step of a booking: two DataEntry fields whose hints, icons and commands the
 * constructor picks per BookingMode, Google Places autocomplete for typed addresses, and dropdowns
 * of durations, rental stations or car-pooling stops. A tapped suggestion or dropdown item is
 * turned into coordinates by ConfirmAddress and stored in Origin or Destination. Subscriptions
 * made in Appearing rebuild MapUrl whenever either coordinate changes. CurrentViaggio is the trip
 * shared across booking steps: Appearing reloads it, or creates and saves a new one, before the
 * user can tap anything. NavigateToNextBookingStep checks the area, copies the fields into it,
 * saves it and navigates on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Melbetra.Interfaces;
using Melbetra.Models;
using Nostromo;
using Nostromo.Navigation;
using RalneTra.Models;
using ReactiveUI;
using Xamarin.Essentials;
using Acr.UserDialogs;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.Globalization;
using GoogleApi;
using GoogleApi.Entities.Maps.Geocoding.Location.Request;
using GoogleApi.Entities.Places.AutoComplete.Request;
using GoogleApi.Entities.Places.Details.Request;
using GoogleApi.Entities.Common;
using GoogleApi.Entities.Common.Enums;
using Nostromo.Interfaces;

namespace Melbetra.ViewModels
{
	/// <summary>
	/// Public properties go through RaiseAndSetIfChanged, so bound views refresh when they change.
	/// The command properties and StartPlaceId are plain auto-properties that raise no
	/// notification.
	/// </summary>
	public class BookingWherePageViewModel : BaseViewModel
	{
		#region Properties

		/// <summary>
		/// Set only in CarPooling mode, from ViaggioCarPoolingPersistence. Its Partenza and Tratte
		/// feed cityPartenza and cityArrivo, and NavigateToNextBookingStep copies its DataOra and
		/// TipoMezzo into the trip.
		/// </summary>
		private CarPooling_Viaggio viaggioCarPooling;

		public CarPooling_Viaggio ViaggioCarPooling
		{
			get => viaggioCarPooling;
			set => this.RaiseAndSetIfChanged(ref viaggioCarPooling, value);
		}
		/// <summary>
		/// Filled by UpdateViaggi. getDropdownPoolingItems then copies one of these two lists into
		/// TratteCarPooling.
		/// </summary>
		private List<string> citiesPartenza;
		public List<string> CitiesPartenza
		{
			get => citiesPartenza;
			set => this.RaiseAndSetIfChanged(ref citiesPartenza, value);
		}
		private List<string> citiesArrivo;
		public List<string> CitiesArrivo
		{
			get => citiesArrivo;
			set => this.RaiseAndSetIfChanged(ref citiesArrivo, value);
		}
		private string descrizioneTour;
		public string DescrizioneTour
		{
			get => descrizioneTour;
			set => this.RaiseAndSetIfChanged(ref descrizioneTour, value);
		}
		/// <summary>
		/// Stop names shown in the car-pooling dropdown. A tapped name reaches itemPoolingTapped as
		/// a plain string.
		/// </summary>
		private List<string> tratteCarPooling;

		public List<string> TratteCarPooling
		{
			get => tratteCarPooling;
			set => this.RaiseAndSetIfChanged(ref tratteCarPooling, value);
		}
		private bool isDropdownCarPoolingVisible;
		/// <summary>
		/// Tags stored in dropDownItemGroupSelected to record which field opened a dropdown, so a
		/// later tap fills the start field or the arrival field. Only their difference matters.
		/// </summary>
		private static readonly int PARTENZA=1;
		private static readonly int ARRIVO=2;

		public bool IsDropdownCarPoolingVisible
		{
			get => isDropdownCarPoolingVisible;
			set => this.RaiseAndSetIfChanged(ref isDropdownCarPoolingVisible, value);
		}
		/// <summary>
		/// Set from tourSelected.Provincia. NavigateToNextBookingStep passes it to IsInSameCity,
		/// which compares it with the start place's second-level administrative area.
		/// </summary>
		private string comuneTour;
		public string ComuneTour
		{
			get => comuneTour;
			set => this.RaiseAndSetIfChanged(ref comuneTour, value);
		}
		private string titleFirstPart;

		public string TitleFirstPart
		{
			get => titleFirstPart;
			set => this.RaiseAndSetIfChanged(ref titleFirstPart, value);
		}
		private string titleSecondPart;

		public string TitleSecondPart
		{
			get => titleSecondPart;
			set => this.RaiseAndSetIfChanged(ref titleSecondPart, value);
		}
		private string currentPasseggero;

		public string CurrentPasseggero
		{
			get => currentPasseggero;
			set => this.RaiseAndSetIfChanged(ref currentPasseggero, value);
		}
		/// <summary>
		/// The two input fields of the page. Each one carries its own text, hint, icons, commands
		/// and an OpenChoices flag, all set per mode in the constructor.
		/// </summary>
		private DataEntry firstEntry;

		public DataEntry FirstEntry
		{
			get => firstEntry;
			set => this.RaiseAndSetIfChanged(ref firstEntry, value);
		}
		private DataEntry secondEntry;

		public DataEntry SecondEntry
		{
			get => secondEntry;
			set => this.RaiseAndSetIfChanged(ref secondEntry, value);
		}

		/// <summary>
		/// The chosen service. In Disposizione it is the dropdown item tapped by the user; in Tour
		/// it is the tourSelected passed to the constructor. Its Desc is copied into the trip's
		/// Destinazione.
		/// </summary>
		private TipoServizi duration;

		public TipoServizi Duration
		{
			get => duration;
			set => this.RaiseAndSetIfChanged(ref duration, value);
		}
		/// <summary>
		/// Filled when a start suggestion is tapped. The Tour check in NavigateToNextBookingStep
		/// uses it, and falls back to reverse geocoding Origin when it is empty.
		/// </summary>
		public string StartPlaceId { get; set; }
		public string ArrivalPlaceId { get; set; }

		/// <summary>
		/// Appearing resets ShowArrival, ShowDuration and ShowInfoTour to false, then sets them,
		/// together with ShowNext, according to the mode.
		/// </summary>
		private bool showArrival;

		public bool ShowArrival
		{
			get => showArrival;
			set => this.RaiseAndSetIfChanged(ref showArrival, value);
		}
		private bool showDuration;

		public bool ShowDuration
		{
			get => showDuration;
			set => this.RaiseAndSetIfChanged(ref showDuration, value);
		}
		private bool showNext;
		public bool ShowNext
		{
			get => showNext;
			set => this.RaiseAndSetIfChanged(ref showNext, value);
		}

		private bool showInfoTour;

		public bool ShowInfoTour
		{
			get => showInfoTour;
			set => this.RaiseAndSetIfChanged(ref showInfoTour, value);
		}
		/// <summary>
		/// Start coordinates. They come from geocoding a typed or chosen address, from GPS, or from
		/// the stored trip. Once Appearing has subscribed, every change here calls UpdateMap.
		/// NavigateToNextBookingStep reads Origin.Latitude directly, so a null Origin there ends in
		/// its catch and the address error page.
		/// </summary>
		private GoogleApi.Entities.Common.Coordinate origin;

		public GoogleApi.Entities.Common.Coordinate Origin
		{
			get => origin;
			set => this.RaiseAndSetIfChanged(ref origin, value);
		}
		private GoogleApi.Entities.Common.Coordinate destination;

		public GoogleApi.Entities.Common.Coordinate Destination
		{
			get => destination;
			set => this.RaiseAndSetIfChanged(ref destination, value);
		}
		/// <summary>
		/// In Disposizione, filled from GetDisposizioniPerAzienda. In CarRental, filled from
		/// GetRentalStationPerAzienda each time a field gains focus.
		/// </summary>
		private List<TipoServizi> dropDownMenuItems;

		public List<TipoServizi> DropDownMenuItems
		{
			get => dropDownMenuItems;
			set => this.RaiseAndSetIfChanged(ref dropDownMenuItems, value);
		}
		/// <summary>
		/// Starts as the bare "/Map" address. UpdateMap later replaces it with one that carries a
		/// query string.
		/// </summary>
		private string mapUrl;

		public string MapUrl
		{
			get => mapUrl;
			set => this.RaiseAndSetIfChanged(ref mapUrl, value);
		}
		/// <summary>
		/// Stays 0 until a car-rental or car-pooling field gains focus. While it is 0, neither
		/// branch of itemTapped (outside Disposizione) nor itemPoolingTapped does anything.
		/// </summary>
		private int dropDownItemGroupSelected;

		#endregion

		#region Commands

		public ICommand BackCommand { get; set; }
		public ICommand NavigateNextCommand { get; set; }
		public ICommand ListaPasseggeriCommand { get; set; }
		public ICommand CleanStartAddress { get; set; }
		public ICommand CleanArrivalAddress { get; set; }
		public ICommand StartAddressEntryFocusedCommand { get; set; }
		public ICommand StartAddressEntryTextChangedCommand { get; set; }
		public ICommand StartAddressEntryUnfocusedCommand { get; set; }
		public ICommand ArrivalAddressEntryFocusedCommand { get; set; }
		public ICommand ArrivalAddressEntryTextChangedCommand { get; set; }
		public ICommand ArrivalAddressEntryUnfocusedCommand { get; set; }
		public bool PreventStartSuggestionFromViewModel { get; set; }
		public bool PreventArrivalSuggestionFromViewModel { get; set; }
		public ICommand TempoFocusedCommand { get; set; }
		public ICommand StartAddressSuggestionsItemTappedCommand { get; set; }
		public ICommand ArrivalAddressSuggestionsItemTappedCommand { get; set; }
		public ICommand StartCarRentalAddressFocusedCommand { get; set; }
		public ICommand ArrivalCarRentalAddressFocusedCommand { get; set; }

		public ICommand StartCarPoolingAddressFocusedCommand { get; set; }
		public ICommand ArrivalCarPoolingAddressFocusedCommand { get; set; }
		public ICommand OkButtonClickedCommand { get; set; }
		public ICommand AnnullaButtonClickedCommand { get; set; }
		public ICommand DropDownItemTappedCommand { get; set; }

		#endregion

		/// <summary>
		/// One list serves both the start and the arrival autocomplete. The two visibility flags
		/// decide where it is shown, and a tap on either list clears it.
		/// </summary>
		public IEnumerable<MelbetraSuggestion> Suggestions
		{
			get => suggestions;
			set => this.RaiseAndSetIfChanged(ref suggestions, value);
		}

		/// <summary>
		/// Public field set by the constructor. Appearing can change it to match the flags of the
		/// stored trip.
		/// </summary>
		public BookingMode BookingMode;
		/// <summary>
		/// Read in the constructor and read again in Appearing. Appearing creates a new trip when
		/// none is stored. The tap handlers write NazionePickup, NazioneDropOff, Partenza or
		/// Destinazione into it, so they rely on it being non-null.
		/// </summary>
		private ViaggiModel CurrentViaggio;
		private IEnumerable<MelbetraSuggestion> suggestions;
		private bool EditMode;
		/// <summary>
		/// gpsToken holds the three-second location retry. tokenorigin and tokendest hold the
		/// Origin and Destination subscriptions. Disappearing disposes all five tokens.
		/// </summary>
		private IDisposable gpsToken;
		IDisposable tokenorigin;
		IDisposable tokendest;
		private IDisposable tokenstartaddress;
		private IDisposable tokenarrivaladdress;

		private bool isArrivalAddressSuggestionsListVisible;

		public bool IsArrivalAddressSuggestionsListVisible
		{
			get => isArrivalAddressSuggestionsListVisible;
			set => this.RaiseAndSetIfChanged(ref isArrivalAddressSuggestionsListVisible, value);
		}
		private bool isStartAddressSuggestionsListVisible;

		public bool IsStartAddressSuggestionsListVisible
		{
			get => isStartAddressSuggestionsListVisible;
			set => this.RaiseAndSetIfChanged(ref isStartAddressSuggestionsListVisible, value);
		}
		private bool isDropdownContainerVisible;

		public bool IsDropdownContainerVisible
		{
			get => isDropdownContainerVisible;
			set => this.RaiseAndSetIfChanged(ref isDropdownContainerVisible, value);
		}
		private bool isDropdownBackgroundLayerVisible;

		public bool IsDropdownBackgroundLayerVisible
		{
			get => isDropdownBackgroundLayerVisible;
			set => this.RaiseAndSetIfChanged(ref isDropdownBackgroundLayerVisible, value);
		}
		private bool isAdmin;
		/// <summary>
		/// True while the first-visit GPS lookup in Appearing is running. It blocks a second lookup
		/// from starting.
		/// </summary>
		private bool preventPermissionRequest;

		/// <summary>
		/// Builds every command first, then lets the mode switch attach the right ones to
		/// FirstEntry and SecondEntry. tourSelected is read only in Tour mode, where it must not be
		/// null. The stored user is read and must not be null.
		/// </summary>
		public BookingWherePageViewModel(BookingMode bookingMode, bool editMode = false , TipoServizi tourSelected = null, bool isAdmin = false)
		{
			FirstEntry = new DataEntry();
			SecondEntry = new DataEntry();
			EditMode = editMode;
			this.isAdmin = isAdmin;

			// These titles only remain for a mode that falls into the switch's default branch;
			// every listed mode sets its own titles below.
			TitleFirstPart = Catalog.GetValue(bookingMode == Interfaces.BookingMode.Transfer ? "TransferTitleFirstPart" : "DisposizioneTitleFirstPart");
			TitleSecondPart = Catalog.GetValue(bookingMode == Interfaces.BookingMode.Transfer ? "TransferTitleSecondPart" : "DisposizioneTitleSecondPart");
			ListaPasseggeriCommand = ReactiveCommand.CreateFromTask(() => OpenPopUpPasseggeri());
			Registration user = UserPersistence.GetStoredUser();
			// Assigned to the backing field, so no change notification is raised during
			// construction.
			currentPasseggero = user.name+" "+user.surname;
			BackCommand = ReactiveCommand.CreateFromTask(async () => { await Navigator.PopAsync(); });
			BookingMode = bookingMode;
			DropDownMenuItems = new List<TipoServizi>();
			NavigateNextCommand = ReactiveCommand.CreateFromTask(() => NavigateToNextBookingStep());
			// The command accepts a string parameter but does not read it. It just empties the
			// entry text.
			CleanStartAddress = ReactiveCommand.Create<string>(() => FirstEntry.Text = string.Empty);
			CleanArrivalAddress = ReactiveCommand.Create<string>(() => SecondEntry.Text = string.Empty);
			StartAddressEntryFocusedCommand = ReactiveCommand.Create(() =>
			{
				IsArrivalAddressSuggestionsListVisible = false;
				IsStartAddressSuggestionsListVisible = true;
			});
			// Both the start and the arrival text-change commands call GetPlacesSuggestions and
			// write the same Suggestions list. Which list is visible comes from the focus
			// commands.
			StartAddressEntryTextChangedCommand = ReactiveCommand.CreateFromTask<string>(
				async searchText =>
				{
					await GetPlacesSuggestions(searchText);
				});
			StartAddressEntryUnfocusedCommand = ReactiveCommand.Create(() => IsStartAddressSuggestionsListVisible = false);
			ArrivalAddressEntryFocusedCommand = ReactiveCommand.Create(() =>
			{
				IsArrivalAddressSuggestionsListVisible = true;
				IsStartAddressSuggestionsListVisible = false;
			});
			ArrivalAddressEntryTextChangedCommand = ReactiveCommand.CreateFromTask<string>(
				async searchText =>
				{
					await GetPlacesSuggestions(searchText);
				});
			ArrivalAddressEntryUnfocusedCommand = ReactiveCommand.Create(() => IsArrivalAddressSuggestionsListVisible = false);
			TempoFocusedCommand = ReactiveCommand.Create(() => openDisposizioniSuggestions());
			AnnullaButtonClickedCommand = ReactiveCommand.Create(() => closeDisposizioniSuggestions());
			// The dropdown is closed first. Only Disposizione goes straight on to the next step;
			// in every other mode OK just closes the dropdown. The CarPooling case in the switch
			// replaces this command.
			OkButtonClickedCommand = ReactiveCommand.Create(async () =>
			{
				closeDisposizioniSuggestions();
				if (BookingMode == BookingMode.Disposizione)
				{
					await NavigateToNextBookingStep();
				}
			});
			// Takes a TipoServizi. CarPooling replaces it with a version that takes a string,
			// because its dropdown holds stop names instead.
			DropDownItemTappedCommand = ReactiveCommand.CreateFromTask<TipoServizi>(async (TipoServizi s) =>
			{
				await itemTapped(s);
			});
			StartAddressSuggestionsItemTappedCommand = ReactiveCommand.CreateFromTask<MelbetraSuggestion>(async (MelbetraSuggestion item) =>
			{
				await StartAddressSuggestionItemTapped(item);
			});
			ArrivalAddressSuggestionsItemTappedCommand = ReactiveCommand.CreateFromTask<MelbetraSuggestion>(async (MelbetraSuggestion item) =>
			{
				await ArrivalAddressSuggestionItemTapped(item);
			});
			// The group is set before the station list is awaited, so a tap after the dropdown
			// opens fills the field that was focused.
			StartCarRentalAddressFocusedCommand = ReactiveCommand.CreateFromTask(async () =>
			{
				dropDownItemGroupSelected = PARTENZA;
				await getDropdownRentalItems(PARTENZA);
				openDisposizioniSuggestions();
			});
			ArrivalCarRentalAddressFocusedCommand = ReactiveCommand.CreateFromTask(async () =>
			{
				dropDownItemGroupSelected = ARRIVO;
				await getDropdownRentalItems(ARRIVO);
				openDisposizioniSuggestions();
			});
			// Synchronous: the stop lists are rebuilt locally from ViaggioCarPooling and
			// CurrentViaggio through UpdateViaggi, with no service call.
			StartCarPoolingAddressFocusedCommand = ReactiveCommand.Create(() =>
			{
				dropDownItemGroupSelected = PARTENZA;
				getDropdownPoolingItems(PARTENZA);
				openPoolingSuggestions();
			});
			ArrivalCarPoolingAddressFocusedCommand = ReactiveCommand.Create(() =>
			{
				dropDownItemGroupSelected = ARRIVO;
				getDropdownPoolingItems(ARRIVO);
				openPoolingSuggestions();
			});
			Suggestions = new List<MelbetraSuggestion>();
			MapUrl = Globals.MelbetraViaggiAPIUrl + "/Map";
			FirstEntry.IsVisible = true;
			SecondEntry.IsVisible = true;
			CurrentViaggio = ViaggioPersistence.GetStoredViaggio(); //carrelo Viaggio currente se è appena stato impostato
			// Transfer: both fields autocomplete addresses. Disposizione: the second field opens
			// the duration dropdown. Tour: the second field is hidden. CarRental: both fields open
			// station dropdowns. CarPooling: both fields open stop dropdowns.
			switch (bookingMode)
			{
				case BookingMode.Transfer:
					TitleFirstPart = Catalog.GetValue("TransferTitleFirstPart");
					TitleSecondPart = Catalog.GetValue("TransferTitleSecondPart");
					FirstEntry.Hint = Catalog.GetValue("StartAddressHintText");
					SecondEntry.Hint = Catalog.GetValue("ArrivalAddressHintText");
					FirstEntry.LandingIcon = "booking_start_address.svg";
					SecondEntry.LandingIcon = "booking_arrival_address.svg";
					FirstEntry.TrailingIcon = "close.svg";
					SecondEntry.TrailingIcon = "close.svg";
					FirstEntry.CleanCmd = CleanStartAddress;
					FirstEntry.FocusedCmd = StartAddressEntryFocusedCommand;
					FirstEntry.TextChangedCmd = StartAddressEntryTextChangedCommand;
					SecondEntry.CleanCmd = CleanArrivalAddress;
					SecondEntry.FocusedCmd = ArrivalAddressEntryFocusedCommand;
					SecondEntry.TextChangedCmd = ArrivalAddressEntryTextChangedCommand;
					FirstEntry.OpenChoices = false;
					SecondEntry.OpenChoices = false;
					break;
				case BookingMode.Disposizione:
					TitleFirstPart = Catalog.GetValue("DisposizioneTitleFirstPart");
					TitleSecondPart = Catalog.GetValue("DisposizioneTitleSecondPart");
					FirstEntry.Hint = Catalog.GetValue("StartAddressHintText");
					SecondEntry.Hint = Catalog.GetValue("DurationHintText");
					FirstEntry.LandingIcon = "booking_start_address.svg";
					SecondEntry.LandingIcon = "booking_arrival_address.svg";
					FirstEntry.TrailingIcon = "close.svg";
					FirstEntry.CleanCmd = CleanStartAddress;
					FirstEntry.FocusedCmd = StartAddressEntryFocusedCommand;
					FirstEntry.TextChangedCmd = StartAddressEntryTextChangedCommand;
					SecondEntry.FocusedCmd = TempoFocusedCommand;
					FirstEntry.OpenChoices = false;
					SecondEntry.OpenChoices = true;
					break;
				case BookingMode.Tour:
					// tourSelected is dereferenced here, so Tour mode needs a non-null tour.
					DescrizioneTour = tourSelected.Desc;
					ComuneTour = tourSelected.Provincia;
					Duration = tourSelected;
					TitleFirstPart = Catalog.GetValue("TourTitleFirstPart");
					TitleSecondPart = Catalog.GetValue("TourTitleSecondPart");
					FirstEntry.Hint = Catalog.GetValue("StartAddressHintText");
					FirstEntry.LandingIcon = "booking_start_address.svg";
					FirstEntry.TrailingIcon = "close.svg";
					FirstEntry.CleanCmd = CleanStartAddress;
					FirstEntry.FocusedCmd = StartAddressEntryFocusedCommand;
					FirstEntry.TextChangedCmd = StartAddressEntryTextChangedCommand;
					SecondEntry.IsVisible = false;
					FirstEntry.OpenChoices = false;
					break;
				case BookingMode.CarRental:
					TitleFirstPart = Catalog.GetValue("CarRentalTitleFirstPart");
					TitleSecondPart = Catalog.GetValue("CarRentalTitleSecondPart");
					FirstEntry.Hint = Catalog.GetValue("CarRentalStartHintText");
					SecondEntry.Hint = Catalog.GetValue("CarRentalArrivalHintText");
					FirstEntry.LandingIcon = "pin_icon.svg";
					SecondEntry.LandingIcon = "pin_icon.svg";
					FirstEntry.FocusedCmd = StartCarRentalAddressFocusedCommand;
					SecondEntry.FocusedCmd = ArrivalCarRentalAddressFocusedCommand;
					FirstEntry.OpenChoices = true;
					SecondEntry.OpenChoices = true;
					break;
				case BookingMode.CarPooling:
					// The fields are pre-filled from the trip when one is already stored. Empty or
					// null names become "".
					if(CurrentViaggio != null)
					{
						FirstEntry.Text = string.IsNullOrEmpty(CurrentViaggio.Partenza) ? "": CurrentViaggio.Partenza;
						SecondEntry.Text = string.IsNullOrEmpty(CurrentViaggio.Destinazione) ? "": CurrentViaggio.Destinazione;
					}
					CitiesPartenza = new List<string>();
					CitiesArrivo = new List<string>();
					// cityPartenza and cityArrivo dereference this object and its Tratte, so a
					// car-pooling journey has to be stored before this page opens.
					ViaggioCarPooling = ViaggioCarPoolingPersistence.GetStoredViaggio();
					TitleFirstPart = Catalog.GetValue("TransferTitleFirstPart");
					TitleSecondPart = Catalog.GetValue("TransferTitleSecondPart");
					FirstEntry.Hint = Catalog.GetValue("StartAddressHintText");
					SecondEntry.Hint = Catalog.GetValue("ArrivalAddressHintText");
					FirstEntry.LandingIcon = "booking_start_address.svg";
					SecondEntry.LandingIcon = "booking_arrival_address.svg";
					FirstEntry.FocusedCmd = StartCarPoolingAddressFocusedCommand;
					SecondEntry.FocusedCmd = ArrivalCarPoolingAddressFocusedCommand;
					FirstEntry.OpenChoices = true;
					SecondEntry.OpenChoices = true;
					// These commands are replaced before the constructor returns, because the
					// properties raise no notification and the view only sees the values present
					// when it binds.
					AnnullaButtonClickedCommand = ReactiveCommand.Create(() =>
					{
						closePoolingSuggestions();
					});
					OkButtonClickedCommand = ReactiveCommand.Create(() =>
					{
						closePoolingSuggestions();
					});
					DropDownItemTappedCommand = ReactiveCommand.CreateFromTask(async (string s) =>
					{
						await itemPoolingTapped(s);
					});
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Start candidates are the journey's own departure plus each leg's destination except the
		/// last one. Example: Partenza A, legs ending at B, C, D gives {A, B, C}. The HashSet drops
		/// repeated names.
		/// </summary>
		private HashSet<string> cityPartenza()
		{

			HashSet<string> partenza_viaggio= new HashSet<string>();
			partenza_viaggio.Add(ViaggioCarPooling.Partenza);
			var count=0;
			foreach (CarPooling_Viaggio_Tratta tratta in ViaggioCarPooling.Tratte){

				// The count is compared with the last index, so only the final leg's destination
				// is skipped.
				if(ViaggioCarPooling.Tratte.Count-1!=count)
					partenza_viaggio.Add(tratta.Destinazione);
				count++;
			}
			return partenza_viaggio;
		}

		/// <summary>
		/// Arrival candidates are every leg's destination, without the journey's departure.
		/// Example: legs ending at B, C, D gives {B, C, D}.
		/// </summary>
		private HashSet<string> cityArrivo()
		{
			HashSet<string> partenza_viaggio= new HashSet<string>();
			foreach (CarPooling_Viaggio_Tratta tratta in ViaggioCarPooling.Tratte){
				partenza_viaggio.Add(tratta.Destinazione);
			}
			return partenza_viaggio;
		}

		/// <summary>
		/// Narrows both lists to stay consistent with what is already chosen in CurrentViaggio. A
		/// chosen start removes every arrival up to and including it. A chosen arrival removes
		/// every start from it onward. With start A and legs to B, C, D: choosing start C leaves
		/// arrivals {D}, and choosing arrival C leaves starts {A, B}. CurrentViaggio must be
		/// non-null.
		/// </summary>
		public void UpdateViaggi()
		{
			var partenzaCities= cityPartenza().ToList();
			var arrivoCities = cityArrivo().ToList();
			if(!string.IsNullOrEmpty(CurrentViaggio.Partenza))
			{
				// Choosing the journey's own departure leaves every arrival available, so nothing
				// is removed in that case.
				if (!ViaggioCarPooling.Partenza.Equals(CurrentViaggio.Partenza))
				{

					foreach (CarPooling_Viaggio_Tratta tratta in ViaggioCarPooling.Tratte){

						// The stop is removed before the break, so the chosen start itself also
						// leaves the arrival list.
						arrivoCities.Remove(tratta.Destinazione);
						if(tratta.Destinazione.Equals(CurrentViaggio.Partenza)){
							break;
						}
					}
				}
			}
			if(!string.IsNullOrEmpty(CurrentViaggio.Destinazione)){
				var removeOut= false;
				foreach (CarPooling_Viaggio_Tratta tratta in ViaggioCarPooling.Tratte){
					if (tratta.Destinazione.Equals(CurrentViaggio.Destinazione)){
						// Once the chosen arrival is met, the flag stays set, so that stop and
						// every later destination are removed from the start list.
						removeOut=true;
					}
					if (removeOut)
						partenzaCities.Remove(tratta.Destinazione);

				}
			}
			CitiesPartenza = partenzaCities;
			CitiesArrivo = arrivoCities;
		}
		/// <summary>
		/// Hides the list and clears the suggestions, then fills the start field and geocodes the
		/// text. ConfirmAddress can return null, in which case Origin becomes null. The
		/// prediction's country term becomes NazionePickup.
		/// </summary>
		public async Task StartAddressSuggestionItemTapped(MelbetraSuggestion item)
		{
			IsStartAddressSuggestionsListVisible = false;
			Suggestions = new List<MelbetraSuggestion>();
			FirstEntry.Text = item.Description;
			StartPlaceId = item.PlaceId;
			Origin = await ConfirmAddress(FirstEntry.Text);
			// The last term of a prediction is treated as the country, for example "Italy" at the
			// end of "Via Roma, Milano, Italy", which getISONameFromCountryName turns into "IT".
			GoogleApi.Entities.Places.Common.Term nazione = item.Prediction.Terms.LastOrDefault();
			if (nazione != null)
			{
				string nationName = mapCountryTerm(nazione.Value);
				CurrentViaggio.NazionePickup = getISONameFromCountryName(nationName);
			}
			if (BookingMode == BookingMode.Tour)
			{
				// Tour has no arrival field, so picking a start finishes the step. The one-shot
				// timer moves on after two seconds on the main thread scheduler.
				Observable.Timer(TimeSpan.FromSeconds(2), RxApp.MainThreadScheduler).Subscribe(async _ =>
				{
					await NavigateToNextBookingStep();
				});
			}
			KeyboardHelper.DismissKeyboard();
		}
		public async Task ArrivalAddressSuggestionItemTapped(MelbetraSuggestion item)
		{
			IsArrivalAddressSuggestionsListVisible = false;
			SecondEntry.Text = item.Description;
			ArrivalPlaceId = item.PlaceId;
			Suggestions = new List<MelbetraSuggestion>();
			Destination = await ConfirmAddress(SecondEntry.Text);
			GoogleApi.Entities.Places.Common.Term nazione = item.Prediction.Terms.LastOrDefault();
			if (nazione != null)
			{
				string nationName = mapCountryTerm(nazione.Value);
				CurrentViaggio.NazioneDropOff = getISONameFromCountryName(nationName);
			}
			// After an arrival is picked, the next step is scheduled whatever the mode.
			// NavigateToNextBookingStep then decides, per mode, whether to go on.
			Observable.Timer(TimeSpan.FromSeconds(2), RxApp.MainThreadScheduler).Subscribe(async _ =>
			{
				await NavigateToNextBookingStep();
			});
		}
		/// <summary>
		/// "GB" is the two-letter region code for the United Kingdom, so after this mapping it
		/// matches a RegionInfo.Name.
		/// </summary>
		private String mapCountryTerm(string value)
		{
			if (value == "UK")
			{
				return "GB";
			}
			return value;
		}
		/// <summary>
		/// Builds a RegionInfo for each specific culture, so the same region can appear several
		/// times. It returns the code of the first region whose English name, code, native currency
		/// name or native name contains the text. Contains is a case-sensitive substring test, so
		/// "Italia" matches through NativeName. When nothing matches, the result is "IT".
		/// </summary>
		private String getISONameFromCountryName(String countryName)
		{
			string isoCountryName = "IT";
			IEnumerable<RegionInfo> regions =
			from culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures)
			select new RegionInfo(culture.Name);

			var res = regions.FirstOrDefault(region =>
				region.EnglishName.Contains(countryName) || region.Name.Contains(countryName) || region.CurrencyNativeName.Contains(countryName) || region.NativeName.Contains(countryName));
			if (res != null)
			{
				isoCountryName = res.TwoLetterISORegionName;
			}

			return isoCountryName;
		}
		/// <summary>
		/// The duration or station dropdown and the car-pooling dropdown are separate containers.
		/// Both share the background layer, which the matching close method hides again.
		/// </summary>
		private void openDisposizioniSuggestions()
		{
			IsDropdownContainerVisible = true;
			IsDropdownBackgroundLayerVisible = true;
		}
		private void closeDisposizioniSuggestions()
		{
			IsDropdownContainerVisible = false;
			IsDropdownBackgroundLayerVisible = false;
		}
		
		private void openPoolingSuggestions()
		{
			IsDropdownCarPoolingVisible = true;
			IsDropdownBackgroundLayerVisible = true;
		}
		private void closePoolingSuggestions()
		{
			IsDropdownCarPoolingVisible = false;
			IsDropdownBackgroundLayerVisible = false;
		}
		/// <summary>
		/// A null result becomes an empty list. On an exception the message and stack trace are
		/// written to the console, and the previous items stay in place.
		/// </summary>
		private async Task getDropdownRentalItems(int direzione)
		{
			try {
				ObservableCollection<TipoServizi> res_rental = await MelbetraWS.GetRentalStationPerAzienda("481");
				DropDownMenuItems = res_rental?.ToList() ?? new List<TipoServizi>(); ;
			} catch (Exception ex) {
				Console.WriteLine(ex.Message);
				Console.WriteLine(ex.StackTrace);
			}
		}

		/// <summary>
		/// UpdateViaggi must run first, so that the list handed to the dropdown reflects the
		/// current start and arrival choices.
		/// </summary>
		private void getDropdownPoolingItems(int direzione)
		{
			
			UpdateViaggi();
			TratteCarPooling = (direzione == PARTENZA) ? CitiesPartenza : CitiesArrivo;
		}
		/// <summary>
		/// In Disposizione only Duration is set. In the other modes the station description is
		/// geocoded into Origin or Destination, and the same text goes into the field chosen by
		/// dropDownItemGroupSelected.
		/// </summary>
		private async Task itemTapped(TipoServizi s)
		{
			if (BookingMode == Interfaces.BookingMode.Disposizione)
			{
				Duration = s;
			}
			else
			{
				if (dropDownItemGroupSelected == PARTENZA)
				{
					Origin = await ConfirmAddress(s.Desc);
					FirstEntry.Text = s.Desc;
				}
				if (dropDownItemGroupSelected == ARRIVO)
				{
					Destination = await ConfirmAddress(s.Desc);
					SecondEntry.Text = s.Desc;
				}
			}
		}

		/// <summary>
		/// Also writes the stop into CurrentViaggio. The next UpdateViaggi then uses it to narrow
		/// the other list.
		/// </summary>
		private async Task itemPoolingTapped(string s)
		{
			if (dropDownItemGroupSelected == PARTENZA)
			{
				Origin = await ConfirmAddress(s);
				CurrentViaggio.Partenza = s;
				FirstEntry.Text = s;
			}
			if (dropDownItemGroupSelected == ARRIVO)
			{
				Destination = await ConfirmAddress(s);
				CurrentViaggio.Destinazione = s;
				SecondEntry.Text = s;
			}
		}

		/// <summary>
		/// Sends the address text to ViaggiAPIService.ReverseGeocoding and parses the reply into
		/// results with geometry.location lat and lng. It returns the first result's point. Blank
		/// input, a null reply, a parse failure or an empty results list all give null.
		/// </summary>
		public async Task<GoogleApi.Entities.Common.Coordinate> ConfirmAddress(string address)
		{
			if (!string.IsNullOrWhiteSpace(address))
			{
				string response;
				response = await ViaggiAPIService.ReverseGeocoding(Globals.GoogleAPI_from, address);

				if (response != null)
				{
					try
					{
						Rootobject geoResult = JsonConvert.DeserializeObject<Rootobject>(response);
						Result first = geoResult.results.FirstOrDefault();
						if (first != null)
						{
							return new GoogleApi.Entities.Common.Coordinate((double)first.geometry.location.lat, (double)first.geometry.location.lng);
						}
					}
					catch (Exception) { /*ignore */ }
				}
			}
			return null;
		}

		/// <summary>
		/// Builds the map address from whichever points are set. latitude and longitude are turned
		/// into text with the current culture, so commas are replaced by dots. Example: Origin 45,5
		/// and 9,2 only gives "/Map?originlat=45.5&amp;originlng=9.2&amp;os=…&amp;idazienda=…".
		/// With neither point set it gives "/Map?os=…&amp;language=…&amp;idazienda=…".
		/// </summary>
		private void UpdateMap() {
			var idazienda = UserPersistence.GetStoredUser().idazienda;
			String originlat = "", originlng = "", destlat= "", destlng= "";
			var url = Globals.MelbetraViaggiAPIUrl + "/Map?";
			if (Origin!=null) {
				originlat = Origin.Latitude.ToString().Replace(",", ".");
				originlng = Origin.Longitude.ToString().Replace(",", ".");
				url = url + "originlat=" + originlat + "&originlng=" + originlng;
			}
			if (Destination!=null) {
				destlat = Destination.Latitude.ToString().Replace(",", ".");
				destlng = Destination.Longitude.ToString().Replace(",", ".");
				String isfirstcall = "";
				// The "&" separator is only needed when origin parameters are already in the
				// query.
				if (Origin!=null){
					isfirstcall = "&";
				}

				url = url + isfirstcall + "destlat=" + destlat + "&destlng=" + destlng;
			}
			if (Origin!=null || Destination!=null) {
				url = url + "&os=" + Globals.DeviceOs + "&idazienda=" + idazienda;
			}else{
				url = url + "os=" + Globals.DeviceOs + "&language=" + Catalog.GetLanguage().ToLower() + "&idazienda=" + idazienda;
			}
			// Assigning only on change avoids a notification, and so a map reload, when the
			// address is the same.
			if (!url.Equals(MapUrl))
				MapUrl = url;
		}

		/// <summary>
		/// Appearing creates fresh subscriptions on each visit, so disposing them here stops stale
		/// ones from piling up and calling UpdateMap twice.
		/// </summary>
		public override async Task Disappearing()
		{
			gpsToken?.Dispose();
			gpsToken = null;
			tokenorigin?.Dispose();
			tokenorigin = null;
			tokendest?.Dispose();
			tokendest = null;
			tokenstartaddress?.Dispose();
			tokenstartaddress = null;
			tokenarrivaladdress?.Dispose();
			tokenarrivaladdress = null;
			await base.Disappearing();
		}

		/// <summary>
		/// In order: asks for location permission, subscribes to coordinate changes, reloads the
		/// trip and may switch the mode, sets the visibility flags, then either starts a new trip,
		/// restores a car-pooling trip, or restores another kind of trip. Last, a GPS fix found on
		/// the way is reverse geocoded.
		/// </summary>
		public override async Task Appearing()
		{
			await base.Appearing();

			FirebaseTrackerService.SendEvent("Azione Viaggio - Luogo");

			// Raises the permission prompt before any Geolocation call below. The returned status
			// is not checked.
			var status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

			// WhenAnyValue emits the current value at once, so UpdateMap also runs right when the
			// subscription is made.
			tokenorigin = this.WhenAnyValue(view => view.Origin)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(_ =>
				{
					UpdateMap();
				});
			tokendest = this.WhenAnyValue(view => view.Destination)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(_ =>
				{
					UpdateMap();
				});
			GoogleApi.Entities.Common.Coordinate location = null;
			// The trip is read from storage again, as the passenger list may have changed it.
			CurrentViaggio = ViaggioPersistence.GetStoredViaggio();
			if (CurrentViaggio != null){
				// A stored non-car-pooling trip decides the mode by its flags, checked in this
				// order: IsDispo, IsTransfer, IsTour, IsCarRental. If none is set, the mode stays
				// as it was.
				if (BookingMode != BookingMode.CarPooling)
				{
					if (CurrentViaggio.IsDispo)
					{
						BookingMode = BookingMode.Disposizione;
					}
					else if (CurrentViaggio.IsTransfer)
					{
						BookingMode = BookingMode.Transfer;
					}
					else if (CurrentViaggio.IsTour)
					{
						BookingMode = BookingMode.Tour;
					}
					else if (CurrentViaggio.IsCarRental)
					{
						BookingMode = BookingMode.CarRental;
					}
				}
			}
			
			// These three flags are reset first, because the mode may have changed since the last
			// visit. Every listed mode sets ShowNext itself.
			ShowDuration = false;
			ShowArrival = false;
			ShowInfoTour = false;
			switch (BookingMode)
			{
				case Interfaces.BookingMode.Transfer:
					ShowArrival = true;
					ShowNext = false;
					break;
				case Interfaces.BookingMode.Disposizione:
					ShowDuration = true;
					ShowNext = false;
					break;
				case Interfaces.BookingMode.Tour:
					ShowInfoTour = true;
					ShowNext = false;
					break;
				case Interfaces.BookingMode.CarRental:
					ShowArrival = true;
					ShowNext = true;
					break;
				case Interfaces.BookingMode.CarPooling:
					ShowArrival = true;
					ShowNext = true;
					break;
				default:
					break;
			}


			#region From Home

			if (CurrentViaggio == null)
			{
				// The new trip's ID_Azienda ends up as user.cliente.ID_Azienda. The earlier
				// int.Parse still needs idazienda to be numeric text, or it throws.
				CurrentViaggio = new ViaggiModel();
				Registration user = UserPersistence.GetStoredUser();
				CurrentViaggio.ID_Azienda = int.Parse(user.idazienda);
				CurrentViaggio.Passeggero = user.name+" "+user.surname;
				CurrentViaggio.ID_Azienda =user.cliente.ID_Azienda;
				CurrentViaggio.ID_Cliente =user.cliente.IDCliente;
				// TD keeps the mode as its integer enum value. TipoServizio is later built from
				// it.
				CurrentViaggio.TD = (int) BookingMode;
				if (BookingMode == BookingMode.Tour)
				{
					CurrentViaggio.Descrizione = DescrizioneTour;
				}
				// Saved right away, so the passenger list and later steps can read a trip that
				// already exists.
				ViaggioPersistence.SaveViaggio(CurrentViaggio);
				CurrentPasseggero = CurrentViaggio.Passeggero;
				if (BookingMode == BookingMode.Disposizione)
				{
					// Offline, the user is sent to the offline page instead of loading durations.
					// Online, a failed load leaves DropDownMenuItems as it was.
					if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
					{
						string offlineTitle = Catalog.GetValue("OfflineTitle");
						string offlineSubTitle = Catalog.GetValue("OfflineSubtitle");
						OopsPageViewModel oopsPageViewModel = new OopsPageViewModel(offlineTitle, offlineSubTitle, "", null, true);
						await Navigator.PushAsync(Build.ViewModel(() => oopsPageViewModel));
					}
					else
					{
						try
						{
							List<TipoServizi> res_dispo = await APIService.GetDisposizioniPerAzienda(user.idazienda, user.cliente.IDCliente.ToString());
							DropDownMenuItems = res_dispo.ToList();
						}
						catch (Exception ex)
						{
						}
					}
				}

				#region GPS

				//inizio GPS
				if (!preventPermissionRequest)
				{
					try
					{
						// The last known location in Globals is used before asking the device. The
						// flag goes back to false only when the lookup finishes without an
						// exception. After either caught exception below, later visits skip this
						// block.
						preventPermissionRequest = true;
						if (Globals.UserLastLocation != null)
						{
							location = new GoogleApi.Entities.Common.Coordinate(Globals.UserLastLocation.Latitude, Globals.UserLastLocation.Longitude);
						}
						else
						{
							var thelocation = await Geolocation.GetLocationAsync();
							if (thelocation != null)
							{
								Globals.UserLastLocation = thelocation;
								location = new GoogleApi.Entities.Common.Coordinate(Globals.UserLastLocation.Latitude, Globals.UserLastLocation.Longitude);
							}
						}
						preventPermissionRequest = false;
					}
					catch (FeatureNotEnabledException exc_featurenotenabled)
					{
						await UserDialogs.Instance.AlertAsync(Catalog.GetValue("GPSNotEnabled"));
						// GPS is switched off, so polling starts every three seconds until a fix
						// arrives and fills the start field.
						gpsToken = startCheckLocationTimer();
					}
					catch (PermissionException exc_permission)
					{
						await UserDialogs.Instance.AlertAsync(Catalog.GetValue("LocationPermissionNotAccepted"));
					}
				}

				#endregion GPS
			}

			#endregion From Home

			#region From Disponibilita

			else if (BookingMode == BookingMode.CarPooling){
				// Car-pooling trips store only stop names, so both points are geocoded again on
				// each visit.
				Origin = await ConfirmAddress(CurrentViaggio.Partenza);
				Destination = await ConfirmAddress(CurrentViaggio.Destinazione);
				FirstEntry.Text = string.IsNullOrEmpty(CurrentViaggio.Partenza) ? "": CurrentViaggio.Partenza;
				SecondEntry.Text = string.IsNullOrEmpty(CurrentViaggio.Destinazione) ? "": CurrentViaggio.Destinazione;
			}else{
				// Stored coordinates are preferred. A name is geocoded only when its coordinates
				// are missing.
				PreventStartSuggestionFromViewModel = true;

				Origin = CurrentViaggio.Origin;

				if (Origin == null && !string.IsNullOrWhiteSpace(CurrentViaggio.Partenza))
				{
					//Start Address Riconvertito
					Origin = await ConfirmAddress(CurrentViaggio.Partenza);
				}
				FirstEntry.Text = CurrentViaggio.Partenza;
				Destination = CurrentViaggio.Destination;
				if (Destination == null && !string.IsNullOrWhiteSpace(CurrentViaggio.Destinazione))
				{
					Destination = await ConfirmAddress(CurrentViaggio.Destinazione);
				}
				SecondEntry.Text = CurrentViaggio.Destinazione;
				if (BookingMode == BookingMode.Tour)
				{
					DescrizioneTour = CurrentViaggio.Descrizione;
					ShowNext = true;
				}
				//inizio GPS
				if (string.IsNullOrEmpty(FirstEntry.Text))
				{
					if (Globals.UserLastLocation != null)
					{
						location = new GoogleApi.Entities.Common.Coordinate(Globals.UserLastLocation.Latitude, Globals.UserLastLocation.Longitude);
					}
					else
					{
						try
						{
							// If GetLocationAsync returns null, reading Latitude throws. The catch
							// then leaves location null.
							var thelocation = await Geolocation.GetLocationAsync();
							Globals.UserLastLocation = thelocation;
							location = new GoogleApi.Entities.Common.Coordinate(Globals.UserLastLocation.Latitude, Globals.UserLastLocation.Longitude);
						}
						catch (Exception ex)
						{
						}
					}
					// When the start field is empty, Origin is replaced by the GPS fix, or by null
					// when no fix was obtained.
					Origin = location;
				}
				//fine GPS
				CurrentPasseggero = CurrentViaggio.Passeggero;
				if (BookingMode == BookingMode.Transfer)
				{
					SecondEntry.Text = CurrentViaggio.Destinazione;
					if (!String.IsNullOrEmpty(SecondEntry.Text))
					{
						ShowNext = true;
					}
				}
				else if(BookingMode == BookingMode.Disposizione)
				{
					// The durations are fetched again and matched by ID_Tipo_Servizio. If no item
					// matches, Duration becomes null while ShowNext is still set to true.
					List<TipoServizi> res_dispo = await APIService.GetDisposizioniPerAzienda(CurrentViaggio.ID_Azienda.ToString(), CurrentViaggio.ID_Cliente.ToString());
					DropDownMenuItems = res_dispo.ToList();
					if (CurrentViaggio.ID_Tipo_Servizio != null)
					{
						Duration = DropDownMenuItems.FirstOrDefault(ts => ts.IDTipoServizio.Equals(CurrentViaggio.ID_Tipo_Servizio));
						ShowNext = true;
					}
				}
			}

			#endregion From Disponibilita

			//aggiorna l'origine dopo il GPS
			if (location != null)
				await updateOriginLocation(location);
		}
		/// <summary>
		/// Starts polling: the first tick comes after three seconds, then one every three seconds.
		/// The subscription ends itself through gpsToken after the first successful update. A
		/// failed or null lookup throws inside the try, and the next tick tries again.
		/// </summary>
		private IDisposable startCheckLocationTimer()
		{
			return Observable.Timer(TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3), RxApp.MainThreadScheduler)
				.Subscribe(async _ => {
					try
					{
						var thelocation = await Geolocation.GetLocationAsync();
						var location = new GoogleApi.Entities.Common.Coordinate(thelocation.Latitude, thelocation.Longitude); ;
						if (location != null)
						{
							await updateOriginLocation(location);
							gpsToken?.Dispose();
							gpsToken = null;
						}
					}
					catch (Exception ex) { }
				});
		}
		/// <summary>
		/// Sets Origin first, so the map moves even if the address lookup fails. The text has the
		/// form "route number,  locality", for example "Via Roma 10,  Milano". If the street,
		/// number or locality component is missing, that null throws. The catch logs it and the
		/// text is not set.
		/// </summary>
		private async Task updateOriginLocation(GoogleApi.Entities.Common.Coordinate location)
		{
			try
			{
				Origin = location;

				var geoRequest = new LocationGeocodeRequest
				{
					Location = new GoogleApi.Entities.Common.Coordinate(location.Latitude, location.Longitude),
					Key = Globals.GoogleAPI_geocode
				};
				var result = await GoogleApi.GoogleMaps.Geocode.LocationGeocode.QueryAsync(geoRequest);
				var resultList = result.Results.FirstOrDefault().AddressComponents;

				var country = resultList.Where(ac => ac.Types.Contains(AddressComponentType.Country)).FirstOrDefault();
				var city = resultList.Where(ac => ac.Types.Contains(AddressComponentType.Locality)).FirstOrDefault();
				var district = resultList.Where(ac => ac.Types.Contains(AddressComponentType.Administrative_Area_Level_3)).FirstOrDefault();
				var cap = resultList.Where(ac => ac.Types.Contains(AddressComponentType.Postal_Code)).FirstOrDefault();
				var street = resultList.Where(ac => ac.Types.Contains(AddressComponentType.Route)).FirstOrDefault();
				var streetNumber = resultList.Where(ac => ac.Types.Contains(AddressComponentType.Street_Number)).FirstOrDefault();

				IsStartAddressSuggestionsListVisible = true;
				FirstEntry.Text = street.LongName + " " + streetNumber.LongName + ",  " + city.LongName;

				// Car-rental and car-pooling fields take their values from dropdowns, so the
				// address text is cleared and the list hidden again.
				if ((BookingMode == BookingMode.CarRental) || (BookingMode == BookingMode.CarPooling))
				{
					IsStartAddressSuggestionsListVisible = false;
					FirstEntry.Text = "";
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}
		/// <summary>
		/// When Origin is known, autocomplete is biased to a 50000 m radius around it. Any status
		/// other than Ok, or an exception, gives an empty list. The Where/Select query is deferred,
		/// so it runs when the view enumerates Suggestions.
		/// </summary>
		public async Task GetPlacesSuggestions(string searchText)
		{
			IEnumerable<MelbetraSuggestion> suggestions = new List<MelbetraSuggestion>();
			var request = new PlacesAutoCompleteRequest
			{
				Input = searchText,
				Key = Globals.GoogleAPI_other
			};
			if (Origin != null)
			{
				request.Location = new GoogleApi.Entities.Common.Coordinate(Origin.Latitude, Origin.Longitude);
				request.Radius = 50000;
			}
			try
			{
				var response = await GoogleApi.GooglePlaces.AutoComplete.QueryAsync(request);
				if (response != null && response.Status == Status.Ok)
				{
					suggestions = response.Predictions.Where(p => IsSuggestionOk(p)).Select(p => new MelbetraSuggestion() { Description = p.Description, PlaceId = p.PlaceId, Prediction = p });
				}
			}
			catch (Exception e)
			{
				suggestions = new List<MelbetraSuggestion>();
			}
			Suggestions = suggestions;
		}
		public bool IsSuggestionOk(GoogleApi.Entities.Places.Common.Prediction p)
		{
			return true;
		}
		/// <summary>
		/// Returns false only when the place's country short name, upper-cased, is outside IT, SM
		/// and VA. Example: "FR" gives false and "sm" gives true. A missing country component or
		/// any exception gives true.
		/// </summary>
		public async Task<bool> IsInItaly(string PlaceId)
		{
			List<string> whitelist = new List<string> { "IT", "SM", "VA" };
			bool ret = true;
			try
			{
				var detailRequest = new PlacesDetailsRequest
				{
					PlaceId = PlaceId,
					Key = Globals.GoogleAPI_other
				};
				var response = await GoogleApi.GooglePlaces.Details.QueryAsync(detailRequest);
				if (response != null)
				{
					var countryInfo = response.Result.AddressComponents.Where(ac => ac.Types.Contains(AddressComponentType.Country)).FirstOrDefault();
					if (countryInfo != null && !whitelist.Contains(countryInfo.ShortName.ToUpper()))
					{
						ret = false;
					}
				}
			}
			catch (Exception e)
			{
				ret = true;
			}
			return ret;
		}
		/// <summary>
		/// Compares the second-level administrative area's short name with SiglaComune, exactly and
		/// case-sensitively. A missing component or a null response gives true. An exception, for
		/// instance a null Result, gives false.
		/// </summary>
		public async Task<bool> IsInSameCity(string PlaceId,string SiglaComune)
		{
			bool ret = true;
			try
			{
				var detailRequest = new PlacesDetailsRequest
				{
					PlaceId = PlaceId,
					Key = Globals.GoogleAPI_other
				};
				var response = await GoogleApi.GooglePlaces.Details.QueryAsync(detailRequest);
				if (response != null)
				{
					var cityInfo = response.Result.AddressComponents.Where(ac => ac.Types.Contains(AddressComponentType.Administrative_Area_Level_2)).FirstOrDefault();
					if (cityInfo != null && !cityInfo.ShortName.Equals(SiglaComune))
					{
						return false;
					}
					
				}
			}
			catch (Exception e)
			{
				ret = false;
			}
			return ret;
		}
		/// <summary>
		/// Copies what is on screen into the trip and saves it before opening the passenger list,
		/// so that page works on the current values. With Duration.Ore of 4, Tot_H and TempoAttesa
		/// become 4 and Tot_Minuti becomes 240. Destinazione is then replaced by Duration.Desc.
		/// </summary>
		public async Task OpenPopUpPasseggeri()
		{
			CurrentViaggio.Origin = Origin;
			CurrentViaggio.Destination = Destination;
			CurrentViaggio.Partenza = FirstEntry.Text;
			CurrentViaggio.Destinazione = SecondEntry.Text;
			CurrentViaggio.IsDisposizione = BookingMode == BookingMode.Disposizione;
			if (Duration != null)
			{
				CurrentViaggio.ID_Tipo_Servizio = Duration.IDTipoServizio;
				CurrentViaggio.TipoServizio = "" + CurrentViaggio.TD;
				CurrentViaggio.Tot_km = Duration.Km ?? default(decimal);
				CurrentViaggio.Tot_H = Duration.Ore == null ? null : Duration.Ore;
				CurrentViaggio.Tot_Minuti = Duration.Ore == null ? null : Duration.Ore * 60;
				CurrentViaggio.TempoAttesa = Duration.Ore == null ? null : Duration.Ore;
				CurrentViaggio.Destinazione = Duration.Desc;
			}
			ViaggioPersistence.SaveViaggio(CurrentViaggio);
			await Navigator.PushModalAsync(Build.ViewModel(() => new ListaPasseggeriPageViewModel(isAdmin, true)));
		}

		public async Task NavigateToNextBookingStep()
		{
			// The loading dialog is disposed when the using block ends, on every path, including
			// the early returns.
			using (IProgressDialog loading = UserDialogs.Instance.Loading(""))
			{
				await Task.Delay(500);
				try
				{
					// Admins skip the area check. For others, a rejected origin shows the
					// not-in-area page and stops.
					if (!isAdmin)
					{
						bool allowed = await ViaggiAPIService.CheckAddressAllowed(CurrentViaggio.ID_Azienda.ToString(), Origin.Latitude.ToString(), Origin.Longitude.ToString());
						if (!allowed)
						{
							await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(Catalog.GetValue("NotInAreaErrorTitle"), Catalog.GetValue("NotInItalyErrorText"), Catalog.GetValue("ButtonContattaciText"), MakeCallToMelbetra, false)));
							return;
						}
					}

					// Tour bookings must also start in the tour's province: StartPlaceId, or the
					// place found at Origin when it is not set, is compared against ComuneTour,
					// which the constructor set from tourSelected.Provincia.
					if (BookingMode == BookingMode.Tour)
					{
						string startPlaceId = StartPlaceId;
						if (string.IsNullOrEmpty(startPlaceId))
						{
							var geoRequest = new LocationGeocodeRequest
							{
								Location = new GoogleApi.Entities.Common.Coordinate(Origin.Latitude, Origin.Longitude),
								Key = Globals.GoogleAPI_geocode
							};
							var geoResult = await GoogleApi.GoogleMaps.Geocode.LocationGeocode.QueryAsync(geoRequest);
							startPlaceId = geoResult?.Results?.FirstOrDefault()?.PlaceId;
						}
						bool sameCity = await IsInSameCity(startPlaceId, ComuneTour);
						if (!sameCity)
						{
							await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(Catalog.GetValue("NotInTourInterestAreaErrorTitle"), Catalog.GetValue("NotInItalyErrorText"), Catalog.GetValue("ButtonContattaciText"), MakeCallToMelbetra, false)));
							return;
						}
						// Duration here is the tour passed to the constructor, so Duration.Desc
						// must be non-null for this line, even though the ID below is read with a
						// null check.
						CurrentViaggio.Partenza = FirstEntry.Text;
						CurrentViaggio.Destinazione = Duration.Desc;
						CurrentViaggio.IsDisposizione = BookingMode == BookingMode.Disposizione;
						CurrentViaggio.TD = (int)BookingMode;
						CurrentViaggio.PuntoPartenzaLat = (decimal)Origin.Latitude;
						CurrentViaggio.PuntoPartenzaLong = (decimal)Origin.Longitude;
						CurrentViaggio.ID_Tipo_Servizio = Duration?.IDTipoServizio ?? 0;
						CurrentViaggio.TipoServizio = CurrentViaggio.TD.ToString();
						CurrentViaggio.Origin = Origin;
						ViaggioPersistence.SaveViaggio(CurrentViaggio);
						if (EditMode)
						{
							await Navigator.PopAsync();
						}
						else
						{
							try
							{
								await Navigator.PushAsync(Build.ViewModel(() => new BookingWhenPageViewModel(false, false, isAdmin)));
							}
							catch (Exception ex)
							{
								Console.WriteLine(ex);
							}
						}
					}
					else if (BookingMode == BookingMode.Transfer || BookingMode == BookingMode.CarRental)
					{
						// Destination is cast directly, so a null Destination throws and shows the
						// address error page. With an empty arrival text nothing is saved and the
						// page stays, once the loading dialog closes.
						CurrentViaggio.Origin = Origin;
						CurrentViaggio.Destination = Destination;
						CurrentViaggio.Partenza = FirstEntry.Text;
						CurrentViaggio.PuntoPartenzaLat = (decimal)Origin.Latitude;
						CurrentViaggio.PuntoPartenzaLong = (decimal)Origin.Longitude;
						CurrentViaggio.PuntoDestinazioneLat = (decimal)Destination.Latitude;
						CurrentViaggio.PuntoDestinazioneLong = (decimal)Destination.Longitude;
						if (!string.IsNullOrWhiteSpace(SecondEntry.Text))
						{
							CurrentViaggio.Destinazione = SecondEntry.Text;
							ViaggioPersistence.SaveViaggio(CurrentViaggio);
							if (EditMode)
							{
								await Navigator.PopAsync();
							}
							else
							{
								try
								{
									await Navigator.PushAsync(Build.ViewModel(() => new BookingWhenPageViewModel(false, false, isAdmin)));
								}
								catch (Exception ex)
								{
									Console.WriteLine(ex);
								}
							}
						}
					}
					else if (BookingMode == BookingMode.Disposizione)
					{
						CurrentViaggio.Origin = Origin;
						CurrentViaggio.Destination = Destination;
						CurrentViaggio.Partenza = FirstEntry.Text;
						CurrentViaggio.PuntoPartenzaLat = (decimal)Origin.Latitude;
						CurrentViaggio.PuntoPartenzaLong = (decimal)Origin.Longitude;
						// Without a chosen duration nothing is saved and the page stays. With Ore
						// of 2, Tot_Minuti becomes 120.
						if (Duration != null)
						{
							CurrentViaggio.ID_Tipo_Servizio = Duration.IDTipoServizio;
							CurrentViaggio.TipoServizio = CurrentViaggio.TD.ToString();
							CurrentViaggio.Tot_km = Duration.Km ?? 0;
							CurrentViaggio.Tot_Minuti = Duration.Ore * 60;
							CurrentViaggio.Tot_H = Duration.Ore;
							CurrentViaggio.TempoAttesa = Duration.Ore;
							CurrentViaggio.Destinazione = Duration.Desc;
							ViaggioPersistence.SaveViaggio(CurrentViaggio);
							if (EditMode)
							{
								await Navigator.PopAsync();
							}
							else
							{
								await Navigator.PushAsync(Build.ViewModel(() => new BookingWhenPageViewModel(false, false, isAdmin)));
							}
						}
					}
					else if (BookingMode == BookingMode.CarPooling)
					{
						CurrentViaggio.Origin = Origin;
						CurrentViaggio.Data = ViaggioCarPooling.DataOra;
						CurrentViaggio.Destination = Destination;
						CurrentViaggio.PuntoDestinazioneLat = (decimal)Destination.Latitude;
						CurrentViaggio.PuntoDestinazioneLong = (decimal)Destination.Longitude;
						CurrentViaggio.Categoria = ViaggioCarPooling.TipoMezzo;
						CurrentViaggio.Partenza = FirstEntry.Text;
						CurrentViaggio.IsDisposizione = BookingMode == BookingMode.Disposizione;
						CurrentViaggio.PuntoPartenzaLat = (decimal)Origin.Latitude;
						CurrentViaggio.PuntoPartenzaLong = (decimal)Origin.Longitude;
						CurrentViaggio.ID_Tipo_Servizio = Duration?.IDTipoServizio ?? 0;
						CurrentViaggio.TipoServizio = CurrentViaggio.TD.ToString();
						// The amount is computed from the car-pooling journey after every other
						// field is set, and before the trip is saved.
						CurrentViaggio.CalcolaImporto(ViaggioCarPooling);
						ViaggioPersistence.SaveViaggio(CurrentViaggio);
						if (EditMode)
						{
							await Navigator.PopAsync();
						}
						else
						{
							await Navigator.PushAsync(Build.ViewModel(() => new BookingWhenPageViewModel(false, false, isAdmin)));
						}
					}
				}
				catch (Exception)
				{
					// The dialog is hidden before the error page is pushed, so it does not stay
					// over that page.
					loading.Hide();
					await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(Catalog.GetValue("AddressErrorTitleText"), Catalog.GetValue("AddressErrorSubtitleText"), Catalog.GetValue("ButtonContattaciText"), MakeCallToMelbetra, false)));
				}
			}
		}
	}
}
