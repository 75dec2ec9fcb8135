/*
 * Loads the passengers of one client and company from the passenger API and lets the user pick,
 * add or delete one. The list is kept twice: as raw Passeggeri records, used for lookups by id,
 * and as row models that each carry a delete command bound to their own id. In admin mode the
 * client and company ids come from the trip read at construction; otherwise they come from the
 * stored user, whose access token is used in both modes. Picking a passenger copies its data into
 * the stored trip and closes the modal. A confirmed, successful delete calls Appearing again,
 * which reloads the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Melbetra.Interfaces;
using Melbetra.Models;
using Nostromo;
using Nostromo.Interfaces;
using Nostromo.Navigation;
using Nostromo.Services;
using Newtonsoft.Json;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Melbetra.ViewModels
{
    public class ListaPasseggeriPageViewModel : BaseRegistrationViewModel
    {
        /// <summary>
        /// Stays null until Appearing gets a successful response, so SelectPasseggero and
        /// CallDeletePasseggero need a loaded list.
        /// </summary>
        private List<Passeggeri> listaPasseggeri;
        public List<Passeggeri> ListaPasseggeri
        {
            get => listaPasseggeri;
            set => this.RaiseAndSetIfChanged(ref listaPasseggeri, value);
        }

        private List<PasseggeriCellModel> listaPasseggeriCells;
        public List<PasseggeriCellModel> ListaPasseggeriCells
        {
            get => listaPasseggeriCells;
            set => this.RaiseAndSetIfChanged(ref listaPasseggeriCells, value);
        }

        /// <summary>
        /// Chooses whether client and company ids come from CurrentViaggio (true) or from the
        /// stored user (false).
        /// </summary>
        private bool isAdmin;

        public ICommand AddPasseggero { get; set; }
        public ICommand DeletePasseggero { get; set; }
        public IMelbetraPasseggeriAPI PasseggeriAPI { get; set; }
        public ViaggiModel CurrentViaggio { get; set; }
        public bool ShowCloseIcon { get; set; }

        public ListaPasseggeriPageViewModel(bool isAdmin, bool showBackIcon = true)
        {
            this.isAdmin = isAdmin;

            this.TitleFirstLine = Catalog.GetValue("PasseggeriSelezionaInserisci");
            AddPasseggero = ReactiveCommand.CreateFromTask(() => GoToNewPasseggero());

            // The API must be registered in the container before this view model is built, or the
            // cast has nothing to work on.
            this.PasseggeriAPI = (IMelbetraPasseggeriAPI)Container.Default.Resolve(typeof(IMelbetraPasseggeriAPI));
            this.CloseCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await Navigator.PopModalAsync(true);
            });

            // Read once here, so in admin mode later reloads and deletes use the ids of this
            // snapshot, not a fresh read of the stored trip.
            CurrentViaggio = ViaggioPersistence.GetStoredViaggio();
            ShowCloseIcon = true;
        }

        public async Task SelectPasseggero(int id)
        {
            // The id is expected to belong to a loaded row, since the passenger found here is used
            // without a check.
            Passeggeri passeggero = ListaPasseggeri.Where(m => m.IDPasseggero == id).FirstOrDefault();
            // A fresh read of the stored trip rather than CurrentViaggio, so changes saved since
            // construction are kept and only these fields are replaced.
            ViaggiModel viaggio = ViaggioPersistence.GetStoredViaggio();
            viaggio.Passeggero = passeggero.Passeggero;
            viaggio.CellularePasseggero = passeggero.Cellulare;
            // Only a non-empty passenger email replaces the trip email; otherwise the email
            // already on the trip stays.
            if (!string.IsNullOrEmpty(passeggero.Email))
            {
                viaggio.Email_cliente = passeggero.Email;
            }
            // Unlike the email, the note always replaces the trip description.
            viaggio.DescrizioneViaggio = passeggero.Note;        
            // The trip is stored before the modal is popped.
            ViaggioPersistence.SaveViaggio(viaggio);
            await Navigator.PopModalAsync(true);
        }

        public override async Task Appearing()
        {
            await base.Appearing();
            Registration user = UserPersistence.GetStoredUser();

            // For example, in admin mode with CurrentViaggio.ID_Cliente 42 the request carries
            // "42", whatever the stored user's own client id is.
            var clienteid = (isAdmin) ? CurrentViaggio.ID_Cliente.ToString() : user.cliente.IDCliente.ToString();
            var aziendaid = (isAdmin) ? CurrentViaggio.ID_Azienda.ToString() : user.cliente.ID_Azienda.ToString();

            PasseggeriRequest ListaPasseggeriRequest = new PasseggeriRequest
            {
                clienteid = clienteid,
                aziendaid = aziendaid,
                token = user.lrm.access_token,
                passeggerimodel = "",
            };
            // The call is synchronous, and an unsuccessful response leaves both lists as they
            // were.
            PasseggeriResponse ListaPasseggeriResponse = this.PasseggeriAPI.GetListaPasseggeri(ListaPasseggeriRequest);

            if (ListaPasseggeriResponse.success)
            {
                if (!string.IsNullOrEmpty(ListaPasseggeriResponse.payload))
                {
                    ListaPasseggeri = JsonConvert.DeserializeObject<List<Passeggeri>>(ListaPasseggeriResponse.payload);
                    // Each row captures its own p, so its delete command passes that row's
                    // IDPasseggero to CallDeletePasseggero.
                    ListaPasseggeriCells = ListaPasseggeri.Select(p => new PasseggeriCellModel
                    {
                        IDPasseggero = p.IDPasseggero,
                        Passeggero = p.Passeggero,
                        DeletePasseggero = ReactiveCommand.CreateFromTask(() => CallDeletePasseggero(p.IDPasseggero))
                    }).ToList();
                }
                else
                {
                    // A successful response with no payload means no passengers, so the list is
                    // set to empty rather than left null.
                    ListaPasseggeri = new List<Passeggeri>();
                }
            }
        }

        public async Task GoToNewPasseggero()
        {
            List<Country> countries;

            // The bundled country list is read again on every add and passed to the detail page
            // together with isAdmin.
            using (Stream stream = await FileSystem.OpenAppPackageFileAsync("countries.json"))
            using (StreamReader reader = new StreamReader(stream))
            {
                var text = await reader.ReadToEndAsync();
                countries = JsonConvert.DeserializeObject<List<Country>>(text);
            }

            await Navigator.PushAsync(Build.ViewModel(() => new PasseggeroDetailPageViewModel(countries, isAdmin)));
        }

        public async Task CallDeletePasseggero(int id)
        {
            // If the user cancels, nothing is sent and the list is not touched.
            bool answer = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("AskDeletePasseggero"), Catalog.GetValue("AskDeletePasseggeroTitle"), null, null, default);
            if (answer)
            {
                Passeggeri passeggero = ListaPasseggeri.Where(p => p.IDPasseggero == id).FirstOrDefault();
                Registration user = UserPersistence.GetStoredUser();
                // The whole passenger record is serialized and sent, with client and company ids
                // picked the same way as in Appearing.
                var serializedPasseggero = JsonConvert.SerializeObject(passeggero);
                var clienteid = (isAdmin) ? CurrentViaggio.ID_Cliente.ToString() : user.cliente.IDCliente.ToString();
                var aziendaid = (isAdmin) ? CurrentViaggio.ID_Azienda.ToString() : user.cliente.ID_Azienda.ToString();

                PasseggeriRequest PasseggeriRequest = new PasseggeriRequest
                {
                    clienteid = clienteid,
                    aziendaid = aziendaid,
                    token = user.lrm.access_token,
                    passeggerimodel = serializedPasseggero
                };
                PasseggeriResponse PasseggeriResponse = this.PasseggeriAPI.DeletePasseggero(PasseggeriRequest);
                if (PasseggeriResponse.success)
                {
                    // Reloads from the server, which rebuilds the rows and their delete commands.
                    await Appearing();
                }
            }
        }
    }
}
