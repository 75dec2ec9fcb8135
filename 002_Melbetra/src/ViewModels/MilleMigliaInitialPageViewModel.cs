/*
 * Backs the entry page for the MilleMiglia code. It loads two marketing texts and the stored code.
 * Its one command pushes the insert-code page when no code is stored, or the update-code page when
 * one is.
 */
#region Using Directives

using System;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using Melbetra.Views;
using Nostromo;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

#endregion

namespace Melbetra.ViewModels
{
	public class MilleMigliaInitialPageViewModel : BaseViewModel
	{
		public ICommand NavigateNextCommand { get; set; }
		private string milleMigliaCode;

		public string MilleMigliaCode
		{
			get => milleMigliaCode;
			set => this.RaiseAndSetIfChanged(ref milleMigliaCode, value);
		}

		public string MilleMigliaMarketingPageBigText { get; set; }
		public string MilleMigliaMarketingPageSmallText { get; set; }

		public MilleMigliaInitialPageViewModel()
		{
			NavigateNextCommand = ReactiveCommand.CreateFromTask(() => InsertCodePage());
			// Each text comes first from the stored MilleMiglia settings. If the settings object
			// is null or the value is empty, it falls back to the catalog value under the same
			// key.
			MilleMigliaMarketingPageBigText = SettingsPersistence.GetMilleMigliaSettings()?.MilleMigliaMarketingPageBigText ?? string.Empty;
			if (string.IsNullOrEmpty(MilleMigliaMarketingPageBigText))
			{
				MilleMigliaMarketingPageBigText = Catalog.GetValue("MilleMigliaMarketingPageBigText");
			}
			MilleMigliaMarketingPageSmallText = SettingsPersistence.GetMilleMigliaSettings()?.MilleMigliaMarketingPageSmallText ?? string.Empty;
			if (string.IsNullOrEmpty(MilleMigliaMarketingPageSmallText))
			{
				MilleMigliaMarketingPageSmallText = Catalog.GetValue("MilleMigliaMarketingPageSmallText");
			}
			// The navigation choice below reads this property, not the stored configuration
			// directly.
			MilleMigliaCode = ConfigurationPersistence.GetConfigurationValue("MilleMigliaCode");
		}

		private async Task InsertCodePage()
		{
			// A null or empty code leads to the insert page. Any other value, even one made only
			// of whitespace, leads to the update page.
			if (string.IsNullOrEmpty(MilleMigliaCode))
			{
				await Navigator.PushAsync(Build.ViewModel(() =>
					new MilleMigliaInsertCodePageViewModel()));
			}
			else
			{
				await Navigator.PushAsync(Build.ViewModel(() =>
					new MilleMigliaUpdateCodePageViewModel()));
			}
		}
	}
}
