/*
 * Backs the first Volare page. It shows two marketing texts and sends the user on to either the
 * insert-code page or the update-code page, depending on whether a membership code is already
 * stored.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Melbetra.ViewModels.Volare;
using Newtonsoft.Json;
using ReactiveUI;
using Xamarin.Forms;
using Nostromo;
using Nostromo.Navigation;
using Nostromo.Interfaces;

namespace Melbetra.ViewModels
{
    public class VolareInitialPageViewModel : BaseViewModel
    {
        public ICommand NavigateNextCommand { get; set; }

        private string volareCode;
        public string VolareCode
        {
           get => volareCode;
           set => this.RaiseAndSetIfChanged(ref volareCode, value);
        }

        public string VolareMarketingPageBigText { get; set; }
        public string VolareMarketingPageSmallText { get; set; }

        public VolareInitialPageViewModel()
        {
            this.NavigateNextCommand = ReactiveCommand.CreateFromTask(() => this.InsertCodePage());
            // The settings text is used when present. A missing settings object or an empty value
            // falls back to the Catalog string, and the small text below follows the same rule.
            this.VolareMarketingPageBigText = this.SettingsPersistence.GetVolareSettings()?.VolareMarketingPageBigText ?? string.Empty;
            if (string.IsNullOrEmpty(this.VolareMarketingPageBigText))
            {
                this.VolareMarketingPageBigText = Catalog.GetValue("VolareMarketingPageBigText");
            }

            this.VolareMarketingPageSmallText = this.SettingsPersistence.GetVolareSettings()?.VolareMarketingPageSmallText ?? string.Empty;
            if (string.IsNullOrEmpty(this.VolareMarketingPageSmallText))
            {
                this.VolareMarketingPageSmallText = Catalog.GetValue("VolareMarketingPageSmallText");
            }

            // Read once in the constructor. The property raises change notifications, so a bound
            // view picks up the value and can edit it.
            this.VolareCode = this.ConfigurationPersistence.GetConfigurationValue("VolareMembershipNumber");
        }

        private async Task InsertCodePage()
        {
            // Checks the current VolareCode when the command runs. A null or empty code pushes the
            // insert page; any other value pushes the update page.
            if (string.IsNullOrEmpty(this.VolareCode))
            {
                await this.Navigator.PushAsync(Build.ViewModel<VolareInsertCodePageViewModel>(() => new VolareInsertCodePageViewModel()));
            }
            else
            {
                await this.Navigator.PushAsync(Build.ViewModel<VolareUpdateCodePageViewModel>(() => new VolareUpdateCodePageViewModel()));
            }
        }
    }
}
