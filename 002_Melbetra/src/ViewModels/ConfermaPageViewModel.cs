/*
 * Backs a confirmation screen that shows two lines of text and a button whose default command
 * makes a new home page the navigation root. Callers may replace the texts and the command after
 * construction.
 */
using Nostromo.Navigation;
using Nostromo;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Melbetra.ViewModels;

public class ConfermaPageViewModel : BaseViewModel
{
    public ICommand ReturnToHomeCommand { get; set; }
    public string FirstLineText { get; set; }
    public string SecondLineText { get; set; }
    public string ButtonText { get; set; }

    public ConfermaPageViewModel()
    {
        ReturnToHomeCommand = ReactiveUI.ReactiveCommand.CreateFromTask(() => GoHome());
        ButtonText = Catalog.GetValue("ButtonReturnToHomeText");
    }


    public async Task GoHome()
    {
        await Navigator.SetNewRootAsync(Build.ViewModel(() => new HomePageViewModel("")), true);
    }
}
