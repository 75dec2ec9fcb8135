/*
 * Shows a company record and wraps two base-class actions as commands: calling the number given as
 * the command parameter, and mailing the company's Email with an empty second argument.
 */
using System;
using System.Windows.Input;
using RalneTra.Models;
using ReactiveUI;

namespace Melbetra.ViewModels
{
    public class AziendaContactInfoViewModel : BaseViewModel
    {
        public Azienda Azienda { get; set; }
        public ICommand MakeCallToAziendaCommand { get; set; }
        public ICommand SendMailToAziendaCommand { get; set; }

        public AziendaContactInfoViewModel(Azienda azienda)
        {
            Azienda = azienda;
            MakeCallToAziendaCommand = ReactiveCommand.Create<string>((number) => MakeCall(number));
            // The lambda reads Azienda when the command runs, so a later change to the Azienda
            // property changes the address used.
            SendMailToAziendaCommand = ReactiveCommand.Create(async () => await SendMailTo(Azienda.Email, ""));
        }
    }
}
