/*
 * Shows a deleted-trip page whose single command returns to the home page.
 */
using Nostromo;
using Nostromo.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;

using System.Reactive;
using ReactiveUI;
using Rg.Plugins.Popup.Services;
using Acr.UserDialogs;
using Melbetra.Helpers;

namespace Melbetra.ViewModels
{
    public class ViaggioEliminatoPageViewModel : BaseViewModel
    {
        public ICommand ReturnToHomeCommand { get; set; }

        public ViaggioEliminatoPageViewModel()
        {
            // SetNewRootAsync replaces the navigation root with a new home page built with an
            // empty string.
            ReturnToHomeCommand = ReactiveCommand.CreateFromTask(async () => { await Navigator.SetNewRootAsync(Build.ViewModel(() => new HomePageViewModel(""))); });

        }

    }
}
