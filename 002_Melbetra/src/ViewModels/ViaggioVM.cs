/*
 * Backs a trip form. It holds the trip being edited in ViaggioItem, fills the drop-down lists from
 * the IMelbetraWS service and preselects the entry that matches each trip field. It then sends the
 * trip back as a flat key-to-value dictionary. Initialize must run after ViaggioItem is set: it
 * picks the service type, starts the list loads, waits for the vehicle categories and the
 * booking-hour parameters, then raises ViaggioVMLoaded. Each save method inserts when
 * ViaggioItem.IDViaggio is 0 and updates otherwise, through four helpers that turn the HTTP reply
 * into a bool. OldAutistaId and OldSelectedAutistaItem keep the driver seen at load time, so an
 * update can report the old and new driver ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Melbetra.Interfaces;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Melbetra.ViewModels
{
    /// <summary>
    /// Every bindable property below follows one pattern. The setter stores the value and raises
    /// PropertyChanged with the property name only when the new value differs under !=, so
    /// assigning the same object again sends no notification. The Selected*Item properties are the
    /// current picker choices, and the matching collections are the picker sources.
    /// </summary>
    public class ViaggioVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Web service client used by every load, save and assign method. The constructor resolves
        /// it from the shared container.
        /// </summary>
        public IMelbetraWS MelbetraWS { get; set; }
        /// <summary>
        /// Gives the logged-in user. Initialize and SaveViaggioCliente read its cliente.
        /// SaveViaggioCliente also checks its autista to tell a customer edit from a driver edit.
        /// </summary>
        public IUserPersistence UserPersistence { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ViaggioInsertedSuccess;
        public event EventHandler ViaggioInsertedFail;
        public event EventHandler ViaggioUpdatedSuccess;
        public event EventHandler ViaggioUpdatedFail;
        public event EventHandler ViaggioLoadFail;
        public event EventHandler ViaggioAssegnatoSuccess;
        public event EventHandler ViaggioAssegnatoFail;
        /// <summary>
        /// Raised by RiprendiViaggioCondiviso with a ViaggioModelEventArgs carrying ViaggioItem. It
        /// is invoked directly, so a handler must be attached before that call, as with
        /// ViaggioRipresoFail.
        /// </summary>
        public event EventHandler ViaggioRipresoSuccess;
        public event EventHandler ViaggioRipresoFail;
        /// <summary>
        /// Payment id that every save adds to its dictionary only when it is greater than 0. The
        /// default 0 leaves the key out.
        /// </summary>
        public int IdPagamentoNexi { get; set; }
        private DropDownModule _SelectedTipoServizioItem;
        private string _CatMezzoIcon;
        private DropDownModule _SelectedCatMezziItem;
        private ObservableCollection<DropDownModule> _ModPagamento;
        private DropDownModule _SelectedModPagamentoItem;
        private ObservableCollection<DropDownModule> _Mezzi;
        private DropDownModule _SelectedMezzoItem;
        private ObservableCollection<DropDownModule> _Aziende;
        private DropDownModule _SelectedAziendaItem;
        private DropDownModule _SelectedCommessaItem;
        private DropDownModule _SelectedCdcItem;
        private ObservableCollection<DropDownModule> _Autisti;
        private ObservableCollection<DropDownModule> _AutistiCollaboratori;
        private DropDownModule _SelectedAutistaItem;
        /// <summary>
        /// Driver choice captured when LoadDDAutisti ran. SaveViaggioRicevuto compares it with the
        /// current choice to detect a driver change.
        /// </summary>
        private DropDownModule _OldSelectedAutistaItem;
        private DropDownModule _SelectedAutistaCollaboratoreItem;
        /// <summary>
        /// Collaborator found when LoadDDAutistiCollaboratori ran, or a "-1" placeholder when none
        /// matched.
        /// </summary>
        private DropDownModule _OldSelectedAutistaCollaboratoreItem;
        private ObservableCollection<DropDownModule> _Clienti;
        private DropDownModule _SelectedClienteItem;
        /// <summary>
        /// Typed as TipoServizi rather than DropDownModule, unlike the other lists.
        /// </summary>
        private ObservableCollection<TipoServizi> _Disposizioni;
        private TipoServizi _SelectedDisposizioneItem;
        /// <summary>
        /// Set from the constructor argument. The save methods choose insert or update from
        /// ViaggioItem.IDViaggio, not from this value.
        /// </summary>
        public int IDViaggio { get; set; }
        public string ValidationError { get; set; }
        /// <summary>
        /// Set by Initialize to "Nuovo Viaggio" when the trip id is 0, or to the id in parentheses
        /// otherwise, e.g. "Viaggio (42)". It is a plain auto-property with no change notification,
        /// so it has to be read after Initialize.
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Booking-hour settings keyed InizioViaggio, InizioNotte and FineNotte. SaveViaggioCliente
        /// reads them when the customer configuration lacks its own times.
        /// GetInserimentoViaggiParameters either adds to this dictionary or replaces it.
        /// </summary>
        public Dictionary<string, object> Params { get; set; }

        /// <summary>
        /// Chosen service type from TipiServizi, or a "-1" placeholder that SelectTipoServizio sets
        /// when ViaggioItem.TD matches neither entry.
        /// </summary>
        public DropDownModule SelectedTipoServizioItem
        {
            get
            {
                try
                {
                    return _SelectedTipoServizioItem;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            set
            {
                if (_SelectedTipoServizioItem != value)
                {
                    _SelectedTipoServizioItem = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SelectedTipoServizioItem"));
                    }
                }
            }
        }

        /// <summary>
        /// Icon file name for the selected vehicle category. Only SetCatMezzoIcon writes it,
        /// through the private setter.
        /// </summary>
        public string CatMezzoIcon
        {
            get => _CatMezzoIcon;
            private set
            {
                if (_CatMezzoIcon != value)
                {
                    _CatMezzoIcon = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("CatMezzoIcon"));
                    }
                }
            }
        }

        public DropDownModule SelectedCatMezziItem
        {
            get
            {
                return _SelectedCatMezziItem;
            }
            set
            {
                if (_SelectedCatMezziItem != value)
                {
                    _SelectedCatMezziItem = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SelectedCatMezziItem"));
                    }
                    // The icon is recomputed only when the selection actually changes. A null
                    // selection passes null, which SetCatMezzoIcon maps to the default icon.
                    SetCatMezzoIcon(value?.ID);
                }
            }
        }
        /// <summary>
        /// Maps a category id to an icon. The four known ids e.png, s.png, v.png and b.png are used
        /// as the file name itself; anything else, null included, gives "blu.png". Example: "v.png"
        /// stays "v.png", while "-1" becomes "blu.png".
        /// </summary>
        private void SetCatMezzoIcon(string id)
        {
            try
            {
                if (id == "e.png"
                    || id == "s.png"
                    || id == "v.png"
                    || id == "b.png"/*bus*/)
                {
                    CatMezzoIcon = id;
                }
                else
                {
                    CatMezzoIcon = "blu.png";
                }
            }
            catch
            {
                CatMezzoIcon = "blu.png";
            }
        }

        /// <summary>
        /// Payment methods for the picker. LoadDDModPagamentoCliente and LoadDDModPagamento replace
        /// it as a whole, so the PropertyChanged here is what refreshes a bound list.
        /// </summary>
        public ObservableCollection<DropDownModule> ModPagamento
        {
            get
            {
                return _ModPagamento;
            }
            set
            {
                if (_ModPagamento != value)
                {
                    _ModPagamento = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("ModPagamento"));
                    }
                }
            }
        }

        public DropDownModule SelectedModPagamentoItem
        {
            get
            {
                return _SelectedModPagamentoItem;
            }
            set
            {
                if (_SelectedModPagamentoItem != value)
                {
                    _SelectedModPagamentoItem = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SelectedModPagamentoItem"));
                    }
                }
            }
        }

        /// <summary>
        /// _ViaggioItem is declared as a private auto-property rather than a field. ViaggioItem
        /// wraps it with change notification.
        /// </summary>
        private ViaggiModel _ViaggioItem { get; set; }
        /// <summary>
        /// Trip being edited. Initialize and the load, select and save methods all read it, so it
        /// must be assigned before any of them runs.
        /// </summary>
        public ViaggiModel ViaggioItem
        {
            get
            {
                return _ViaggioItem;
            }
            set
            {
                if (_ViaggioItem != value)
                {
                    _ViaggioItem = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("ViaggioItem"));
                    }
                }
            }
        }
        /// <summary>
        /// Raised at the end of Initialize with a ViaggioModelEventArgs carrying ViaggioItem. It
        /// comes after the awaited loads, but possibly before the async void list loads have
        /// finished.
        /// </summary>
        public event EventHandler ViaggioVMLoaded;
        /// <summary>
        /// Vehicle list. LoadDDMezzi puts a "-1" "Seleziona Mezzo" entry first.
        /// </summary>
        public ObservableCollection<DropDownModule> Mezzi
        {
            get
            {
                return _Mezzi;
            }
            set
            {
                if (_Mezzi != value)
                {
                    _Mezzi = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Mezzi"));
                    }
                }
            }
        }

        public DropDownModule SelectedMezzoItem
        {
            get
            {
                return _SelectedMezzoItem;
            }
            set
            {
                if (_SelectedMezzoItem != value)
                {
                    _SelectedMezzoItem = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SelectedMezzoItem"));
                    }
                }
            }
        }

        /// <summary>
        /// Companies a trip can be handed to. AssegnaViaggioCollabora converts the selected entry's
        /// ID to int.
        /// </summary>
        public ObservableCollection<DropDownModule> Aziende
        {
            get
            {
                return _Aziende;
            }
            set
            {
                if (_Aziende != value)
                {
                    _Aziende = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Aziende"));
                    }
                }
            }
        }

        public DropDownModule SelectedAziendaItem
        {
            get
            {
                return _SelectedAziendaItem;
            }
            set
            {
                if (_SelectedAziendaItem != value)
                {
                    _SelectedAziendaItem = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SelectedAziendaItem"));
                    }
                }
            }
        }

        /// <summary>
        /// Its backing field starts as an empty collection, so the list is non-null even before
        /// LoadDDCommesse runs.
        /// </summary>
        public ObservableCollection<DropDownModule> Commesse
        {
            get
            {
                return _Commesse;
            }
            set
            {
                if (_Commesse != value)
                {
                    _Commesse = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Commesse"));
                    }
                }
            }
        }
        public DropDownModule SelectedCommessaItem
        {
            get
            {
                return _SelectedCommessaItem;
            }
            set
            {
                if (_SelectedCommessaItem != value)
                {
                    _SelectedCommessaItem = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SelectedCommessaItem"));
                    }
                }
            }
        }

        /// <summary>
        /// Like Commesse, backed by a field that starts as an empty collection until LoadDDCdc
        /// replaces it.
        /// </summary>
        public ObservableCollection<DropDownModule> Cdc
        {
            get
            {
                return _Cdc;
            }
            set
            {
                if (_Cdc != value)
                {
                    _Cdc = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Cdc"));
                    }
                }
            }
        }

        public DropDownModule SelectedCdcItem
        {
            get
            {
                return _SelectedCdcItem;
            }
            set
            {
                if (_SelectedCdcItem != value)
                {
                    _SelectedCdcItem = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SelectedCdcItem"));
                    }
                }
            }
        }

        /// <summary>
        /// Driver list with a "-1" "Seleziona autista" entry first, filled by LoadDDAutisti.
        /// </summary>
        public ObservableCollection<DropDownModule> Autisti
        {
            get
            {
                return _Autisti;
            }
            set
            {
                if (_Autisti != value)
                {
                    _Autisti = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Autisti"));
                    }
                }
            }
        }

        /// <summary>
        /// Collaborator list, the source for SelectedAutistaCollaboratoreItem, which
        /// AssegnaViaggioCollInterno sends.
        /// </summary>
        public ObservableCollection<DropDownModule> AutistiCollaboratori
        {
            get
            {
                return _AutistiCollaboratori;
            }
            set
            {
                if (_AutistiCollaboratori != value)
                {
                    _AutistiCollaboratori = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("AutistiCollaboratori"));
                    }
                }
            }
        }

        /// <summary>
        /// SaveViaggioRicevuto and SaveInviaViaggioRicevuto send this choice's ID as ID_Autista,
        /// with the "-1" placeholder turned into null.
        /// </summary>
        public DropDownModule SelectedAutistaItem
        {
            get
            {
                return _SelectedAutistaItem;
            }
            set
            {
                if (_SelectedAutistaItem != value)
                {
                    _SelectedAutistaItem = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SelectedAutistaItem"));
                    }
                }
            }
        }

        public DropDownModule OldSelectedAutistaItem
        {
            get
            {
                return _OldSelectedAutistaItem;
            }
            set
            {
                if (_OldSelectedAutistaItem != value)
                {
                    _OldSelectedAutistaItem = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("OldSelectedAutistaItem"));
                    }
                }
            }
        }
        /// <summary>
        /// Driver id as text at load time, "-1" when the trip had none. The admin saves compare it
        /// with the current ViaggioItem.ID_Autista and move it forward after a successful
        /// driver-change save.
        /// </summary>
        public string OldAutistaId { get; set; }
        public DropDownModule SelectedAutistaCollaboratoreItem
        {
            get
            {
                return _SelectedAutistaCollaboratoreItem;
            }
            set
            {
                if (_SelectedAutistaCollaboratoreItem != value)
                {
                    _SelectedAutistaCollaboratoreItem = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SelectedAutistaCollaboratoreItem"));
                    }
                }
            }
        }


        public DropDownModule OldSelectedAutistaCollaboratoreItem
        {
            get
            {
                return _OldSelectedAutistaCollaboratoreItem;
            }
            set
            {
                if (_OldSelectedAutistaCollaboratoreItem != value)
                {
                    _OldSelectedAutistaCollaboratoreItem = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("OldSelectedAutistaCollaboratoreItem"));
                    }
                }
            }
        }

        public ObservableCollection<DropDownModule> Clienti
        {
            get
            {
                return _Clienti;
            }
            set
            {
                if (_Clienti != value)
                {
                    _Clienti = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Clienti"));
                    }
                }
            }
        }

        public DropDownModule SelectedClienteItem
        {
            get
            {
                return _SelectedClienteItem;
            }
            set
            {
                if (_SelectedClienteItem != value)
                {
                    _SelectedClienteItem = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SelectedClienteItem"));
                    }
                }
            }
        }

        public ObservableCollection<TipoServizi> Disposizioni
        {
            get
            {
                return _Disposizioni;
            }
            set
            {
                if (_Disposizioni != value)
                {
                    _Disposizioni = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Disposizioni"));
                    }
                }
            }
        }

        public TipoServizi SelectedDisposizioneItem
        {
            get
            {
                return _SelectedDisposizioneItem;
            }
            set
            {
                if (_SelectedDisposizioneItem != value)
                {
                    _SelectedDisposizioneItem = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SelectedDisposizioneItem"));
                    }
                }
            }
        }

        /// <summary>
        /// Fixed service types: ID 57 for Transfer and 2 for Disposizione. These are the same TD
        /// values the save methods test, and SelectTipoServizio matches these IDs as integers.
        /// </summary>
        public ObservableCollection<DropDownModule> TipiServizi { get; } = new ObservableCollection<DropDownModule>
        {
            new DropDownModule { Desc="Transfer", ID="57" },
            new DropDownModule { Desc="Disposizione", ID="2" },
        };
        /// <summary>
        /// Same categories as CatMezzi minus the b.png entry. SelectCatMezziCliente picks from this
        /// list.
        /// </summary>
        public ObservableCollection<DropDownModule> CatMezziCliente { get; } = new ObservableCollection<DropDownModule>();
        /// <summary>
        /// All vehicle categories. Both category lists are get-only; LoadDDCategorieMezzo clears
        /// and refills them in place, so bound controls keep the same instance.
        /// </summary>
        public ObservableCollection<DropDownModule> CatMezzi { get; } = new ObservableCollection<DropDownModule>();
        /// <summary>
        /// Created up front so Commesse and Cdc are non-null before their loaders run.
        /// </summary>
        private ObservableCollection<DropDownModule> _Commesse = new ObservableCollection<DropDownModule>();
        private ObservableCollection<DropDownModule> _Cdc = new ObservableCollection<DropDownModule>();

        /// <summary>
        /// Resolves both services from the shared container and stores the id; ID_Viaggio defaults
        /// to 0. ViaggioItem is not set here and must be assigned before Initialize.
        /// </summary>
        public ViaggioVM(int ID_Viaggio = 0)
        {
            MelbetraWS = (IMelbetraWS)Nostromo.Container.Default.Resolve(typeof(IMelbetraWS));
            UserPersistence = (IUserPersistence)Nostromo.Container.Default.Resolve(typeof(IUserPersistence));
            IDViaggio = ID_Viaggio;
        }

        /// <summary>
        /// Prepares the form for ViaggioItem. Only LoadDDCategorieMezzo and
        /// GetInserimentoViaggiParameters are awaited; the payment, vehicle, disposition and driver
        /// loaders are async void and finish on their own. Any exception is swallowed, and
        /// ViaggioVMLoaded is then not raised.
        /// </summary>
        public async Task Initialize()
        {
            try
            {
                // Snapshot of the current driver taken before any edit. ID_Autista 12 gives "12",
                // and null leaves "-1".
                OldAutistaId = "-1";
                if (ViaggioItem.ID_Autista.HasValue)
                {
                    OldAutistaId = ViaggioItem.ID_Autista.Value.ToString();
                }
                Title = ViaggioItem == null || ViaggioItem.IDViaggio == 0 ? "Nuovo Viaggio" : $"Viaggio ({ViaggioItem.IDViaggio.ToString()})";
                // Works on the fixed TipiServizi list, so it runs synchronously.
                SelectTipoServizio();
                // Payment methods are loaded for the logged-in user's customer, not for
                // ViaggioItem.ID_Cliente.
                int iDCliente = UserPersistence.GetStoredUser().cliente.IDCliente;
                LoadDDModPagamentoCliente(iDCliente);
                LoadDDMezzi();
                LoadDDDisposizioni();
                LoadDDAutisti();
                // Awaited because SelectCatMezziCliente below searches CatMezziCliente, which this
                // call fills.
                await LoadDDCategorieMezzo();
                var clienteUser = new ClientiModel();
                clienteUser = UserPersistence.GetStoredUser().cliente;

                // Uses the customer list, which has no b.png entry. A trip whose category is b.png
                // therefore ends up with a null selection here.
                SelectCatMezziCliente();
                // Awaited so Params holds the booking hours before SaveViaggioCliente may need
                // them.
                await GetInserimentoViaggiParameters();
                ViaggioVMLoaded(this, new ViaggioModelEventArgs { Viaggio = ViaggioItem });
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Replaces ModPagamento with the customer's payment methods. It selects the entry whose
        /// Desc equals ViaggioItem.ModalitaPagamento, because the trip stores the description text.
        /// If nothing matches and nothing was selected before, a "-1" placeholder with an empty
        /// Desc is selected. A null reply leaves the selection untouched. Being async void, it
        /// cannot be awaited by callers.
        /// </summary>
        public async void LoadDDModPagamentoCliente(int IDCliente)
        {
            this.ModPagamento = await MelbetraWS.GetModPagamentoClienteDD(IDCliente);

            if (this.ModPagamento != null)
            {
                foreach (DropDownModule item in this.ModPagamento)
                {
                    if (item.Desc == this.ViaggioItem.ModalitaPagamento)
                    {
                        this.SelectedModPagamentoItem = item;
                        break;
                    }
                }

                if (this.SelectedModPagamentoItem == null)
                {
                    this.SelectedModPagamentoItem = new DropDownModule() { ID = "-1", Desc = "" };
                }
            }
        }

        /// <summary>
        /// Same selection logic as LoadDDModPagamentoCliente, but over the full payment list from
        /// GetModPagamentoDD rather than the customer's own list.
        /// </summary>
        public async void LoadDDModPagamento()
        {
            this.ModPagamento = await MelbetraWS.GetModPagamentoDD();


            if (this.ModPagamento != null)
            {
                foreach (DropDownModule item in this.ModPagamento)
                {
                    if (item.Desc == this.ViaggioItem.ModalitaPagamento)
                    {
                        this.SelectedModPagamentoItem = item;
                        break;
                    }
                }

                if (this.SelectedModPagamentoItem == null)
                {
                    this.SelectedModPagamentoItem = new DropDownModule() { ID = "-1", Desc = "" };
                }
            }
        }

        /// <summary>
        /// Loads vehicles, puts a "-1" "Seleziona Mezzo" entry first and selects the vehicle whose
        /// numeric ID equals ViaggioItem.ID_Mezzo.
        /// </summary>
        public async void LoadDDMezzi()
        {
            Mezzi = await MelbetraWS.GetMezziDD();
            DropDownModule a = new DropDownModule() { ID = "-1", Desc = "Seleziona Mezzo" };

            // A null or empty reply inserts and selects nothing, so the previous selection stays.
            if (Mezzi?.Any() == true)
            {
                // Checking the first ID keeps the placeholder from being added a second time when
                // the service returns a list that already starts with "-1".
                if (Mezzi[0].ID != "-1")
                {
                    Mezzi.Insert(0, a);
                }



                if (Mezzi != null)
                {
                    foreach (DropDownModule item in this.Mezzi)
                    {
                        // IDs are parsed as integers, so they must be numeric; the placeholder
                        // parses to -1. A null ID_Mezzo matches no entry, because comparing an int
                        // with a null int? is false.
                        if (Convert.ToInt32(item.ID) == ViaggioItem.ID_Mezzo)
                        {
                            this.SelectedMezzoItem = item;
                            break;
                        }
                    }

                    // The fallback is a new "-1" object with an empty Desc, not the same instance
                    // as the "Seleziona Mezzo" entry at the head of Mezzi.
                    if (this.SelectedMezzoItem == null)
                    {
                        this.SelectedMezzoItem = new DropDownModule() { ID = "-1", Desc = "" };
                    }
                }
            }
        }

        /// <summary>
        /// Clears both category lists first, so a repeated call does not duplicate entries. It then
        /// fills them from the service or, when the service returns null, from four built-in
        /// entries whose IDs are icon file names.
        /// </summary>
        public async Task LoadDDCategorieMezzo()
        {
            this.CatMezzi.Clear();
            this.CatMezziCliente.Clear();
            // The ?? only covers a null result. An empty array from the service leaves both lists
            // empty.
            var catMezzi = await MelbetraWS.GetCategorieMezziDD()
                ?? new DropDownModule[]
                {
                    new DropDownModule { Desc="Classe E", ID="e.png"},
                    new DropDownModule { Desc="Classe S", ID="s.png"},
                    new DropDownModule { Desc="Van", ID="v.png"},
                    new DropDownModule { Desc="Bus", ID="b.png"},
                };
            foreach (var item in catMezzi)
            {
                this.CatMezzi.Add(item);
                // Every category goes into CatMezzi, and all but b.png also go into
                // CatMezziCliente. With the four built-in entries, CatMezzi gets 4 items and
                // CatMezziCliente gets 3.
                if (item.ID != "b.png")
                {
                    this.CatMezziCliente.Add(item);
                }
            }
        }

        /// <summary>
        /// Picks the category from CatMezzi. Categoria wins over CatMezzo; if both are null or
        /// empty, the id "-1" is searched. No match sets SelectedCatMezziItem to null. Example:
        /// Categoria "" and CatMezzo "s.png" select the entry with ID "s.png".
        /// </summary>
        public void SelectCatMezzi()
        {
            string id = "-1";
            if (!string.IsNullOrEmpty(this.ViaggioItem.Categoria))
            {
                id = this.ViaggioItem.Categoria;
            }
            else if (!string.IsNullOrEmpty(this.ViaggioItem.CatMezzo))
            {
                id = this.ViaggioItem.CatMezzo;
            }
            this.SelectedCatMezziItem = this.CatMezzi
                .FirstOrDefault(i => i.ID == id);
        }
        /// <summary>
        /// Same lookup as SelectCatMezzi, but over CatMezziCliente, so a trip in category b.png
        /// gets null here.
        /// </summary>
        public void SelectCatMezziCliente()
        {
            string id = "-1";
            if (!string.IsNullOrEmpty(this.ViaggioItem.Categoria))
            {
                id = this.ViaggioItem.Categoria;
            }
            else if (!string.IsNullOrEmpty(this.ViaggioItem.CatMezzo))
            {
                id = this.ViaggioItem.CatMezzo;
            }
            this.SelectedCatMezziItem = this.CatMezziCliente
                .FirstOrDefault(i => i.ID == id);
        }


        /// <summary>
        /// Unlike the two payment loaders, which match on Desc, this matches item.ID against
        /// ViaggioItem.ModalitaPagamento. It works on whatever ModPagamento currently holds and
        /// does not call the service.
        /// </summary>
        public void SelectModPagamento()
        {

            if (this.ModPagamento != null)
            {
                foreach (DropDownModule item in this.ModPagamento)
                {
                    if (item.ID == this.ViaggioItem.ModalitaPagamento)
                    {
                        this.SelectedModPagamentoItem = item;
                        break;
                    }
                }

                if (this.SelectedModPagamentoItem == null)
                {
                    this.SelectedModPagamentoItem = new DropDownModule() { ID = "-1", Desc = "" };
                }
            }
        }
        /// <summary>
        /// Selects the TipiServizi entry whose ID, as an integer, equals ViaggioItem.TD; TD 57
        /// selects Transfer. Any other TD, such as 3, gets the "-1" placeholder, but only if
        /// nothing was selected before.
        /// </summary>
        public void SelectTipoServizio()
        {
            if (this.TipiServizi != null)
            {
                foreach (DropDownModule item in this.TipiServizi)
                {
                    if (Convert.ToInt32(item.ID) == this.ViaggioItem.TD)
                    {
                        this.SelectedTipoServizioItem = item;
                        break;
                    }
                }

                if (this.SelectedTipoServizioItem == null)
                {
                    this.SelectedTipoServizioItem = new DropDownModule() { ID = "-1", Desc = "" };
                }
            }

        }

        public async void LoadDDDisposizioni()
        {
            // Sets Disposizioni to null, which raises PropertyChanged only when a list was held
            // before.
            this.Disposizioni = null;

            if (this.Disposizioni != null)
            {
                foreach (TipoServizi item in this.Disposizioni)
                {

                    if (Convert.ToInt32(item.IDTipoServizio) == this.ViaggioItem.ID_Tipo_Servizio)
                    {
                        this.SelectedDisposizioneItem = item;
                        break;
                    }
                }

                if (this.SelectedDisposizioneItem == null)
                {
                    this.SelectedDisposizioneItem = new TipoServizi()
                    {
                        IDTipoServizio = -1,
                        ID_Azienda = -1,
                        Descrizione = "",
                        TipoServizio = "",
                        Eliminato = false,
                        IsDisposizione = true,
                        Km = 0,
                        Ore = 0
                    };
                }
            }
        }

        /// <summary>
        /// Loads drivers, puts a "-1" "Seleziona autista" entry first unless the list already
        /// starts with one, and selects the driver matching ViaggioItem.ID_Autista.
        /// SelectedAutistaItem and OldSelectedAutistaItem receive the same instance, which is how
        /// SaveViaggioRicevuto later spots a change with !=.
        /// </summary>
        public async void LoadDDAutisti()
        {
            this.Autisti = await MelbetraWS.GetAutistiDD();
            if (Autisti != null)
            {
                var a = new DropDownModule() { ID = "-1", Desc = "Seleziona autista" };

                if (Autisti[0].ID != "-1")
                {
                    Autisti.Insert(0, a);
                }



                if (Autisti != null)
                {
                    foreach (DropDownModule item in Autisti)
                    {
                        if (Convert.ToInt32(item.ID) == ViaggioItem.ID_Autista)
                        {
                            SelectedAutistaItem = item;
                            OldSelectedAutistaItem = item;
                            break;
                        }
                    }

                    // The fallback creates two separate placeholder objects, both with ID "-1".
                    // Because OldSelectedAutistaItem.ID is then "-1", the received-trip saves
                    // treat the trip as having had no driver.
                    if (this.SelectedAutistaItem == null)
                    {
                        this.SelectedAutistaItem = new DropDownModule() { ID = "-1", Desc = "" };
                        OldSelectedAutistaItem = new DropDownModule() { ID = "-1", Desc = "" };
                    }
                }
            }
        }

        /// <summary>
        /// Collaborator list with a "-1" "Seleziona collaboratore" entry first. The match uses
        /// ViaggioItem.ID_Autista, the same trip field as the driver list, and it sets both the
        /// current and the old collaborator choice.
        /// </summary>
        public async void LoadDDAutistiCollaboratori()
        {
            this.AutistiCollaboratori = await MelbetraWS.GetAutistiCollaboratoriDD();

            DropDownModule a = new DropDownModule() { ID = "-1", Desc = "Seleziona collaboratore" };

            if (this.AutistiCollaboratori[0].ID != "-1")
            {
                this.AutistiCollaboratori.Insert(0, a);
            }

            if (this.AutistiCollaboratori != null)
            {
                foreach (DropDownModule item in this.AutistiCollaboratori)
                {
                    if (Convert.ToInt32(item.ID) == this.ViaggioItem.ID_Autista)
                    {
                        this.SelectedAutistaCollaboratoreItem = item;
                        this.OldSelectedAutistaCollaboratoreItem = item;
                        break;
                    }
                }

                if (this.SelectedAutistaCollaboratoreItem == null)
                {
                    this.SelectedAutistaCollaboratoreItem = new DropDownModule() { ID = "-1", Desc = "" };
                    this.OldSelectedAutistaCollaboratoreItem = new DropDownModule() { ID = "-1", Desc = "" };
                }
            }
        }

        /// <summary>
        /// Returns a Task, unlike most loaders, so callers can await the list. It matches each
        /// item.ID against ViaggioItem.Commessa as strings. When nothing matched and nothing was
        /// selected before, it selects a "-1" placeholder.
        /// </summary>
        public async Task LoadDDCommesse(ClientiModel cm)
        {
            this.Commesse = await MelbetraWS.GetCommesseClienteDD(cm);

            if (this.Commesse != null)
            {
                foreach (DropDownModule item in this.Commesse)
                {
                    if (item.ID == this.ViaggioItem.Commessa)
                    {
                        this.SelectedCommessaItem = item;
                        break;
                    }
                }

                if (this.SelectedCommessaItem == null)
                {
                    this.SelectedCommessaItem = new DropDownModule() { ID = "-1", Desc = "" };
                }
            }
        }

        /// <summary>
        /// Same shape as LoadDDCommesse, matching the Cdc IDs against ViaggioItem.cdc as strings.
        /// </summary>
        public async Task LoadDDCdc(ClientiModel cm)
        {
            this.Cdc = await MelbetraWS.GetCdcClienteDD(cm);

            if (this.Cdc != null)
            {
                foreach (DropDownModule item in this.Cdc)
                {
                    if (item.ID == this.ViaggioItem.cdc)
                    {
                        this.SelectedCdcItem = item;
                        break;
                    }
                }

                if (this.SelectedCdcItem == null)
                {
                    this.SelectedCdcItem = new DropDownModule() { ID = "-1", Desc = "" };
                }
            }
        }

        /// <summary>
        /// Loads companies with a "-1" "Seleziona aziende" entry first. It selects the one whose
        /// numeric ID equals ViaggioItem.ID_Collaboratore, and AssegnaViaggioCollabora later sends
        /// that choice.
        /// </summary>
        public async void LoadDDAziende()
        {
            this.Aziende = await MelbetraWS.GetAziendeDD();
            DropDownModule a = new DropDownModule() { ID = "-1", Desc = "Seleziona aziende" };
            if (this.Aziende != null)
            {
                if (this.Aziende[0].ID != "-1")
                {
                    this.Aziende.Insert(0, a);
                }

                foreach (DropDownModule item in this.Aziende)
                {
                    if (Convert.ToInt32(item.ID) == this.ViaggioItem.ID_Collaboratore)
                    {
                        this.SelectedAziendaItem = item;
                        break;
                    }
                }

                if (this.SelectedAziendaItem == null)
                {
                    this.SelectedAziendaItem = new DropDownModule() { ID = "-1", Desc = "" };
                }
            }
        }

        /// <summary>
        /// Tells the user that the trip could not be saved; every admin save and the received-trip
        /// saves use it.
        /// </summary>
        private Task AlertSaveFailed() =>
            Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Errore", "Si è verificato un errore durante l'inserimento del viaggio", "OK");

        /// <summary>
        /// Builds the full admin field set from ViaggioItem, inserts when IDViaggio is 0 and
        /// updates otherwise. Every failure, whether a false reply or an exception, ends in the
        /// same save-failed alert, and nothing is returned to the caller. Each key goes in once
        /// through Dictionary.Add, which throws on a repeated key; that too would end in the alert.
        /// </summary>
        public async Task SaveViaggioAdmin()
        {
            try
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                values.Add("Data", this.ViaggioItem.Data);
                values.Add("CatMezzo", this.ViaggioItem.CatMezzo);
                values.Add("TD", this.ViaggioItem.TD);
                values.Add("Partenza", this.ViaggioItem.Partenza);
                // Both branches send Destinazione. Only trips whose TD is not 57 also send
                // ID_Tipo_Servizio.
                if (ViaggioItem.TD == 57)//transfer
                {
                    values.Add("Destinazione", this.ViaggioItem.Destinazione);
                }
                else// (ViaggioItem.TD == 2) Disposizione
                {
                    values.Add("ID_Tipo_Servizio", this.ViaggioItem.ID_Tipo_Servizio);
                    values.Add("Destinazione", this.ViaggioItem.Destinazione);
                }
                values.Add("ID_Cliente", this.ViaggioItem.ID_Cliente);
                values.Add("NumeroPersone", this.ViaggioItem.NumeroPersone);
                // Optional code fields are sent as "" rather than null.
                values.Add("Commessa", this.ViaggioItem.Commessa ?? "");
                values.Add("cdc", this.ViaggioItem.cdc ?? "");
                values.Add("Campo2", this.ViaggioItem.Campo2 ?? "");
                values.Add("Campo4", this.ViaggioItem.Campo4 ?? "");
                values.Add("Passeggero", this.ViaggioItem.Passeggero);
                values.Add("NumSeggiolini", this.ViaggioItem.NumSeggiolini);
                values.Add("ModalitaPagamento", this.ViaggioItem.ModalitaPagamento);

                bool Contanti;
                bool CartaCredito;
                bool RicevutaFiscale;
                // Derives three flags from the payment description. "Carta Di Credito" sets
                // CartaCredito and RicevutaFiscale; "Contanti" sets only Contanti; any other text,
                // null included, leaves all three false. The match is exact and case-sensitive.
                switch (this.ViaggioItem.ModalitaPagamento)
                {
                    case "Carta Di Credito":
                        Contanti = false;
                        CartaCredito = true;
                        RicevutaFiscale = true;
                        break;

                    case "Contanti":
                        Contanti = true;
                        CartaCredito = false;
                        RicevutaFiscale = false;
                        break;

                    default:
                        Contanti = false;
                        CartaCredito = false;
                        RicevutaFiscale = false;
                        break;
                }

                values.Add("CartaCredito", CartaCredito);
                values.Add("Contanti", Contanti);
                values.Add("RicevutaFiscale", RicevutaFiscale);
                values.Add("AliquotaIva", this.ViaggioItem.AliquotaIva);
                values.Add("IDAliquota", this.ViaggioItem.IDAliquota);
                values.Add("AutistaOccasionale", this.ViaggioItem.AutistaOccasionale ?? "");
                values.Add("Importo", this.ViaggioItem.Importo);
                values.Add("Sconto", this.ViaggioItem.Sconto);
                values.Add("Commissione", this.ViaggioItem.Commissione);
                values.Add("DareAvere", this.ViaggioItem.DareAvere);
                values.Add("Avere", this.ViaggioItem.Avere);
                values.Add("ID_Autista", this.ViaggioItem.ID_Autista);
                values.Add("ID_Mezzo", this.ViaggioItem.ID_Mezzo);

                // A new trip starts as booked with every other state flag false. These values are
                // written to ViaggioItem itself, so they stay on the model after the save. For an
                // existing trip the current flags are sent unchanged.
                if (ViaggioItem.IDViaggio == 0)
                {
                    ViaggioItem.Prenotato = true;
                    ViaggioItem.ViaggioConfermatoAutista = false;
                    ViaggioItem.InCorso = false;
                    ViaggioItem.Concluso = false;
                    ViaggioItem.ProntoFattura = false;
                    ViaggioItem.Fatturato = false;
                    ViaggioItem.Annullato = false;
                }

                values.Add("Prenotato", ViaggioItem.Prenotato);
                values.Add("ViaggioConfermatoAutista", ViaggioItem.ViaggioConfermatoAutista);
                values.Add("InCorso", ViaggioItem.InCorso);
                values.Add("Concluso", ViaggioItem.Concluso);
                values.Add("ProntoFattura", ViaggioItem.ProntoFattura);
                values.Add("Fatturato", ViaggioItem.Fatturato);
                values.Add("Annullato", ViaggioItem.Annullato);

                // A transfer without Tot_H gets DataFine one hour after Data (10:30 gives 11:30)
                // and sends no Tot_h or Tot_km. A transfer with Tot_H sends the stored DataFine,
                // hours and kilometres.
                if (ViaggioItem.TD == 57)//transfer
                {
                    values.Add("Route", ViaggioItem.Route ?? string.Empty);
                    if (ViaggioItem.Tot_H == null)
                    {
                        this.ViaggioItem.DataFine = this.ViaggioItem.Data.AddHours(1);
                        values.Add("DataFine", ViaggioItem.DataFine);
                    }
                    else
                    {
                        values.Add("DataFine", ViaggioItem.DataFine);
                        values.Add("Tot_h", ViaggioItem.Tot_H.Value);
                        values.Add("Tot_km", ViaggioItem.Tot_km);
                    }
                }
                else
                {
                    // Other trip types need Tot_H and Tot_km set: .Value on a null throws and ends
                    // in the alert. The int casts are stored back on ViaggioItem before being
                    // sent, so the model and the request agree.
                    values.Add("DataFine", ViaggioItem.DataFine);
                    this.ViaggioItem.Tot_H = (int)ViaggioItem.Tot_H.Value;
                    this.ViaggioItem.Tot_km = (int)ViaggioItem.Tot_km.Value;
                    values.Add("Tot_h", ViaggioItem.Tot_H.Value);
                    values.Add("Tot_km", ViaggioItem.Tot_km);
                }

                values.Add("TempoAttesa", ViaggioItem.TempoAttesa);

                // Null text fields become a single space here, unlike the "" used for Commessa and
                // the other codes above.
                string DescrizioneViaggio = ViaggioItem.DescrizioneViaggio == null ? " " : ViaggioItem.DescrizioneViaggio;
                // ID_Viaggio_Collaboratore is passed through with null kept.
                var ID_Viaggio_Collaboratore = ViaggioItem.ID_Viaggio_Collaboratore == null ? (int?)null : ViaggioItem.ID_Viaggio_Collaboratore;
                string CellularePasseggero = ViaggioItem.CellularePasseggero == null ? " " : ViaggioItem.CellularePasseggero;
                string Email_Cliente = ViaggioItem.Email_cliente == null ? " " : ViaggioItem.Email_cliente;
                string IndicazioneVolo = ViaggioItem.IndicazioneVolo == null ? " " : ViaggioItem.IndicazioneVolo;
                string Spieg_extra = ViaggioItem.Spieg_extra == null ? " " : ViaggioItem.Spieg_extra;
                string Preventivo = ViaggioItem.Preventivo == null ? " " : ViaggioItem.Preventivo;
                values.Add("DescrizioneViaggio", DescrizioneViaggio);
                values.Add("CellularePasseggero", CellularePasseggero);
                values.Add("Email_cliente", Email_Cliente);
                values.Add("IndicazioneVolo", IndicazioneVolo);
                values.Add("ID_Viaggio_Collaboratore", ID_Viaggio_Collaboratore);
                values.Add("Spieg_extra", Spieg_extra);
                values.Add("Preventivo", Preventivo);
                if (this.IdPagamentoNexi > 0)
                {
                    values.Add("IdPagamentoNexi", this.IdPagamentoNexi);
                }
                // Descrizione is sent only when it has non-whitespace text, and ImportoFissato
                // only when it has a value.
                if (!string.IsNullOrWhiteSpace(this.ViaggioItem.Descrizione))
                {
                    values.Add("Descrizione", this.ViaggioItem.Descrizione);
                }
                if (ViaggioItem.ImportoFissato.HasValue)
                {
                    values.Add("ImportoFissato", this.ViaggioItem.ImportoFissato.Value);
                }

                // Coordinates become a POINT text, latitude first, sent only when both parts are
                // above zero; a zero or negative coordinate leaves the point out. Replace turns
                // decimal commas from the current culture into dots, so 45,46 and 9,19 give
                // "POINT(45.46 9.19)".
                if (ViaggioItem.PuntoPartenzaLat > 0 && ViaggioItem.PuntoPartenzaLong > 0)
                {
                    string PuntoPartenza = $"POINT({this.ViaggioItem.PuntoPartenzaLat} {this.ViaggioItem.PuntoPartenzaLong})".Replace(',', '.');
                    values.Add("PuntoPartenza", PuntoPartenza);
                }
                if (ViaggioItem.PuntoDestinazioneLat > 0 && ViaggioItem.PuntoDestinazioneLong > 0)
                {
                    string PuntoDestinazione = $"POINT({this.ViaggioItem.PuntoDestinazioneLat} {this.ViaggioItem.PuntoDestinazioneLong})".Replace(',', '.');
                    values.Add("PuntoDestinazione", PuntoDestinazione);
                }
                values.Add("NazionePickup", ViaggioItem.NazionePickup);
                values.Add("NazioneDropOff", ViaggioItem.NazioneDropOff);
                values.Add("DescrizioneAliquotaNazione", ViaggioItem.DescrizioneAliquotaNazione);
                values.Add("NaturaAliquotaNazione", ViaggioItem.NaturaAliquotaNazione);
                values.Add("IdValutaRichiesta", ViaggioItem.IdValutaRichiesta);
                values.Add("ValutaRichiesta", ViaggioItem.ValutaRichiesta);
                values.Add("CambioValutaDaEuro", ViaggioItem.CambioValutaDaEuro);
                values.Add("ValutaListino", ViaggioItem.ValutaListino);
                values.Add("CambioValutaListino", ViaggioItem.CambioValutaListino);
                // Sent only on insert: default states, Notifica true, the trip's company id as
                // text, and Source "app_admin" with the app version and platform.
                if (ViaggioItem.IDViaggio == 0)
                {
                    values.Add("Eliminato", false);
                    values.Add("Notifica", true);
                    values.Add("Trasferito", false);
                    values.Add("Ricevuto", false);
                    values.Add("Condiviso", false);
                    values.Add("StatoCondiviso", false);
                    values.Add("InFattura", false);
                    values.Add("ID_Azienda", ViaggioItem.ID_Azienda.ToString());
                    values.Add("Source", "app_admin");
                    values.Add("Version", Globals.AppVersion);
                    values.Add("Platform", Globals.DeviceOs);

                    // A non-success status or a body of exactly "false" makes InsertViaggio return
                    // false, which shows the alert.
                    if (!await InsertViaggio(values))
                    {
                        await AlertSaveFailed();
                    }
                }
                else
                {
                    // Update-only fields. PickupTime is sent only when it is set.
                    values.Add("IDViaggio", ViaggioItem.IDViaggio);
                    values.Add("KmMezzoFine", ViaggioItem.KmMezzoFine);
                    values.Add("KmMezzoInizio", ViaggioItem.KmMezzoInizio);
                    values.Add("ReportArrivalTime", ViaggioItem.ReportArrivalTime);
                    if (ViaggioItem.PickupTime != null)
                    {
                        values.Add("PickupTime", ViaggioItem.PickupTime.Value);
                    }
                    // Driver id after editing, "-1" when there is none. It is compared as text
                    // with OldAutistaId.
                    string newAutistaId = "-1";
                    if (ViaggioItem.ID_Autista != null)
                    {
                        newAutistaId = ViaggioItem.ID_Autista.Value.ToString();
                    }

                    // The old and new driver ids go to the service only when three conditions
                    // hold: the trip had a driver at load time, the driver changed, and
                    // ViaggioItem.notifica is true. Example: OldAutistaId "12" and ID_Autista 15
                    // call UpdateViaggio(values, 12, 15). Going from "-1" to 15 sends -1, -1.
                    if (OldAutistaId != "-1" && !newAutistaId.Equals(OldAutistaId) && ViaggioItem.notifica)
                    {
                        //update
                        if (await UpdateViaggio(values, Convert.ToInt32(OldAutistaId), Convert.ToInt32(newAutistaId)))
                        {
                            // After a successful driver change the new id becomes the baseline, so
                            // saving again without another change takes the plain update path.
                            this.OldAutistaId = newAutistaId;
                        }
                        else
                        {
                            await AlertSaveFailed();
                        }
                    }
                    else
                    {
                        //update
                        if (!await UpdateViaggio(values, -1, -1))
                        {
                            await AlertSaveFailed();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await AlertSaveFailed();
            }
        }

        /// <summary>
        /// Builds the same admin field set as SaveViaggioAdmin. It inserts through
        /// InsertInviaViaggio, and plain updates go through UpdateInviaViaggio. A driver change
        /// with notifica set goes through UpdateViaggio with the old and new ids. Every failure
        /// ends in the save-failed alert.
        /// </summary>
        public async Task SaveInviaViaggioAdmin()
        {
            try
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                values.Add("Data", this.ViaggioItem.Data);
                values.Add("CatMezzo", this.ViaggioItem.CatMezzo);
                values.Add("TD", this.ViaggioItem.TD);
                values.Add("Partenza", this.ViaggioItem.Partenza);
                if (ViaggioItem.TD == 57)//transfer
                {
                    values.Add("Destinazione", this.ViaggioItem.Destinazione);
                }
                else// (ViaggioItem.TD == 2) Disposizione
                {
                    values.Add("ID_Tipo_Servizio", this.ViaggioItem.ID_Tipo_Servizio);
                    values.Add("Destinazione", this.ViaggioItem.Destinazione);
                }
                values.Add("ID_Cliente", this.ViaggioItem.ID_Cliente);
                values.Add("NumeroPersone", this.ViaggioItem.NumeroPersone);
                values.Add("Commessa", this.ViaggioItem.Commessa ?? "");
                values.Add("cdc", this.ViaggioItem.cdc ?? "");
                values.Add("Campo2", this.ViaggioItem.Campo2 ?? "");
                values.Add("Campo4", this.ViaggioItem.Campo4 ?? "");
                values.Add("Passeggero", this.ViaggioItem.Passeggero);
                values.Add("NumSeggiolini", this.ViaggioItem.NumSeggiolini);
                values.Add("ModalitaPagamento", this.ViaggioItem.ModalitaPagamento);

                bool Contanti;
                bool CartaCredito;
                bool RicevutaFiscale;
                switch (this.ViaggioItem.ModalitaPagamento)
                {
                    case "Carta Di Credito":
                        Contanti = false;
                        CartaCredito = true;
                        RicevutaFiscale = true;
                        break;

                    case "Contanti":
                        Contanti = true;
                        CartaCredito = false;
                        RicevutaFiscale = false;
                        break;

                    default:
                        Contanti = false;
                        CartaCredito = false;
                        RicevutaFiscale = false;
                        break;
                }

                values.Add("CartaCredito", CartaCredito);
                values.Add("Contanti", Contanti);
                values.Add("RicevutaFiscale", RicevutaFiscale);
                values.Add("AliquotaIva", this.ViaggioItem.AliquotaIva);
                values.Add("AutistaOccasionale", this.ViaggioItem.AutistaOccasionale ?? "");
                values.Add("Importo", this.ViaggioItem.Importo);
                values.Add("Sconto", this.ViaggioItem.Sconto);
                values.Add("Commissione", this.ViaggioItem.Commissione);
                values.Add("DareAvere", this.ViaggioItem.DareAvere);
                values.Add("Avere", this.ViaggioItem.Avere);
                values.Add("ID_Autista", this.ViaggioItem.ID_Autista);
                values.Add("ID_Mezzo", this.ViaggioItem.ID_Mezzo);

                // New trips start booked with the other state flags false, written to ViaggioItem
                // as in SaveViaggioAdmin.
                if (ViaggioItem.IDViaggio == 0)
                {
                    ViaggioItem.Prenotato = true;
                    ViaggioItem.ViaggioConfermatoAutista = false;
                    ViaggioItem.InCorso = false;
                    ViaggioItem.Concluso = false;
                    ViaggioItem.ProntoFattura = false;
                    ViaggioItem.Fatturato = false;
                    ViaggioItem.Annullato = false;
                }

                values.Add("Prenotato", ViaggioItem.Prenotato);
                values.Add("ViaggioConfermatoAutista", ViaggioItem.ViaggioConfermatoAutista);
                values.Add("InCorso", ViaggioItem.InCorso);
                values.Add("Concluso", ViaggioItem.Concluso);
                values.Add("ProntoFattura", ViaggioItem.ProntoFattura);
                values.Add("Fatturato", ViaggioItem.Fatturato);
                values.Add("Annullato", ViaggioItem.Annullato);

                // Same DataFine and hour rules as the admin save: one extra hour for a transfer
                // without Tot_H, and Tot_H and Tot_km required for other types.
                if (ViaggioItem.TD == 57)//transfer
                {
                    values.Add("Route", ViaggioItem.Route ?? string.Empty);
                    if (ViaggioItem.Tot_H == null)
                    {
                        this.ViaggioItem.DataFine = this.ViaggioItem.Data.AddHours(1);
                        values.Add("DataFine", ViaggioItem.DataFine);
                    }
                    else
                    {
                        values.Add("DataFine", ViaggioItem.DataFine);
                        values.Add("Tot_h", ViaggioItem.Tot_H.Value);
                        values.Add("Tot_km", ViaggioItem.Tot_km);
                    }
                }
                else
                {
                    values.Add("DataFine", ViaggioItem.DataFine);
                    this.ViaggioItem.Tot_H = (int)ViaggioItem.Tot_H.Value;
                    this.ViaggioItem.Tot_km = (int)ViaggioItem.Tot_km.Value;
                    values.Add("Tot_h", ViaggioItem.Tot_H.Value);
                    values.Add("Tot_km", ViaggioItem.Tot_km);
                }

                values.Add("TempoAttesa", ViaggioItem.TempoAttesa);

                string DescrizioneViaggio = ViaggioItem.DescrizioneViaggio == null ? " " : ViaggioItem.DescrizioneViaggio;
                var ID_Viaggio_Collaboratore = ViaggioItem.ID_Viaggio_Collaboratore == null ? (int?)null : ViaggioItem.ID_Viaggio_Collaboratore;
                string CellularePasseggero = ViaggioItem.CellularePasseggero == null ? " " : ViaggioItem.CellularePasseggero;
                string Email_Cliente = ViaggioItem.Email_cliente == null ? " " : ViaggioItem.Email_cliente;
                string IndicazioneVolo = ViaggioItem.IndicazioneVolo == null ? " " : ViaggioItem.IndicazioneVolo;
                string Spieg_extra = ViaggioItem.Spieg_extra == null ? " " : ViaggioItem.Spieg_extra;
                string Preventivo = ViaggioItem.Preventivo == null ? " " : ViaggioItem.Preventivo;
                values.Add("DescrizioneViaggio", DescrizioneViaggio);
                values.Add("CellularePasseggero", CellularePasseggero);
                values.Add("Email_cliente", Email_Cliente);
                values.Add("IndicazioneVolo", IndicazioneVolo);
                values.Add("ID_Viaggio_Collaboratore", ID_Viaggio_Collaboratore);
                values.Add("Spieg_extra", Spieg_extra);
                values.Add("Preventivo", Preventivo);

                if (this.IdPagamentoNexi > 0)
                {
                    values.Add("IdPagamentoNexi", this.IdPagamentoNexi);
                }

                if (!string.IsNullOrWhiteSpace(this.ViaggioItem.Descrizione))
                {
                    values.Add("Descrizione", this.ViaggioItem.Descrizione);
                }
                if (ViaggioItem.ImportoFissato.HasValue)
                {
                    values.Add("ImportoFissato", this.ViaggioItem.ImportoFissato.Value);
                }

                // Coordinates are sent as dot-decimal POINT text only when both parts are above
                // zero.
                if (ViaggioItem.PuntoPartenzaLat > 0 && ViaggioItem.PuntoPartenzaLong > 0)
                {
                    string PuntoPartenza = $"POINT({this.ViaggioItem.PuntoPartenzaLat} {this.ViaggioItem.PuntoPartenzaLong})".Replace(',', '.');
                    values.Add("PuntoPartenza", PuntoPartenza);
                }
                if (ViaggioItem.PuntoDestinazioneLat > 0 && ViaggioItem.PuntoDestinazioneLong > 0)
                {
                    string PuntoDestinazione = $"POINT({this.ViaggioItem.PuntoDestinazioneLat} {this.ViaggioItem.PuntoDestinazioneLong})".Replace(',', '.');
                    values.Add("PuntoDestinazione", PuntoDestinazione);
                }
                values.Add("NazionePickup", ViaggioItem.NazionePickup);
                values.Add("NazioneDropOff", ViaggioItem.NazioneDropOff);
                values.Add("IDAliquota", ViaggioItem.IDAliquota);
                values.Add("DescrizioneAliquotaNazione", ViaggioItem.DescrizioneAliquotaNazione);
                values.Add("NaturaAliquotaNazione", ViaggioItem.NaturaAliquotaNazione);
                values.Add("IdValutaRichiesta", ViaggioItem.IdValutaRichiesta);
                values.Add("ValutaRichiesta", ViaggioItem.ValutaRichiesta);
                values.Add("CambioValutaDaEuro", ViaggioItem.CambioValutaDaEuro);
                values.Add("ValutaListino", ViaggioItem.ValutaListino);
                values.Add("CambioValutaListino", ViaggioItem.CambioValutaListino);
                // Insert-only defaults and Source "app_admin", then InsertInviaViaggio instead of
                // InsertViaggio.
                if (ViaggioItem.IDViaggio == 0)
                {
                    values.Add("Eliminato", false);
                    values.Add("Notifica", true);
                    values.Add("Trasferito", false);
                    values.Add("Ricevuto", false);
                    values.Add("Condiviso", false);
                    values.Add("StatoCondiviso", false);
                    values.Add("InFattura", false);
                    values.Add("ID_Azienda", ViaggioItem.ID_Azienda.ToString());
                    values.Add("Source", "app_admin");
                    values.Add("Version", Globals.AppVersion);
                    values.Add("Platform", Globals.DeviceOs);

                    if (!await InsertInviaViaggio(values))
                    {
                        await AlertSaveFailed();
                    }
                }
                else
                {
                    values.Add("IDViaggio", ViaggioItem.IDViaggio);
                    values.Add("KmMezzoFine", ViaggioItem.KmMezzoFine);
                    values.Add("KmMezzoInizio", ViaggioItem.KmMezzoInizio);
                    values.Add("ReportArrivalTime", ViaggioItem.ReportArrivalTime);
                    if (ViaggioItem.PickupTime != null)
                    {
                        values.Add("PickupTime", ViaggioItem.PickupTime.Value);
                    }
                    string newAutistaId = "-1";
                    if (ViaggioItem.ID_Autista != null)
                    {
                        newAutistaId = ViaggioItem.ID_Autista.Value.ToString();
                    }

                    // Same driver-change condition as SaveViaggioAdmin. The change itself is sent
                    // through UpdateViaggio, and only the plain update below uses
                    // UpdateInviaViaggio.
                    if (OldAutistaId != "-1" && !newAutistaId.Equals(OldAutistaId) && ViaggioItem.notifica)
                    {
                        //update
                        if (await UpdateViaggio(values, Convert.ToInt32(OldAutistaId), Convert.ToInt32(newAutistaId)))
                        {
                            this.OldAutistaId = newAutistaId;
                        }
                        else
                        {
                            await AlertSaveFailed();
                        }
                    }
                    else
                    {
                        //update
                        if (!await UpdateInviaViaggio(values, -1, -1))
                        {
                            await AlertSaveFailed();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                await AlertSaveFailed();
            }
        }

        /// <summary>
        /// Customer-side save that returns true only when the insert or update call reports
        /// success. It first checks the booking window from the customer configuration. A blocked
        /// booking, a too-late edit or any exception returns false without telling the user, so the
        /// caller shows any message. A null configuration skips every check. autistaIsSaving drops
        /// ImportoFissato and the Source, Version and Platform keys.
        /// </summary>
        public async Task<bool> SaveViaggioCliente(bool autistaIsSaving = false)
        {
            try
            {
                Dictionary<string, object> response = null;
                int idcliente = 0;
                // The trip's own customer id wins; only when it is 0 or less is the logged-in
                // customer used. This id is sent only on insert.
                if (ViaggioItem.ID_Cliente > 0)
                {
                    idcliente = ViaggioItem.ID_Cliente;
                }
                else
                {
                    idcliente = UserPersistence.GetStoredUser().cliente.IDCliente;
                }

                // The configuration is fetched with ViaggioItem.ID_Cliente and the trip's company
                // id as text. GetConfigurazioneCliente turns a service error into null.
                response = await this.GetConfigurazioneCliente(this.ViaggioItem.ID_Cliente, this.ViaggioItem.ID_Azienda.ToString());
                var now = DateTime.Now;
                if (response != null)
                {
                    if (ViaggioItem.IDViaggio == 0)//nuovo viaggio
                    {
                        // Reading Tempo_inserimento throws if the key is missing or its value is
                        // null, and the outer catch then returns false.
                        if (response["Tempo_inserimento"].ToString() != null)
                        {
                            // The three times of day come from InizioNotturno, FineNotturno and
                            // PrimoOrarioPrenotazione when present and non-null, keeping only
                            // hour, minute and second. Otherwise they come from whole hours in
                            // Params; InizioNotte 21 gives 21:00. Params must then hold these
                            // keys, which GetInserimentoViaggiParameters supplies.
                            TimeSpan inizioViaggio;
                            TimeSpan inizioNotturno = new TimeSpan();
                            TimeSpan fineNotturno = new TimeSpan();
                            if (response.ContainsKey("InizioNotturno") && response["InizioNotturno"] != null)
                            {
                                DateTime dt = Convert.ToDateTime(response["InizioNotturno"]);
                                inizioNotturno = new TimeSpan(dt.Hour, dt.Minute, dt.Second);
                            }
                            else
                            {
                                inizioNotturno = new TimeSpan(Convert.ToInt32(Params["InizioNotte"]), 0, 0);
                            }
                            if (response.ContainsKey("FineNotturno") && response["FineNotturno"] != null)
                            {
                                DateTime dt = Convert.ToDateTime(response["FineNotturno"]);
                                fineNotturno = new TimeSpan(dt.Hour, dt.Minute, dt.Second);
                            }
                            else
                            {
                                fineNotturno = new TimeSpan(Convert.ToInt32(Params["FineNotte"]), 0, 0);
                            }
                            if (response.ContainsKey("PrimoOrarioPrenotazione") && response["PrimoOrarioPrenotazione"] != null)
                            {
                                DateTime dt = Convert.ToDateTime(response["PrimoOrarioPrenotazione"]);
                                inizioViaggio = new TimeSpan(dt.Hour, dt.Minute, dt.Second);
                            }
                            else
                            {
                                inizioViaggio = new TimeSpan(Convert.ToInt32(Params["InizioViaggio"]), 0, 0);
                            }

                            var bInizioNotturno = false;
                            var bFineNotturno = false;
                            var blocco = false;
                            DateTime dataPrenotazione = this.ViaggioItem.Data;
                            // bInizioNotturno is set when the current time is at or after the
                            // night start, and bFineNotturno when it is at or before the night
                            // end. With 21:00 and 07:00, at noon neither holds and nothing is
                            // blocked. Days are matched by DayOfYear alone.
                            if (DateTime.Now.TimeOfDay >= inizioNotturno)
                            {
                                bInizioNotturno = true;
                            }
                            if (DateTime.Now.TimeOfDay <= fineNotturno)
                            {
                                bFineNotturno = true;
                            }
                            // In the evening part of the night, a booking is refused for later
                            // today after the night start, or for tomorrow before the first
                            // booking time. With 21:00 and 09:00 at 22:00, trips today at 23:00 or
                            // tomorrow at 08:00 are blocked, but tomorrow at 10:00 is not.
                            if (bInizioNotturno)
                            {
                                if ((DateTime.Now.DayOfYear == dataPrenotazione.DayOfYear) && dataPrenotazione.TimeOfDay > inizioNotturno)
                                {
                                    blocco = true;
                                }
                                else if ((DateTime.Now.AddDays(1).DayOfYear == dataPrenotazione.DayOfYear) && dataPrenotazione.TimeOfDay < inizioViaggio)
                                {
                                    blocco = true;
                                }
                            }
                            // In the early-morning part, a booking for today before the first
                            // booking time is refused. At 06:00 with a 09:00 first time, a trip
                            // today at 08:00 is blocked.
                            if (bFineNotturno)
                            {
                                if ((DateTime.Now.DayOfYear == dataPrenotazione.DayOfYear) && dataPrenotazione.TimeOfDay < inizioViaggio)
                                {
                                    blocco = true;
                                }
                            }
                            if (blocco == true)
                            {
                                return false;
                            }
                        }

                    }
                    else if (UserPersistence.GetStoredUser().autista == null)//modifica
                    {
                        // Edits are checked only when the logged-in user has no autista, so
                        // drivers skip these limits. This value is the minutes from now to the
                        // trip start. A trip 90 minutes away with Tempo_Aggiornamento 120 is
                        // refused.
                        var now_miliseconds = (ViaggioItem.Data - now).TotalMinutes;
                        if (response["Tempo_Aggiornamento"].ToString() != null && now_miliseconds < Convert.ToInt32(response["Tempo_Aggiornamento"]))
                        {
                            return false;
                        }


                        // After the lead-time check, edits go through the same night-window rules
                        // as new bookings.
                        TimeSpan inizioViaggio;
                        TimeSpan inizioNotturno = new TimeSpan();
                        TimeSpan fineNotturno = new TimeSpan();
                        if (response.ContainsKey("InizioNotturno") && response["InizioNotturno"] != null)
                        {
                            DateTime dt = Convert.ToDateTime(response["InizioNotturno"]);
                            inizioNotturno = new TimeSpan(dt.Hour, dt.Minute, dt.Second);
                        }
                        else
                        {
                            inizioNotturno = new TimeSpan(Convert.ToInt32(Params["InizioNotte"]), 0, 0);
                        }
                        if (response.ContainsKey("FineNotturno") && response["FineNotturno"] != null)
                        {
                            DateTime dt = Convert.ToDateTime(response["FineNotturno"]);
                            fineNotturno = new TimeSpan(dt.Hour, dt.Minute, dt.Second);
                        }
                        else
                        {
                            fineNotturno = new TimeSpan(Convert.ToInt32(Params["FineNotte"]), 0, 0);
                        }
                        if (response.ContainsKey("PrimoOrarioPrenotazione") && response["PrimoOrarioPrenotazione"] != null)
                        {
                            DateTime dt = Convert.ToDateTime(response["PrimoOrarioPrenotazione"]);
                            inizioViaggio = new TimeSpan(dt.Hour, dt.Minute, dt.Second);
                        }
                        else
                        {
                            inizioViaggio = new TimeSpan(Convert.ToInt32(Params["InizioViaggio"]), 0, 0);
                        }

                        var bInizioNotturno = false;
                        var bFineNotturno = false;
                        var blocco = false;
                        DateTime dataPrenotazione = this.ViaggioItem.Data;
                        if (DateTime.Now.TimeOfDay >= inizioNotturno)
                        {
                            bInizioNotturno = true;
                        }
                        if (DateTime.Now.TimeOfDay <= fineNotturno)
                        {
                            bFineNotturno = true;
                        }
                        if (bInizioNotturno)
                        {
                            if ((DateTime.Now.DayOfYear == dataPrenotazione.DayOfYear) && dataPrenotazione.TimeOfDay > inizioNotturno)
                            {
                                blocco = true;
                            }
                            else if ((DateTime.Now.AddDays(1).DayOfYear == dataPrenotazione.DayOfYear) && dataPrenotazione.TimeOfDay < inizioViaggio)
                            {
                                blocco = true;
                            }
                        }
                        if (bFineNotturno)
                        {
                            if ((DateTime.Now.DayOfYear == dataPrenotazione.DayOfYear) && dataPrenotazione.TimeOfDay < inizioViaggio)
                            {
                                blocco = true;
                            }
                        }
                        if (blocco == true)
                        {
                            return false;
                        }
                    }
                }
                Dictionary<string, object> values = new Dictionary<string, object>();
                values.Add("Data", this.ViaggioItem.Data);
                values.Add("CatMezzo", this.ViaggioItem.CatMezzo);
                values.Add("TD", this.ViaggioItem.TD);
                values.Add("Partenza", this.ViaggioItem.Partenza);
                // Both branches send Destinazione. Types other than 57 also send ID_Tipo_Servizio.
                if (ViaggioItem.TD == 57)//transfer
                {
                    values.Add("Destinazione", this.ViaggioItem.Destinazione);
                }
                else// (ViaggioItem.TD == 2 or 3) Disposizione o Nexi
                {
                    values.Add("ID_Tipo_Servizio", this.ViaggioItem.ID_Tipo_Servizio);
                    values.Add("Destinazione", this.ViaggioItem.Destinazione);
                }

                values.Add("Commessa", this.ViaggioItem.Commessa ?? "");
                values.Add("cdc", this.ViaggioItem.cdc ?? "");
                values.Add("Campo2", this.ViaggioItem.Campo2 ?? "");
                values.Add("Campo4", this.ViaggioItem.Campo4 ?? "");
                values.Add("Passeggero", this.ViaggioItem.Passeggero);
                if (!string.IsNullOrWhiteSpace(this.ViaggioItem.Descrizione))
                {
                    values.Add("Descrizione", this.ViaggioItem.Descrizione);
                }
                values.Add("NumSeggiolini", this.ViaggioItem.NumSeggiolini);
                values.Add("NumeroPersone", this.ViaggioItem.NumeroPersone);
                // Unlike the admin saves, these contact and description fields are sent as they
                // are, null included.
                values.Add("CellularePasseggero", this.ViaggioItem.CellularePasseggero);
                values.Add("IndicazioneVolo", this.ViaggioItem.IndicazioneVolo);
                values.Add("DescrizioneViaggio", this.ViaggioItem.DescrizioneViaggio);
                values.Add("ModalitaPagamento", this.ViaggioItem.ModalitaPagamento);
                // Preventivo has its decimal comma turned into a dot ("12,50" becomes "12.50"),
                // and null becomes "0". A null Importo becomes 0.
                values.Add("Preventivo", this.ViaggioItem.Preventivo?.Replace(",", ".") ?? "0");
                values.Add("Importo", this.ViaggioItem.Importo.GetValueOrDefault());
                // Customer saves mark the amount as fixed. A driver saving through this method
                // leaves ImportoFissato out.
                if (!autistaIsSaving)
                {
                    values.Add("ImportoFissato", true);
                }

                bool Contanti;
                bool CartaCredito;
                bool RicevutaFiscale;
                switch (this.ViaggioItem.ModalitaPagamento)
                {
                    case "Carta Di Credito":
                        Contanti = false;
                        CartaCredito = true;
                        RicevutaFiscale = true;
                        break;

                    case "Contanti":
                        Contanti = true;
                        CartaCredito = false;
                        RicevutaFiscale = false;
                        break;

                    default:
                        Contanti = false;
                        CartaCredito = false;
                        RicevutaFiscale = false;
                        break;
                }

                values.Add("CartaCredito", CartaCredito);
                values.Add("Contanti", Contanti);
                values.Add("RicevutaFiscale", RicevutaFiscale);
                values.Add("Nome_Cognome", this.ViaggioItem.Nome_Cognome);
                values.Add("Email_Prenota", this.ViaggioItem.Email_Prenota);
                values.Add("Email_cliente", this.ViaggioItem.Email_cliente);
                values.Add("Telefono_Prenota", this.ViaggioItem.Telefono_Prenota);
                values.Add("Note", this.ViaggioItem.Note ?? " ");
                values.Add("NoteGenerali", this.ViaggioItem.NoteGenerali ?? " ");
                values.Add("Spieg_extra", this.ViaggioItem.Spieg_extra ?? " ");

                if (ViaggioItem.PuntoPartenzaLat > 0 && ViaggioItem.PuntoPartenzaLong > 0)
                {
                    string PuntoPartenza = $"POINT({this.ViaggioItem.PuntoPartenzaLat} {this.ViaggioItem.PuntoPartenzaLong})".Replace(',', '.');
                    values.Add("PuntoPartenza", PuntoPartenza);
                }
                if (ViaggioItem.PuntoDestinazioneLat > 0 && ViaggioItem.PuntoDestinazioneLong > 0)
                {
                    string PuntoDestinazione = $"POINT({this.ViaggioItem.PuntoDestinazioneLat} {this.ViaggioItem.PuntoDestinazioneLong})".Replace(',', '.');
                    values.Add("PuntoDestinazione", PuntoDestinazione);
                }

                if (ViaggioItem.TD == 57)//transfer
                {
                    values.Add("Route", ViaggioItem.Route ?? string.Empty);
                    if (ViaggioItem.Tot_H == null)
                    {
                        this.ViaggioItem.DataFine = this.ViaggioItem.Data.AddHours(1);
                        values.Add("DataFine", ViaggioItem.DataFine);
                    }
                    else
                    {
                        values.Add("DataFine", ViaggioItem.DataFine);
                        values.Add("Tot_h", ViaggioItem.Tot_H.Value);
                        values.Add("Tot_km", ViaggioItem.Tot_km);
                    }
                }
                else
                {
                    // TD 3 keeps DataFine and sends zero hours and kilometres. Other non-transfer
                    // types need Tot_H and Tot_km set, as in the admin saves.
                    if (ViaggioItem.TD == 3)
                    {
                        values.Add("DataFine", ViaggioItem.DataFine);
                        values.Add("Tot_h", 0);
                        values.Add("Tot_km", 0);
                    }
                    else
                    {
                        values.Add("DataFine", ViaggioItem.DataFine);
                        this.ViaggioItem.Tot_H = (int)ViaggioItem.Tot_H.Value;
                        this.ViaggioItem.Tot_km = (int)ViaggioItem.Tot_km.Value;
                        values.Add("Tot_h", ViaggioItem.Tot_H.Value);
                        values.Add("Tot_km", ViaggioItem.Tot_km);
                    }
                }

                values.Add("ID_Viaggio_Collaboratore", ViaggioItem.ID_Viaggio_Collaboratore);
                if (this.IdPagamentoNexi > 0)
                {
                    values.Add("IdPagamentoNexi", this.IdPagamentoNexi);
                }
                values.Add("NazionePickup", ViaggioItem.NazionePickup);
                values.Add("NazioneDropOff", ViaggioItem.NazioneDropOff);
                values.Add("IDAliquota", ViaggioItem.IDAliquota);
                values.Add("DescrizioneAliquotaNazione", ViaggioItem.DescrizioneAliquotaNazione);
                values.Add("NaturaAliquotaNazione", ViaggioItem.NaturaAliquotaNazione);
                values.Add("IdValutaRichiesta", ViaggioItem.IdValutaRichiesta);
                values.Add("ValutaRichiesta", ViaggioItem.ValutaRichiesta);
                values.Add("CambioValutaDaEuro", ViaggioItem.CambioValutaDaEuro);
                values.Add("ValutaListino", ViaggioItem.ValutaListino);
                values.Add("CambioValutaListino", ViaggioItem.CambioValutaListino);
                // New customer trips are booked with Notifica false and every other state flag
                // false. They also carry AliquotaIva and Credito, which the update path does not
                // send.
                if (ViaggioItem.IDViaggio == 0)
                {
                    values.Add("ID_Cliente", idcliente);
                    values.Add("Prenotato", true);
                    values.Add("Fatturato", false);
                    values.Add("Eliminato", false);
                    values.Add("Notifica", false);
                    values.Add("Trasferito", false);
                    values.Add("Ricevuto", false);
                    values.Add("Condiviso", false);
                    values.Add("InCorso", false);
                    values.Add("Concluso", false);
                    values.Add("Annullato", false);
                    values.Add("ProntoFattura", false);
                    values.Add("ViaggioConfermatoAutista", false);
                    values.Add("ID_Azienda", ViaggioItem.ID_Azienda.ToString());
                    values.Add("AliquotaIva", ViaggioItem.AliquotaIva);
                    values.Add("Credito", ViaggioItem.Credito);
                    if (!autistaIsSaving)
                    {
                        values.Add("Source", "app_cliente");
                        values.Add("Version", Globals.AppVersion);
                        values.Add("Platform", Globals.DeviceOs);
                    }

                    return await InsertViaggio(values);
                }
                else
                {
                    // On update, Importo and Preventivo are removed from the dictionary, so an
                    // edit does not send the amounts. The driver ids are passed as -1, -1.
                    values.Add("IDViaggio", ViaggioItem.IDViaggio);
                    values.Add("TempoAttesa", ViaggioItem.TempoAttesa);
                    values.Add("KmMezzoFine", ViaggioItem.KmMezzoFine);
                    values.Add("KmMezzoInizio", ViaggioItem.KmMezzoInizio);
                    values.Remove("Importo");
                    values.Remove("Preventivo");
                    values.Add("ReportArrivalTime", this.ViaggioItem.ReportArrivalTime);
                    if (ViaggioItem.PickupTime != null)
                    {
                        values.Add("PickupTime", ViaggioItem.PickupTime.Value);
                    }
                    return await UpdateViaggio(values, -1, -1);
                }

            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Saves the smaller set of fields that can change on a received trip: rates, driver,
        /// vehicle, states, waiting time and notes. The amount is added only once Concluso is true.
        /// It reads SelectedAutistaItem, OldSelectedAutistaItem and SelectedMezzoItem, so
        /// LoadDDAutisti and LoadDDMezzi must have set them. An exception shows the save-failed
        /// alert.
        /// </summary>
        public async Task SaveViaggioRicevuto()
        {
            try
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                values.Add("AliquotaIva", this.ViaggioItem.AliquotaIva);
                values.Add("IDAliquota", this.ViaggioItem.IDAliquota);

                if (ViaggioItem.Concluso)
                {
                    values.Add("Importo", this.ViaggioItem.Importo);
                }
                string value = null;
                // A "-1" placeholder choice is sent as null, so choosing the placeholder in the
                // picker clears the driver or vehicle on the trip.
                if (SelectedAutistaItem.ID != "-1")
                {
                    value = SelectedAutistaItem.ID;
                }
                values.Add("ID_Autista", value);
                string value2 = null;
                if (SelectedMezzoItem.ID != "-1")
                {
                    value2 = SelectedMezzoItem.ID;
                }
                values.Add("ID_Mezzo", value2);

                values.Add("InCorso", ViaggioItem.InCorso);
                values.Add("Concluso", ViaggioItem.Concluso);
                values.Add("Annullato", ViaggioItem.Annullato);
                values.Add("ProntoFattura", ViaggioItem.ProntoFattura);
                values.Add("TempoAttesa", ViaggioItem.TempoAttesa);

                var ID_Viaggio_Collaboratore = ViaggioItem.ID_Viaggio_Collaboratore == null ? (int?)null : ViaggioItem.ID_Viaggio_Collaboratore;
                string Note = ViaggioItem.Note == null ? " " : ViaggioItem.Note;
                values.Add("ID_Viaggio_Collaboratore", ID_Viaggio_Collaboratore);
                values.Add("Note", Note);
                values.Add("IDViaggio", ViaggioItem.IDViaggio);

                // Driver ids go to the service only when a real driver was loaded, the picker now
                // holds a different object under !=, and notifica is set. The new choice then
                // becomes the baseline.
                if (OldSelectedAutistaItem.ID != "-1" && SelectedAutistaItem != OldSelectedAutistaItem && ViaggioItem.notifica)
                {
                    //update
                    await UpdateViaggio(values, Convert.ToInt32(OldSelectedAutistaItem.ID), Convert.ToInt32(SelectedAutistaItem.ID));
                    this.OldSelectedAutistaItem = SelectedAutistaItem;
                }
                else
                {
                    //update
                    await UpdateViaggio(values, -1, -1);
                }

            }
            catch (Exception ex)
            {
                await AlertSaveFailed();
            }
        }

        /// <summary>
        /// Same field set and driver-change rule as SaveViaggioRicevuto. The plain update goes
        /// through UpdateInviaViaggio, while the driver-change update goes through UpdateViaggio.
        /// </summary>
        public async Task SaveInviaViaggioRicevuto()
        {
            try
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                values.Add("AliquotaIva", this.ViaggioItem.AliquotaIva);
                values.Add("IDAliquota", this.ViaggioItem.IDAliquota);

                if (ViaggioItem.Concluso)
                {
                    values.Add("Importo", this.ViaggioItem.Importo);
                }
                string value = null;
                if (SelectedAutistaItem.ID != "-1")
                {
                    value = SelectedAutistaItem.ID;
                }
                values.Add("ID_Autista", value);
                string value2 = null;
                if (SelectedMezzoItem.ID != "-1")
                {
                    value2 = SelectedMezzoItem.ID;
                }
                values.Add("ID_Mezzo", value2);

                values.Add("InCorso", ViaggioItem.InCorso);
                values.Add("Concluso", ViaggioItem.Concluso);
                values.Add("Annullato", ViaggioItem.Annullato);
                values.Add("ProntoFattura", ViaggioItem.ProntoFattura);
                values.Add("TempoAttesa", ViaggioItem.TempoAttesa);

                var ID_Viaggio_Collaboratore = ViaggioItem.ID_Viaggio_Collaboratore == null ? (int?)null : ViaggioItem.ID_Viaggio_Collaboratore;
                string Note = ViaggioItem.Note == null ? " " : ViaggioItem.Note;
                values.Add("ID_Viaggio_Collaboratore", ID_Viaggio_Collaboratore);
                values.Add("Note", Note);
                values.Add("IDViaggio", ViaggioItem.IDViaggio);

                if (OldSelectedAutistaItem.ID != "-1" && SelectedAutistaItem != OldSelectedAutistaItem && ViaggioItem.notifica)
                {
                    //update
                    await UpdateViaggio(values, Convert.ToInt32(OldSelectedAutistaItem.ID), Convert.ToInt32(SelectedAutistaItem.ID));
                    this.OldSelectedAutistaItem = SelectedAutistaItem;
                }
                else
                {
                    //update
                    await UpdateInviaViaggio(values, -1, -1);
                }

            }
            catch (Exception ex)
            {
                await AlertSaveFailed();
            }
        }

        /// <summary>
        /// Wraps the fields with Role "cliente", which the admin saves also use, and posts them.
        /// Success means a success HTTP status and a body other than exactly "false"; an empty
        /// body, "0" or "False" also count as success.
        /// </summary>
        public async Task<bool> InsertViaggio(
            Dictionary<string, object> values,
            bool isAdmin = false)
        {
            InsUpdViaggioModel viaggioModel = new InsUpdViaggioModel
            {
                Values = values,
                Role = "cliente",
            };

            var response = await this.MelbetraWS.InsertViaggio(viaggioModel);
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }
            string responseContent = await response.Content.ReadAsStringAsync();
            if (responseContent == "false")
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Same reply rule as InsertViaggio, through the InsertInviaViaggio service call.
        /// </summary>
        public async Task<bool> InsertInviaViaggio(
            Dictionary<string, object> values,
            bool isAdmin = false)
        {
            InsUpdViaggioModel viaggioModel = new InsUpdViaggioModel
            {
                Values = values,
                Role = "cliente",
            };

            var response = await this.MelbetraWS.InsertInviaViaggio(viaggioModel);
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }
            string responseContent = await response.Content.ReadAsStringAsync();
            if (responseContent == "false")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Passing -1 for both driver ids reports no driver change. Success requires a success
        /// status and a body of exactly "1"; anything else, including "true" or "1" inside quotes,
        /// gives false.
        /// </summary>
        public async Task<bool> UpdateViaggio(Dictionary<string, object> values, int oldSelectedAutistaID, int newSelectedAutistaID)
        {
            InsUpdViaggioModel viaggioModel = new InsUpdViaggioModel
            {
                Values = values,
                Role = "cliente",
                OldSelectedAutistaID = oldSelectedAutistaID,
                NewSelectedAutistaID = newSelectedAutistaID
            };

            var response = await this.MelbetraWS.UpdateViaggio(viaggioModel);
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }
            string responseContent = await response.Content.ReadAsStringAsync();
            if (responseContent != "1")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Same request shape and reply rule as UpdateViaggio, through the UpdateInviaViaggio
        /// service call.
        /// </summary>
        public async Task<bool> UpdateInviaViaggio(Dictionary<string, object> values, int oldSelectedAutistaID, int newSelectedAutistaID)
        {
            InsUpdViaggioModel viaggioModel = new InsUpdViaggioModel
            {
                Values = values,
                Role = "cliente",
                OldSelectedAutistaID = oldSelectedAutistaID,
                NewSelectedAutistaID = newSelectedAutistaID
            };

            var response = await this.MelbetraWS.UpdateInviaViaggio(viaggioModel);
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }
            string responseContent = await response.Content.ReadAsStringAsync();
            if (responseContent != "1")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the customer configuration, or null. A service exception is shown in an alert
        /// and turned into null, which makes SaveViaggioCliente skip its time checks.
        /// </summary>
        public async Task<Dictionary<string, object>> GetConfigurazioneCliente(int idCliente, string idAzienda)
        {
            Dictionary<string, object> configurazione = null;
            try
            {
                configurazione = await this.MelbetraWS.GetConfigurazioneCliente(idCliente, idAzienda);
            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Errore!", "Impossibile aggiornare il viaggio", "OK");
            }
            return configurazione;
        }

        /// <summary>
        /// Assigns the trip to the company in SelectedAziendaItem. Success needs a success status
        /// and a body of exactly "true", and each outcome is shown in an alert. The ID goes through
        /// Convert.ToInt32, so the "-1" placeholder is sent as -1.
        /// </summary>
        public async Task AssegnaViaggioCollabora()
        {
            AssegnaCollaboraModel assegnaModel = new AssegnaCollaboraModel
            {
                IDViaggio = ViaggioItem.IDViaggio,
                IDAzienda = Convert.ToInt32(SelectedAziendaItem.ID),

            };
            var response = await this.MelbetraWS.AssegnaViaggioCollabora(assegnaModel);
            if (!response.IsSuccessStatusCode)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Errore!", "L'assegnazione non è avvenuta correttamente", "OK");
                return;
            }

            var responseContent = await response.Content.ReadAsStringAsync();

            if (responseContent != "true")
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Errore!", "L'assegnazione non è avvenuta correttamente", "OK");
                return;
            }

            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Messaggio!", "L'assegnazione è avvenuta con successo", "OK");
        }

        /// <summary>
        /// Assigns the trip to the collaborator in SelectedAutistaCollaboratoreItem, with the
        /// trip's Categoria as the vehicle category. Exceptions here, such as a non-numeric ID,
        /// reach the caller.
        /// </summary>
        public async Task AssegnaViaggioCollInterno()
        {
            AssegnaCollaboraModel assegnaModel = new AssegnaCollaboraModel
            {
                IDViaggio = ViaggioItem.IDViaggio,
                IDAutista = Convert.ToInt32(SelectedAutistaCollaboratoreItem.ID),
                CatMezzo = ViaggioItem.Categoria,
            };

            var response = await this.MelbetraWS.AssegnaViaggioCollInterno(assegnaModel);
            if (!response.IsSuccessStatusCode)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Errore!", "L'assegnazione non è avvenuta correttamente", "OK");
                return;
            }

            var responseContent = await response.Content.ReadAsStringAsync();
            // The reply must be a JSON object with a ret key. When ret is "Error", the error key's
            // text is shown; any other ret counts as success.
            var deserializedResponse = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseContent);
            if (deserializedResponse["ret"].ToString().Equals("Error"))
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Errore!", deserializedResponse["error"].ToString(), "OK");
                return;
            }
            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Messaggio!", "L'assegnazione è avvenuta con successo", "OK");
        }

        /// <summary>
        /// Asks the service to take back a shared trip and reports through events instead of
        /// alerts. A failed status or ret "Error" raises ViaggioRipresoFail, and anything else
        /// raises ViaggioRipresoSuccess; both carry ViaggioItem.
        /// </summary>
        public async Task RiprendiViaggioCondiviso()
        {
            RiprendiViaggioCondivisoModel ripresaModel = new RiprendiViaggioCondivisoModel
            {
                IDViaggio = ViaggioItem.IDViaggio,
            };

            var response = await this.MelbetraWS.RiprendiViaggioCondiviso(ripresaModel);
            if (!response.IsSuccessStatusCode)
            {
                ViaggioRipresoFail(this, new ViaggioModelEventArgs { Viaggio = ViaggioItem });
                return;
            }

            var responseContent = await response.Content.ReadAsStringAsync();
            var deserializedResponse = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseContent);
            if (deserializedResponse["ret"].ToString().Equals("Error"))
            {
                ViaggioRipresoFail(this, new ViaggioModelEventArgs { Viaggio = ViaggioItem });
                return;
            }

            ViaggioRipresoSuccess(this, new ViaggioModelEventArgs { Viaggio = ViaggioItem });
        }

        /// <summary>
        /// Fills Params with the booking hours. A success reply without a ret key replaces Params
        /// with the server's dictionary. A reply with ret, a failed status or an exception adds the
        /// defaults 9, 21 and 7, which SaveViaggioCliente turns into 09:00, 21:00 and 07:00. Add
        /// needs Params to exist and not already hold those keys.
        /// </summary>
        public async Task GetInserimentoViaggiParameters()
        {
            var response = new Dictionary<string, object>();
            try
            {
                var awaiterResponse = await this.MelbetraWS.GetInserimentoViaggiParameters();
                if (awaiterResponse.IsSuccessStatusCode)
                {
                    string responseContent = await awaiterResponse.Content.ReadAsStringAsync();
                    response = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseContent);
                    if (response.ContainsKey("ret"))
                    {
                        Params.Add("InizioViaggio", 9);
                        Params.Add("InizioNotte", 21);
                        Params.Add("FineNotte", 7);
                    }
                    else
                    {
                        // The server's keys are used as they are. It must supply InizioViaggio,
                        // InizioNotte and FineNotte itself for SaveViaggioCliente's fallback times
                        // to be found.
                        this.Params = response;
                    }
                }
                else
                {
                    Params.Add("InizioViaggio", 9);
                    Params.Add("InizioNotte", 21);
                    Params.Add("FineNotte", 7);
                }
            }
            catch (Exception ex)
            {
                Params.Add("InizioViaggio", 9);
                Params.Add("InizioNotte", 21);
                Params.Add("FineNotte", 7);
            }
        }
    }
}
