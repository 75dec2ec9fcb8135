/*
 * Backs the start page, from which the user opens the email screen in one of three LoginMode
 * values. Load creates the commands, so they stay null until Load has run. Each handler reads the
 * bundled countries.json into a list of Country and pushes a new EmailLoginViewModel built from
 * the mode, that list and a company id. Registration and login pass the id given to the
 * constructor and send a tracking event first. AutistaLogin sends no event and always passes "1".
 */
using System;

using Melbetra.Services;

using Nostromo.Exceptions;

using ReactiveUI;

using System.Collections.Generic;

using System.Threading.Tasks;
using System.Windows.Input;
using Melbetra.Authentication;
using Nostromo.Interfaces;
using Nostromo.Navigation;
using Melbetra.Models;
using Xamarin.Essentials;
using Syncfusion.Data.Extensions;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.IO;

using System.Net.Http;
using System.Security.Cryptography;

using System.Reactive;

using DynamicData;
using RestSharp;
using Nostromo;
using Nostromo.Attributes;
using Syncfusion.SfListView.XForms;
using Syncfusion.ListView.XForms;
using Acr.UserDialogs;
using Melbetra.Interfaces;

namespace Melbetra.ViewModels {
    public class LoginPageViewModel : BaseViewModel
    {
        private readonly string idAzienda;

        string logo;
        public string LogoSource
        {
            get
            {
                return logo;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref logo, value);
            }
        }

        private int counterToStaging = 0;

        public ICommand ChangeAmbientToStagingCommand { get; set; }

        /// <summary>
        /// Both parameters are optional: idAzienda defaults to "1", and a null or empty logo falls
        /// back to the bundled "logo.png".
        /// </summary>
        public LoginPageViewModel(string idAzienda = "1", string logo = null)
        {
            this.idAzienda = idAzienda;
            LogoSource = String.IsNullOrEmpty(logo) ? "logo.png" : logo;
        }

        public override void Load()
        {
            // The base class's Load runs before the commands are created.
            base.Load();

            // Each command wraps an async handler through ReactiveCommand.CreateFromTask, so the
            // bound control awaits the whole read-and-navigate sequence.
            this.CmdNavToRegister = ReactiveCommand.CreateFromTask(this.NavToRegister);
            this.CmdNavToLogin = ReactiveCommand.CreateFromTask(this.NavToLogin);
            this.AutistaLoginCommand= ReactiveCommand.CreateFromTask(this.AutistaLogin);

            this.ChangeAmbientToStagingCommand = ReactiveCommand.Create(this.ChangeAmbientToStaging);
        }

        public ICommand CmdNavToRegister
        {
            get; set;
        }
        public ICommand CmdNavToLogin
        {
            get; set;
        }

        public ICommand AutistaLoginCommand
        {
            get; set;
        }

        private async Task ChangeAmbientToStaging()
        {
        }

        private async Task NavToRegister()
        {
            // The tracking event is sent before the countries file is read, so it is recorded even
            // if reading or navigation then fails.
            FirebaseTrackerService.SendEvent("Registrazione");

            List<Country> countries;
            // The whole file is read as text and deserialized in one step; the using blocks
            // dispose the reader and the stream once the list is built.
            using (var stream = await FileSystem.OpenAppPackageFileAsync("countries.json"))
            using (var reader = new StreamReader(stream))
            {
                var contents = await reader.ReadToEndAsync();
                countries = JsonConvert.DeserializeObject<List<Country>>(contents);
            }


            // The view model is passed as a factory lambda, and the list and company id it
            // captures were fixed when this handler ran.
            await this.Navigator.PushAsync(Nostromo.Build.ViewModel<EmailLoginViewModel>(() => new EmailLoginViewModel(LoginMode.Registrazione, countries, idAzienda)), true);
        }


        private async Task NavToLogin()
        {
            FirebaseTrackerService.SendEvent("Login");
            List<Country> countries;
            using (var stream = await FileSystem.OpenAppPackageFileAsync("countries.json"))
            using (var reader = new StreamReader(stream))
            {
                var contents = await reader.ReadToEndAsync();
                countries = JsonConvert.DeserializeObject<List<Country>>(contents);
            }

            // Same sequence as registration, differing only in the Login mode and the event name.
            await this.Navigator.PushAsync(Nostromo.Build.ViewModel<EmailLoginViewModel>(() => new EmailLoginViewModel(LoginMode.Login, countries, idAzienda)), true);
        }

        private async Task AutistaLogin()
        {
            List<Country> countries;
            using (var stream = await FileSystem.OpenAppPackageFileAsync("countries.json"))
            using (var reader = new StreamReader(stream))
            {
                var contents = await reader.ReadToEndAsync();
                countries = JsonConvert.DeserializeObject<List<Country>>(contents);
            }


            // Unlike the other two handlers, this passes the literal "1" as the company id rather
            // than the value given to the constructor.
            await this.Navigator.PushAsync(Nostromo.Build.ViewModel<EmailLoginViewModel>(() => new EmailLoginViewModel(LoginMode.Autista, countries, "1")), true);
        }

    }
}
