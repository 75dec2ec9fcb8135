/*
 * Builds the confirmation screen shown after a trip is booked, choosing texts by whether the
 * viewer is an admin. For a customer, the constructor appends a points message for each loyalty
 * program that has a stored code. It also adds an Up2You line when the stored user's first master
 * entry has PrezzoTotaleSlaves false. Admins get their own title and no extra lines. Appearing
 * loads company info into CurrentAzienda, and the return command either opens the admin summary of
 * the relevant trip or sets the home page as new root.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Melbetra.Authentication;
using Melbetra.Interfaces;
using Melbetra.Models;
using RalneTra.Models;
using Newtonsoft.Json;
using ReactiveUI;

namespace Melbetra.ViewModels
{
    public class ViaggioConfermatoPageViewModel : BaseViewModel
    {
        private bool isAdmin;
        /// <summary>
        /// Both ids default to -1. GoHomeOrCF treats only values above zero as given, and prefers
        /// idCliente over idViaggio.
        /// </summary>
        private int idCliente;
        private int idViaggio;

        public ICommand ReturnToHomeCommand { get; set; }
        public ICommand SendEmailCommand { get; set; }
        public ICommand MakeCallCommand { get; set; }
        public string FirstLineText { get; set; }
        public string SecondLineText { get; set; }
        public string ThirdLineText { get; set; }
        public string ButtonText { get; set; }
        public bool Up2YouOk { get; set; }
        public bool ShowUp2You { get; set; }
        public ViaggioConfermatoPageViewModel(decimal partnerPointsForTrip, bool isAdmin = false, int idCliente = -1, int idViaggio = -1)
        {
            this.isAdmin = isAdmin;
            this.idCliente = idCliente;
            this.idViaggio = idViaggio;

            ReturnToHomeCommand = ReactiveCommand.CreateFromTask(() => GoHomeOrCF());
            SendEmailCommand = ReactiveCommand.CreateFromTask(() => SendMailToAzienda());
            MakeCallCommand = ReactiveCommand.Create(() => MakeCallToMelbetra());
            FirstLineText = isAdmin ? Catalog.GetValue("ViaggioConfermatoAdminTitleFirstLineText") : Catalog.GetValue("ViaggioConfermatoTitleFirstLineText");
            SecondLineText = isAdmin ? string.Empty : Catalog.GetValue("ViaggioConfermatoTitleSecondLineText");
            ThirdLineText = string.Empty;
            Up2YouOk = false;
            ShowUp2You = true;

            ShowUp2You = false; 

            ButtonText = isAdmin ? Catalog.GetValue("ButtonRiepilogoViaggioText") : Catalog.GetValue("ButtonReturnToHomeText");

            if (!isAdmin)
            {
                // Each of the three programs follows one pattern. A non-blank stored code enables
                // it, the settings text overrides the catalog default when not blank, and the
                // formatted text is appended after a space. With template "{0} points" and 12.5
                // points, the line gains " 12.5 points", with the number formatted in the current
                // culture.
                string flyingBlueCode = ConfigurationPersistence.GetConfigurationValue("FlyingBlueCode");

                if (!string.IsNullOrWhiteSpace(flyingBlueCode))
                {
                    string flyingBlueText = SettingsPersistence.GetFlyingBlueSettings().FlyingBlueViaggioConfermatoPageSmallText;
                    flyingBlueText = string.IsNullOrWhiteSpace(flyingBlueText) ? Catalog.GetValue("FlyingBlueViaggioConfermatoPageSmallText") : flyingBlueText;
                    SecondLineText += $" {string.Format(flyingBlueText, partnerPointsForTrip)}";
                }

                string milleMigliaCode = ConfigurationPersistence.GetConfigurationValue("MilleMigliaCode");

                if (!string.IsNullOrWhiteSpace(milleMigliaCode))
                {
                    string milleMigliaText = SettingsPersistence.GetMilleMigliaSettings().MilleMigliaViaggioConfermatoPageSmallText;
                    milleMigliaText = string.IsNullOrWhiteSpace(milleMigliaText) ? Catalog.GetValue("MilleMigliaViaggioConfermatoPageSmallText") : milleMigliaText;
                    SecondLineText += $" {string.Format(milleMigliaText, partnerPointsForTrip)}";
                }

                string volareMembershipNumber = ConfigurationPersistence.GetConfigurationValue("VolareMembershipNumber");

                if (!string.IsNullOrWhiteSpace(volareMembershipNumber))
                {
                    string volareMembershipText = SettingsPersistence.GetVolareSettings().VolareViaggioConfermatoPageSmallText;
                    volareMembershipText = string.IsNullOrWhiteSpace(volareMembershipText) ? Catalog.GetValue("VolareViaggioConfermatoPageSmallText") : volareMembershipText;
                    SecondLineText += $" {string.Format(volareMembershipText, partnerPointsForTrip)}";
                }

                // The stored value must be a boolean string such as "True" or "False"; a missing
                // or other value makes bool.Parse throw.
                bool up2You = bool.Parse(ConfigurationPersistence.GetConfigurationValue("Up2You"));

                if (up2You)
                {
                    Registration _registration = UserPersistence.GetStoredUser();
                    // Only the first master entry is checked; a null or empty Master list skips
                    // the Up2You text.
                    if (_registration.userInfo.Master?.Any() == true && _registration.userInfo.Master.FirstOrDefault().PrezzoTotaleSlaves == false)
                    {
                        string rag = _registration.userInfo.Master.FirstOrDefault().RagioneSociale;
                        ThirdLineText = string.Format(Catalog.GetValue("Up2YouOkConfermatoPageText"), rag);
                        Up2YouOk = true;
                    }
                }
            }
        }

        public override async Task Appearing()
        {
            await base.Appearing();

            // The company is always requested with id "1". On failure, CurrentAzienda keeps its
            // previous value.
            ViaggiResponse response = await ViaggiAPIService.GetAziendaInfo("1");
            if (response.success)
            {
                CurrentAzienda = JsonConvert.DeserializeObject<Azienda>(response.payload.ToString());
            }
        }

        public async Task GoHomeOrCF()
        {
            if (isAdmin)
            {
                // Falls back to company 1 when no company is stored.
                var aziendaId = UserPersistence.GetStoredAzienda()?.Id ?? 1;
                // Local id that shadows the field; if it stays -1, the command does nothing.
                var idViaggio = -1;
                if (idCliente > 0)
                {
                    // Looks for the customer's trips from one year before now to one year after,
                    // and takes the one with the highest IDViaggio.
                    var viaggi = await ViaggiAPIService.GetViaggiAdmin(aziendaId.ToString(), DateTime.Now.AddYears(-1), DateTime.Now.AddYears(1), false);
                    var filteredViaggi = viaggi.Where(v => v.ID_Cliente == idCliente).OrderByDescending(v => v.IDViaggio).ToList();
                    if (filteredViaggi != null && filteredViaggi.Any())
                    {
                        idViaggio = filteredViaggi.First().IDViaggio;
                    }
                }
                else if (this.idViaggio > 0)
                {
                    idViaggio = this.idViaggio;
                }

                if (idViaggio != -1)
                {
                    var viaggio = await ViaggiAPIService.GetViaggio(idViaggio, aziendaId);
                    // A null trip also leaves the page unchanged.
                    if (viaggio != null)
                    {
                        // The trip is saved to persistence before the admin summary becomes the
                        // new root.
                        ViaggioPersistence.SaveViaggio(viaggio);
                        await Navigator.SetNewRootAsync(Nostromo.Build.ViewModel<BookingConfermaViewModel>(() => new BookingConfermaViewModel(RiepilogoViaggioMode.RiepilogoAdmin, "", true)));
                    }
                }
            }
            else
            {
                await Navigator.SetNewRootAsync(Nostromo.Build.ViewModel<HomePageViewModel>(() => new HomePageViewModel("")));
            }
        }
    }
}
