/*
 * Loads a company's notification settings when the page appears and sends the user's changes back
 * to the server. Appearing reads two flags, one for email and one for push, and the company's
 * collaborator groups, then fills the bindable properties from them. The enable/disable methods
 * compare the requested state with the server's current state, and UpdateGroupNotifications sends
 * one group back. Every call is keyed by the company id given to the constructor.
 */
using Melbetra.Models;
using Melbetra.Services;
using RalneTra.Models;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Melbetra.ViewModels
{
    public class GestioneNotificheAziendaPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Set once by the constructor and used by every service call; the APIService calls take it
        /// as text.
        /// </summary>
        private int aziendaId;
        private bool notificheMailEnabled;
        public bool NotificheMailEnabled
        {
            get => notificheMailEnabled;
            set => this.RaiseAndSetIfChanged(ref notificheMailEnabled, value);
        }

        private bool notifichePushEnabled;
        public bool NotifichePushEnabled
        {
            get => notifichePushEnabled; 
            set => this.RaiseAndSetIfChanged(ref notifichePushEnabled, value); 
        }

        private bool showGroups;       
        public bool ShowGroups
        {
            get => showGroups; 
            set => this.RaiseAndSetIfChanged(ref showGroups, value); 
        }

        private ObservableCollection<PartnerGroupModel> gruppi;   
        public ObservableCollection<PartnerGroupModel> Gruppi
        {
            get => gruppi;
            set => this.RaiseAndSetIfChanged(ref gruppi, value);
        }

        public GestioneNotificheAziendaPageViewModel(int aziendaId)
        {
            this.aziendaId = aziendaId;
            // Gruppi is created once here and after that is only cleared and refilled, so the view
            // keeps the same collection instance.
            Gruppi = new ObservableCollection<PartnerGroupModel>();
        }

        public override async Task Appearing()
        {
            await base.Appearing();

            // The two flags are read one after the other, email first, and each property raises a
            // change only when its value differs.
            NotificheMailEnabled = await AziendeAPIService.CheckNotificheEmailAbilitate(aziendaId);
            NotifichePushEnabled = await AziendeAPIService.CheckNotifichePushAbilitate(aziendaId);

            var gruppiNotifiche = await APIService.GetGruppiCollaboratori(aziendaId.ToString());
            // A group is dropped only when its GroupType is "b" in any case; a null GroupType
            // yields null, and null != true keeps the group.
            gruppiNotifiche = gruppiNotifiche.Where(g => g.GroupType?.ToLower().Equals("b") != true).ToList();

            // False when the filter leaves nothing, for example when every group has type "b".
            ShowGroups = gruppiNotifiche != null && gruppiNotifiche.Any();

            Gruppi.Clear();

            if (gruppiNotifiche != null && gruppiNotifiche.Any())
            {
                foreach (var gruppo in gruppiNotifiche)
                {
                    try
                    {
                        // The collection is emptied before each appearance refills it, so no
                        // group is listed twice.
                        Gruppi.Add(gruppo);
                    }
                    catch(Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// This is a switch on the server, not a set: it is turned over only when the server holds
        /// another state than the switch shows, as the switch also reports the state loaded into it.
        /// </summary>
        public async Task EnableDisableMailNotifications(bool enabled)
        {
            if (await AziendeAPIService.CheckNotificheEmailAbilitate(aziendaId) != enabled)
            {
                await AziendeAPIService.SwitchAbilitazioneNotificheEmail(aziendaId);
            }
        }

        public async Task EnableDisablePushNotifications(bool enabled)
        {
            // As with mail, it reads the push state first and switches only on a mismatch;
            // enabled=true against a server false makes one switch call.
            if (await AziendeAPIService.CheckNotifichePushAbilitate(aziendaId) != enabled)
            {
                await AziendeAPIService.SwitchAbilitazioneNotifichePush(aziendaId);
            }
        }

        public async Task UpdateGroupNotifications(PartnerGroupModel gruppo)
        {
            // Sends the group model as the view left it, with the company id as text; the outcome
            // of the call is not checked here.
            await APIService.UpdateGruppo(gruppo, aziendaId.ToString());
        }
    }
}
