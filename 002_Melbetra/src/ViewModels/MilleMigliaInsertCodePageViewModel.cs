/*
 * Lets the user enter a MilleMiglia code and save it for the stored user through the API, and
 * opens a marketing page where a code can be requested. If a FlyingBlue code or a Volare
 * membership number is already configured, saving first asks for confirmation. On success the home
 * page becomes the new root and is given a success message. On failure a red toast is shown and
 * the user stays on this page.
 */
#region Using Directives

using System;
using System.Reactive;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Melbetra.Models;
using Melbetra.Services;
using Melbetra.Views;
using MvvmHelpers;
using Nostromo;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

#endregion

namespace Melbetra.ViewModels
{
	public class MilleMigliaInsertCodePageViewModel : BaseRegistrationViewModel
	{
		private string milleMigliaCode;

		public string MilleMigliaCode
		{
			get => milleMigliaCode;
			set => this.RaiseAndSetIfChanged(ref milleMigliaCode, value);
		}

		public MilleMigliaInsertCodePageViewModel()
		{
			BottomButtonVisible = false;
			NavigateNextCommand = ReactiveCommand.CreateFromTask(() => InsertCodePage());
			OptionalLinkCommand = ReactiveCommand.CreateFromTask(() => OpenMilleMigliaPage());
			TitleFirstLine = Catalog.GetValue("FlyingBlueInsertCodeFirstLineTitle");
			TitleSecondLine = Catalog.GetValue("MilleMigliaInsertCodeSecondLineTitle");
			OptionLink = Catalog.GetValue("MilleMigliaRichiediCodice");
		}

		private async Task InsertCodePage()
		{
			var continueOperation = true;
			var flyingBlueCode = ConfigurationPersistence.GetConfigurationValue("FlyingBlueCode");
			var volareMembershipNumber = ConfigurationPersistence.GetConfigurationValue("VolareMembershipNumber");
			// Confirmation is asked only when another loyalty code exists. If the user declines,
			// continueOperation becomes false and the command ends without saving.
			if (!string.IsNullOrWhiteSpace(flyingBlueCode) || !string.IsNullOrWhiteSpace(volareMembershipNumber))
			{
				var confirmDialog = await UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("AlertLoyaltyProgramChangeCodeMessageText"));
				continueOperation = confirmDialog;
			}
			if (continueOperation)
			{
				using (UserDialogs.Instance.Loading(""))
				{
					await Task.Delay(250);
					// A blank or whitespace-only code sends no request. The loading dialog simply
					// closes, with no message shown to the user.
					if (!string.IsNullOrWhiteSpace(MilleMigliaCode))
					{
						var user = UserPersistence.GetStoredUser();
						var result = await APIService.SaveMilleMigliaCode(user.cliente.IDCliente.ToString(), user.cliente.ID_Azienda.ToString(),
							MilleMigliaCode);
						if (result.success)
						{
							// SetNewRootAsync is used here rather than PushAsync, so the home page
							// becomes the new root instead of being stacked on top of this page.
							await Navigator.SetNewRootAsync(Build.ViewModel(() =>
								new HomePageViewModel(Catalog.GetValue("SuccessInsertMilleMigliaCode"))));
						}
						else
						{
							UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("ErrorInsertMilleMigliaCode"))
							{
								BackgroundColor = System.Drawing.Color.Red
							});
						}
					}
				}

			}
		}

		private async Task OpenMilleMigliaPage()
		{
			// The URL is taken from the settings first. The catalog value is used when the
			// settings are missing or their URL is empty. The update-code page repeats this same
			// lookup.
			var milleMigliaMarketingUrl = SettingsPersistence.GetMilleMigliaSettings()?.MilleMigliaMarketingUrl ?? string.Empty;
			if (string.IsNullOrEmpty(milleMigliaMarketingUrl))
			{
				milleMigliaMarketingUrl = Catalog.GetValue("MilleMigliaMarketingUrl");
			}

			await Browser.OpenAsync(milleMigliaMarketingUrl, BrowserLaunchMode.SystemPreferred);
		}
	}
}
