/*
 * Shows the stored MilleMiglia code with the miles earned on it, and lets the user edit and resave
 * the code. On appearing it loads the stored user, fetches the point log for the code and builds
 * the headline texts. Both the log fetch and the save read that user, so Appearing must run before
 * the save command. Editing toggles an edit mode that can be cancelled back to the earlier code.
 * Saving calls the API only when the code differs from the last stored one, then reloads the
 * configuration and the points.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Melbetra.Models;
using MvvmHelpers;
using Nostromo;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

#endregion

namespace Melbetra.ViewModels
{
	public class MilleMigliaUpdateCodePageViewModel : BaseViewModel
	{
		#region Private Variables

		private string milleMigliaCode;
		private bool editMode;
		private string bigTextFirstLine;
		private string bigTextSecondLine;
		private string milleMigliaUpdateCodePageSmallText;
		private bool hasPoints;
		List<LogCurrencyAllianceModel> pointLogs;
		/// <summary>
		/// Copy of the code taken when edit mode starts. It is restored if edit mode is toggled off
		/// through the edit command.
		/// </summary>
		private string MilleMigliaCodeTemp;
		/// <summary>
		/// Code as last stored. A save is only sent when the entered code differs
		/// from it.
		/// </summary>
		private string MilleMigliaCodeOriginal;
		/// <summary>
		/// Sum of the credited points in the log, rounded to a whole number.
		/// </summary>
		decimal total;
		Registration currentUser;
		#endregion Private Variables

		#region Public Properties

		public string MilleMigliaCode
		{
			get => milleMigliaCode;
			set => this.RaiseAndSetIfChanged(ref milleMigliaCode, value);
		}

		public bool EditMode
		{
			get => editMode;
			set => this.RaiseAndSetIfChanged(ref editMode, value);
		}

		public string BigTextFirstLine
		{
			get => bigTextFirstLine;
			set => this.RaiseAndSetIfChanged(ref bigTextFirstLine, value);
		}

		public string BigTextSecondLine
		{
			get => bigTextSecondLine;
			set => this.RaiseAndSetIfChanged(ref bigTextSecondLine, value);
		}

		public string MilleMigliaUpdateCodePageSmallText
		{
			get => milleMigliaUpdateCodePageSmallText;
			set => this.RaiseAndSetIfChanged(ref milleMigliaUpdateCodePageSmallText, value);
		}

		public bool HasPoints
		{
			get => hasPoints;
			set => this.RaiseAndSetIfChanged(ref hasPoints, value);
		}

		public List<LogCurrencyAllianceModel> PointLogs
		{
			get => pointLogs;
			set => this.RaiseAndSetIfChanged(ref pointLogs, value);
		}


		#endregion Public Properties

		#region Commands

		public ICommand AskMoreLinkCommand { get; set; }
		public ICommand EditCodeCommand { get; set; }
		public ICommand UpdateMilleMigliaCodeCommand { get; set; }

		#endregion Commands

		#region Constructors

		public MilleMigliaUpdateCodePageViewModel()
		{
			AskMoreLinkCommand = ReactiveCommand.CreateFromTask(() => OpenMilleMigliaPage());
			EditCodeCommand = ReactiveCommand.Create(() => UpdateEditMode());
			UpdateMilleMigliaCodeCommand = ReactiveCommand.CreateFromTask(() => InsertCodePage());
			MilleMigliaCode = ConfigurationPersistence.GetConfigurationValue("MilleMigliaCode");
			MilleMigliaCodeOriginal = MilleMigliaCode;
		}

		#endregion Constructors

		#region Methods

		public async override Task Appearing()
		{
			await base.Appearing();
			using (UserDialogs.Instance.Loading(""))
			{
				await Task.Delay(200);
				currentUser = UserPersistence.GetStoredUser();
				// Must come after currentUser is loaded, because the log request uses its client
				// id.
				await CheckAndUpdatePoints();
				MilleMigliaUpdateCodePageSmallText = SettingsPersistence.GetMilleMigliaSettings()?.MilleMigliaUpdateCodePageSmallText ?? string.Empty;
				if (string.IsNullOrEmpty(MilleMigliaUpdateCodePageSmallText))
				{
					MilleMigliaUpdateCodePageSmallText = Catalog.GetValue("MilleMigliaUpdateCodePageSmallText");
				}
			}
		}

		private async Task CheckAndUpdatePoints()
		{
			PointLogs = await APIService.GetMilleMigliaLogList(
					currentUser.cliente.IDCliente.ToString(), MilleMigliaCode);
			HasPoints = PointLogs.Any();
			// Math.Round on a decimal rounds halves to even, so 12.5 becomes 12 and 13.5 becomes
			// 14. A total of zero or less leaves the second line empty.
			total = Math.Round(pointLogs.Sum(l => l.PuntiAccreditati), 0);
			BigTextSecondLine = total > 0
				? string.Format(Catalog.GetValue("MilleMigliaMigliaAccumulate"), total)
				: string.Empty;
			BigTextFirstLine = Catalog.GetValue("EarnMilleMigliaHeader");
		}

		private async Task OpenMilleMigliaPage()
		{
			var milleMigliaMarketingUrl = SettingsPersistence.GetMilleMigliaSettings()?.MilleMigliaMarketingUrl ?? string.Empty;
			if (string.IsNullOrEmpty(milleMigliaMarketingUrl))
			{
				milleMigliaMarketingUrl = Catalog.GetValue("MilleMigliaMarketingUrl");
			}

			await Browser.OpenAsync(milleMigliaMarketingUrl, BrowserLaunchMode.SystemPreferred);
		}
		private void UpdateEditMode()
		{
			// Entering edit mode saves the current code. Leaving it through this command puts that
			// copy back, discarding unsaved typing.
			if (!EditMode)
			{
				MilleMigliaCodeTemp = MilleMigliaCode;
			}
			else
			{
				MilleMigliaCode = MilleMigliaCodeTemp;
			}
			EditMode = !EditMode;
		}
		private async Task InsertCodePage()
		{
			using (UserDialogs.Instance.Loading(""))
			{
				// If the code is unchanged, edit mode is closed and no request is sent.
				if (!MilleMigliaCode.Equals(MilleMigliaCodeOriginal))
				{
					var result =
	await APIService.SaveMilleMigliaCode(currentUser.cliente.IDCliente.ToString(), currentUser.cliente.ID_Azienda.ToString(),
						MilleMigliaCode);
					if (result.success)
					{
						UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("SuccessUpdateMilleMigliaCode")));
						// Moving the baseline here means that pressing save again with the same
						// code sends nothing.
						MilleMigliaCodeOriginal = MilleMigliaCode;
						// After a successful save, the client configuration is fetched and stored
						// again. The points are then reloaded for the new code, since
						// CheckAndUpdatePoints reads MilleMigliaCode.
						var config = await MelbetraWS.GetConfigurazioneCliente(currentUser.cliente.IDCliente, currentUser.idazienda);
						ConfigurationPersistence.SaveConfiguration(config);
						await CheckAndUpdatePoints();
						EditMode = false;
					}
					else
					{
						// On failure edit mode stays on and MilleMigliaCodeOriginal is unchanged,
						// so the user can correct the code and retry.
						UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("ErrorUpdateMilleMigliaCode"))
						{
							BackgroundColor = System.Drawing.Color.Red
						});
					}
				}
				else
				{
					EditMode = false;
				}
			}
		}
		#endregion Methods
	}
}
