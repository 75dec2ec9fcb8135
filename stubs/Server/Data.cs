// Part of the back-end stand-in (stubs/Server): the in-memory data and its seed. StandInData holds
// every record the endpoints read and change (companies, users, customers, drivers, vehicles, trips,
// tariffs, areas, payments, loyalty, ...) and is filled afresh at each start from seed.json, whose
// dates are relative to the day the server starts. The record classes use the app's own JSON names
// where the app reads them as they are (ViaggiModel, AutistiModel, MezziModel, Passeggeri, ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>All the stand-in's data. Every endpoint works on it while holding <see cref="Sync"/>.</summary>
    public sealed class StandInData
    {
        [JsonIgnore] public readonly object Sync = new object();

        // Reference data
        public Dictionary<string, decimal> ExchangeRates { get; set; } = new Dictionary<string, decimal>();
        public List<Category> Categories { get; set; } = new List<Category>();
        public List<PaymentMethod> PaymentMethods { get; set; } = new List<PaymentMethod>();
        public List<string> Provinces { get; set; } = new List<string>();
        public List<Place> Places { get; set; } = new List<Place>();
        public Dictionary<string, Dictionary<string, LoyaltyText>> LoyaltySettings { get; set; } = new Dictionary<string, Dictionary<string, LoyaltyText>>();

        // Companies and what they offer
        public List<Company> Companies { get; set; } = new List<Company>();
        public List<Area> Areas { get; set; } = new List<Area>();
        public List<ServiceType> Services { get; set; } = new List<ServiceType>();
        public List<Tour> Tours { get; set; } = new List<Tour>();
        public List<RentalStation> RentalStations { get; set; } = new List<RentalStation>();
        public List<CarPoolingTrip> CarPooling { get; set; } = new List<CarPoolingTrip>();
        public List<PartnerGroup> PartnerGroups { get; set; } = new List<PartnerGroup>();

        // People
        public List<Customer> Customers { get; set; } = new List<Customer>();
        public List<User> Users { get; set; } = new List<User>();
        public List<Driver> Drivers { get; set; } = new List<Driver>();
        public List<Vehicle> Vehicles { get; set; } = new List<Vehicle>();
        public List<Passenger> Passengers { get; set; } = new List<Passenger>();

        // Trips and what follows them
        public List<Trip> Trips { get; set; } = new List<Trip>();
        public List<Invoice> Invoices { get; set; } = new List<Invoice>();
        public List<Receipt> Receipts { get; set; } = new List<Receipt>();
        public List<Refuel> Refuels { get; set; } = new List<Refuel>();
        public List<Presence> Presences { get; set; } = new List<Presence>();
        public List<Position> Positions { get; set; } = new List<Position>();

        // Money
        public List<NexiCard> NexiCards { get; set; } = new List<NexiCard>();
        public List<NexiTripPayment> NexiPayments { get; set; } = new List<NexiTripPayment>();
        public HashSet<int> NexiPaidTrips { get; set; } = new HashSet<int>();
        public List<Voucher> Vouchers { get; set; } = new List<Voucher>();
        public List<CreditMovement> CreditMovements { get; set; } = new List<CreditMovement>();
        public List<LoyaltyLog> LoyaltyLogs { get; set; } = new List<LoyaltyLog>();

        // Sign-in and devices
        public List<OneTimeCode> Codes { get; set; } = new List<OneTimeCode>();
        public Dictionary<string, int> Sessions { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> LrmTokens { get; set; } = new Dictionary<string, int>();
        /// <summary>The lrm token given with each session token.</summary>
        public Dictionary<string, string> SessionLrm { get; set; } = new Dictionary<string, string>();
        public List<Device> Devices { get; set; } = new List<Device>();
        public List<AssociationRequest> AssociationRequests { get; set; } = new List<AssociationRequest>();
        public Dictionary<string, StoredFile> Files { get; set; } = new Dictionary<string, StoredFile>(StringComparer.OrdinalIgnoreCase);

        #region Look-ups

        public Company Company(int? id) => id == null ? null : Companies.FirstOrDefault(c => c.IDAzienda == id);
        public Company CompanyByCode(string code) => Companies.FirstOrDefault(c => string.Equals(c.Codice, code?.Trim(), StringComparison.OrdinalIgnoreCase));
        public Customer Customer(int? id) => id == null ? null : Customers.FirstOrDefault(c => c.IDCliente == id && !c.Eliminato);
        public User User(int id) => Users.FirstOrDefault(u => u.Id == id && !u.Deleted);
        public Driver Driver(int? id) => id == null ? null : Drivers.FirstOrDefault(d => d.IDAutista == id && !d.Eliminato);
        public Vehicle Vehicle(int? id) => id == null ? null : Vehicles.FirstOrDefault(v => v.IDMezzo == id && !v.Eliminato);
        public Trip Trip(int? id) => id == null ? null : Trips.FirstOrDefault(t => t.IDViaggio == id && !t.Eliminato);
        public Category Category(string id) => Categories.FirstOrDefault(c => string.Equals(c.Id, id, StringComparison.OrdinalIgnoreCase));
        public PaymentMethod PaymentMethod(string name) => PaymentMethods.FirstOrDefault(p => string.Equals(p.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase) || p.Id == name);
        public ServiceType Service(int? id) => id == null ? null : Services.FirstOrDefault(s => s.IDTipoServizio == id);

        public User UserByEmail(string email) =>
            string.IsNullOrWhiteSpace(email) ? null : Users.FirstOrDefault(u => !u.Deleted && string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>A user whose phone is the same number, written with or without the country prefix.</summary>
        public User UserByPhone(string phone)
        {
            string digits = Digits(phone);
            if (digits.Length < 6)
            {
                return null;
            }
            return Users.FirstOrDefault(u => !u.Deleted && SamePhone(u.Phone, phone));
        }

        public static string Digits(string text) => new string((text ?? "").Where(char.IsDigit).ToArray());

        public static bool SamePhone(string a, string b)
        {
            string da = Digits(a), db = Digits(b);
            if (da.Length < 6 || db.Length < 6)
            {
                return false;
            }
            return da == db || da.EndsWith(db, StringComparison.Ordinal) || db.EndsWith(da, StringComparison.Ordinal);
        }

        public int NextId<T>(IEnumerable<T> items, Func<T, int> id, int floor = 1) => Math.Max(floor, items.Select(id).DefaultIfEmpty(0).Max() + 1);

        /// <summary>The display name of a customer: its company name, else its person's name.</summary>
        public static string CustomerName(Customer c)
        {
            if (c == null)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(c.RagioneSociale) && string.IsNullOrWhiteSpace(c.Nome) && string.IsNullOrWhiteSpace(c.Cognome))
            {
                return c.RagioneSociale;
            }
            string person = $"{c.Nome} {c.Cognome}".Trim();
            return string.IsNullOrWhiteSpace(c.RagioneSociale) ? person : $"{c.RagioneSociale} ({person})";
        }

        #endregion

        #region Seed

        /// <summary>Reads the seed: seed.json next to the assembly, else the copy embedded in it.</summary>
        public static string ReadSeedText()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "seed.json");
            if (!File.Exists(file))
            {
                file = Path.Combine(Path.GetDirectoryName(typeof(StandInData).Assembly.Location) ?? "", "seed.json");
            }
            if (File.Exists(file))
            {
                return File.ReadAllText(file);
            }
            using Stream stream = typeof(StandInData).Assembly.GetManifestResourceStream("Server.seed.json")
                ?? throw new FileNotFoundException("seed.json is neither next to the server nor embedded in it");
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        /// <summary>Builds the data from the seed text, turning its relative dates into dates around now.</summary>
        public static StandInData Load(string seedText, DateTime now)
        {
            JObject seed = JObject.Parse(seedText);
            DateTime today = now.Date;
            var serializer = JsonSerializer.Create(Wire.Settings);

            T Read<T>(string name) where T : new()
            {
                JToken token = seed[name];
                return token == null ? new T() : token.ToObject<T>(serializer);
            }

            List<T> ReadList<T>(string name, Action<JObject> prepare = null)
            {
                var list = new List<T>();
                if (seed[name] is JArray array)
                {
                    foreach (JObject item in array.OfType<JObject>())
                    {
                        prepare?.Invoke(item);
                        list.Add(item.ToObject<T>(serializer));
                    }
                }
                return list;
            }

            // "DaysFromToday" + "Time" (+ "HoursFromNow") → the record's date.
            DateTime When(JObject item)
            {
                double days = item.Value<double?>("DaysFromToday") ?? 0;
                DateTime when;
                if (item["HoursFromNow"] != null)
                {
                    when = now.AddDays(days).AddHours(item.Value<double>("HoursFromNow"));
                    when = new DateTime(when.Year, when.Month, when.Day, when.Hour, when.Minute, 0);
                }
                else
                {
                    TimeSpan time = TimeSpan.TryParse(item.Value<string>("Time") ?? "00:00", CultureInfo.InvariantCulture, out TimeSpan t) ? t : TimeSpan.Zero;
                    when = today.AddDays(days).Add(time);
                }
                foreach (string key in new[] { "DaysFromToday", "Time", "HoursFromNow" })
                {
                    item.Remove(key);
                }
                return DateTime.SpecifyKind(when, DateTimeKind.Unspecified);
            }

            var data = new StandInData
            {
                ExchangeRates = Read<Dictionary<string, decimal>>("ExchangeRates"),
                Categories = ReadList<Category>("Categories"),
                PaymentMethods = ReadList<PaymentMethod>("PaymentMethods"),
                Provinces = Read<List<string>>("Provinces"),
                Places = ReadList<Place>("Places"),
                LoyaltySettings = Read<Dictionary<string, Dictionary<string, LoyaltyText>>>("LoyaltySettings"),
                Companies = ReadList<Company>("Companies"),
                Areas = ReadList<Area>("Areas"),
                Services = ReadList<ServiceType>("Services"),
                Tours = ReadList<Tour>("Tours"),
                RentalStations = ReadList<RentalStation>("RentalStations"),
                PartnerGroups = ReadList<PartnerGroup>("PartnerGroups"),
                Customers = ReadList<Customer>("Customers"),
                Users = ReadList<User>("Users"),
                Passengers = ReadList<Passenger>("Passengers"),
                NexiCards = ReadList<NexiCard>("NexiCards"),
                Receipts = ReadList<Receipt>("Receipts"),
            };

            data.CarPooling = ReadList<CarPoolingTrip>("CarPooling", item => item["DataOra"] = When(item));
            foreach (CarPoolingTrip trip in data.CarPooling)
            {
                trip.DataInserimento = trip.DataModifica = DateTime.SpecifyKind(today.AddDays(-7), DateTimeKind.Unspecified);
                foreach (CarPoolingLeg leg in trip.Tratte)
                {
                    leg.IdViaggio = trip.Id;
                }
            }

            // Driver licences and permits: a number of days from today.
            data.Drivers = ReadList<Driver>("Drivers", item =>
            {
                foreach (JProperty p in item.Properties().Where(p => p.Name.StartsWith("Scadenza", StringComparison.Ordinal) && p.Value.Type == JTokenType.Integer).ToList())
                {
                    p.Value = DateTime.SpecifyKind(today.AddDays(p.Value.Value<int>()), DateTimeKind.Unspecified);
                }
            });
            data.Vehicles = ReadList<Vehicle>("Vehicles", item =>
            {
                item["ScadenzaRevisione"] ??= DateTime.SpecifyKind(today.AddDays(200), DateTimeKind.Unspecified);
                item["ScadenzaAssicurazione"] ??= DateTime.SpecifyKind(today.AddDays(150), DateTimeKind.Unspecified);
            });
            foreach (Vehicle v in data.Vehicles)
            {
                v.MezzoCompleto = v.Describe();
            }

            data.Vouchers = ReadList<Voucher>("Vouchers", item =>
            {
                if (item["UsedDaysFromToday"] != null)
                {
                    item["UsedAt"] = DateTime.SpecifyKind(today.AddDays(item.Value<int>("UsedDaysFromToday")).AddHours(12), DateTimeKind.Unspecified);
                    item.Remove("UsedDaysFromToday");
                }
            });
            data.Invoices = ReadList<Invoice>("Invoices", item => item["Data"] = When(item));
            data.LoyaltyLogs = ReadList<LoyaltyLog>("LoyaltyLogs", item => item["Data"] = When(item));
            data.Refuels = ReadList<Refuel>("Refuels", item => item["Data"] = When(item));
            data.Presences = ReadList<Presence>("Presences", item =>
            {
                int? minutes = item.Value<int?>("DurationMinutes");
                item.Remove("DurationMinutes");
                DateTime start = When(item);
                item["DataInizio"] = start;
                if (minutes != null)
                {
                    item["DataFine"] = start.AddMinutes(minutes.Value);
                }
            });

            data.Trips = ReadList<Trip>("Trips", item =>
            {
                int? pickupAgo = item.Value<int?>("PickupTimeMinutesAgo");
                int? sharedAgo = item.Value<int?>("SharedMinutesAgo");
                int minutes = item.Value<int?>("DurationMinutes") ?? 60;
                foreach (string key in new[] { "PickupTimeMinutesAgo", "SharedMinutesAgo", "DurationMinutes" })
                {
                    item.Remove(key);
                }
                DateTime start = When(item);
                item["Data"] = start;
                item["dtfine"] = start.AddMinutes(minutes);
                if (pickupAgo != null)
                {
                    item["PickupTime"] = DateTime.SpecifyKind(now.AddMinutes(-pickupAgo.Value), DateTimeKind.Unspecified);
                }
                if (sharedAgo != null)
                {
                    item["SharedAt"] = DateTime.SpecifyKind(now.AddMinutes(-sharedAgo.Value), DateTimeKind.Unspecified);
                }
                // Passengers named by id become the trip's passenger records.
                if (item["Passeggeri"] is JArray ids && ids.All(t => t.Type == JTokenType.Integer))
                {
                    item["Passeggeri"] = new JArray(ids.Select(id =>
                    {
                        Passenger p = data.Passengers.FirstOrDefault(x => x.IDPasseggero == id.Value<int>());
                        return p == null ? null : JObject.FromObject(TripPassenger.From(p, item.Value<int>("IDViaggio")), serializer);
                    }).Where(t => t != null));
                }
            });

            // Everything a trip shows that follows from its ids.
            foreach (Trip trip in data.Trips)
            {
                data.Complete(trip);
                if (trip.NumeroProgressivo_Int == null)
                {
                    data.Number(trip);
                }
            }

            // Trips paid by a stored Nexi card have a Nexi payment record, not yet allowed for the
            // driver and not paid.
            foreach (Trip trip in data.Trips)
            {
                data.EnsureNexiRecord(trip);
            }
            return data;
        }

        #endregion

        #region Trip helpers shared by the endpoint groups

        /// <summary>Fills what a trip shows from its ids: driver and vehicle names, customer,
        /// category, service name, type flags and currency.</summary>
        public void Complete(Trip trip)
        {
            Driver driver = Driver(trip.ID_Autista);
            trip.Autista = driver?.Intestazione;
            Vehicle vehicle = Vehicle(trip.ID_Mezzo);
            trip.Mezzo = vehicle?.Describe();
            Customer customer = Customer(trip.ID_Cliente);
            if (customer != null && (string.IsNullOrWhiteSpace(trip.Cliente) || trip.ID_Collaboratore == null))
            {
                trip.Cliente = CustomerName(customer);
            }
            if (string.IsNullOrWhiteSpace(trip.Categoria) && !string.IsNullOrWhiteSpace(trip.CatMezzo))
            {
                trip.Categoria = trip.CatMezzo;
            }
            trip.CatMezzo = trip.Categoria;
            Category category = Category(trip.Categoria);
            if (category != null)
            {
                trip.NumMaxPasseggeri = category.Seats;
                trip.NumMaxBagStiva = category.Baggage;
                trip.NumMaxBagMano = category.Luggage;
                trip.CatTitolo = category.Desc;
            }
            trip.IsDisposizione = trip.TD == 2;
            ServiceType service = Service(trip.ID_Tipo_Servizio);
            if (trip.TD == 2 && service != null)
            {
                trip.TipoServizio = service.TipoServizio;
            }
            else if (string.IsNullOrWhiteSpace(trip.TipoServizio))
            {
                trip.TipoServizio = trip.TD switch { 2 => "Disposizione", 3 => "Tour", 5 => "Car pooling", 58 => "Noleggio", _ => "Transfer" };
            }
            if (trip.Quantity <= 0)
            {
                trip.Quantity = 1;
            }
            // The asked currency's name and rate follow from its id; a trip with none is in euro.
            if (string.IsNullOrWhiteSpace(trip.ValutaRichiesta))
            {
                trip.IdValutaRichiesta = trip.IdValutaRichiesta is >= 1 and <= 4 ? trip.IdValutaRichiesta : 1;
                trip.ValutaRichiesta = TripEndpoints.ValutaNames[trip.IdValutaRichiesta];
            }
            if (trip.CambioValutaDaEuro == 0)
            {
                trip.CambioValutaDaEuro = ExchangeRates.TryGetValue(trip.ValutaRichiesta, out decimal rate) ? rate : 1;
            }
            trip.Passeggeri ??= new List<TripPassenger>();
            if (trip.AliquotaIva == null)
            {
                trip.AliquotaIva = Company(trip.ID_Azienda)?.AliquotaIva ?? 10;
            }
            if (trip.Importo != null && trip.AliquotaIva != null)
            {
                trip.Imponibile = Math.Round(trip.Importo.Value, 2);
            }
        }

        /// <summary>Gives a trip the next booking number of its company, e.g. "2025/0012".</summary>
        public void Number(Trip trip)
        {
            int next = Trips.Where(t => t.ID_Azienda == trip.ID_Azienda && t.NumeroProgressivo_Int != null)
                .Select(t => t.NumeroProgressivo_Int.Value).DefaultIfEmpty(0).Max() + 1;
            trip.NumeroProgressivo_Int = next;
            trip.NumeroProgressivo = $"{trip.Data.Year}/{next:0000}";
        }

        /// <summary>A trip paid by card, whose customer has a Nexi card, gets its Nexi payment record, on the card
        /// the app sent (IdPagamentoNexi), else on the customer's first.</summary>
        public NexiTripPayment EnsureNexiRecord(Trip trip)
        {
            NexiTripPayment record = NexiPayments.FirstOrDefault(n => n.IdViaggio == trip.IDViaggio);
            if (record != null)
            {
                return record;
            }
            bool byNexi = PaymentMethod(trip.ModalitaPagamento)?.Nexi == true;
            int? sent = trip.Extra.TryGetValue("IdPagamentoNexi", out JToken id) ? Wire.Int(id) : null;
            NexiCard card = NexiCards.FirstOrDefault(c => c.IdCliente == trip.ID_Cliente && c.IdAzienda == trip.ID_Azienda && (sent == null || c.ID == sent));
            if (!byNexi || card == null)
            {
                return null;
            }
            record = new NexiTripPayment
            {
                ID = NextId(NexiPayments, n => n.ID, 7001),
                IdViaggio = trip.IDViaggio,
                IdAzienda = trip.ID_Azienda,
                IdCliente = trip.ID_Cliente,
                IdPagamentoNexi = card.ID,
                Importo = trip.Importo ?? 0,
            };
            NexiPayments.Add(record);
            return record;
        }

        #endregion
    }

    #region Reference data

    public sealed class Category
    {
        public string Id { get; set; }
        /// <summary>Catalog key of the title, e.g. "BusinessClassTitle".</summary>
        public string Title { get; set; }
        public string Desc { get; set; }
        public string Summary { get; set; }
        public string Example { get; set; }
        public string Seats { get; set; }
        public string Baggage { get; set; }
        public string Luggage { get; set; }
    }

    public sealed class PaymentMethod
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>Paid to the driver or the company directly (cash, card, PayPal).</summary>
        public bool Direct { get; set; }
        /// <summary>Paid through Nexi with the customer's stored card.</summary>
        public bool Nexi { get; set; }
    }

    /// <summary>A known address, for turning an address text into coordinates (viaggi/getcoords).</summary>
    public sealed class Place
    {
        public string Description { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public string Route { get; set; }
        public string Number { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Region { get; set; }
        public string Country { get; set; }
        public string Cap { get; set; }
    }

    /// <summary>The texts of a loyalty programme in one language.</summary>
    public sealed class LoyaltyText
    {
        public string BigText { get; set; }
        public string SmallText { get; set; }
        public string Url { get; set; }
        public int Multiplier { get; set; }
        public string UpdateSmallText { get; set; }
        public string ConfirmedSmallText { get; set; }
    }

    #endregion

    #region Companies

    public sealed class Company
    {
        public int IDAzienda { get; set; }
        /// <summary>The 4-character code a user types on the first screen.</summary>
        public string Codice { get; set; }
        public string Nome { get; set; }
        public string NomeCommerciale { get; set; }
        public string Citta { get; set; }
        public string Provincia { get; set; }
        public string Indirizzo { get; set; }
        public string Civico { get; set; }
        public string Nazione { get; set; }
        public string Telefono { get; set; }
        public string Cellulare { get; set; }
        public string Email { get; set; }
        public string Web { get; set; }
        public string PIva { get; set; }
        public string CFiscale { get; set; }
        /// <summary>Absolute URL, or a path on this server (e.g. "public/loghi/limo.png").</summary>
        public string Logo { get; set; }
        public string Firma { get; set; }
        public bool Premium { get; set; }
        public bool Certified { get; set; }
        public int DelayPercentage { get; set; }
        /// <summary>Minutes a company without Premium waits before it may buy a shared trip.</summary>
        public int NoPremiumDelayMinutes { get; set; }
        public string VideoPitch { get; set; }
        public bool Eliminato { get; set; }
        public Dictionary<string, bool> Features { get; set; } = new Dictionary<string, bool>();
        public List<string> ApiKeys { get; set; } = new List<string>();
        public decimal AliquotaIva { get; set; } = 10;
        public bool PrezzoTotaleSlaves { get; set; } = true;
        public bool NotificheEmail { get; set; }
        public bool NotifichePush { get; set; }
        /// <summary>The electronic-receipt add-on (Billy).</summary>
        public bool Billy { get; set; }
        public AdeCredentials Ade { get; set; }
        public List<int> DirectPartners { get; set; } = new List<int>();
        public List<string> PaymentMethods { get; set; } = new List<string>();
        public Dictionary<string, int> Params { get; set; } = new Dictionary<string, int>();
        /// <summary>The configuration every customer of the company starts from.</summary>
        public Dictionary<string, JToken> CustomerDefaults { get; set; } = new Dictionary<string, JToken>();
        public Dictionary<string, Tariff> Tariffs { get; set; } = new Dictionary<string, Tariff>();
        public decimal ChildSeatPrice { get; set; }
        public decimal NightSurchargePercent { get; set; }
        public double KmPerDayRental { get; set; }
        /// <summary>A notice shown with the company's trips (HTML), empty for none.</summary>
        public string Comunicazione { get; set; }
    }

    public sealed class AdeCredentials
    {
        public string AeUser { get; set; }
        public string AePassword { get; set; }
        public string AePin { get; set; }
    }

    /// <summary>A company's price list for one vehicle category, in euro without VAT.</summary>
    public sealed class Tariff
    {
        public decimal BaseFare { get; set; }
        public decimal PerKm { get; set; }
        public decimal PerHour { get; set; }
        public decimal MinFare { get; set; }
        public decimal PerDay { get; set; }
    }

    /// <summary>A served area: a circle around a city, with its minimum booking notice.</summary>
    public sealed class Area
    {
        public int Id { get; set; }
        public int IdAzienda { get; set; }
        public string Nome { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public double RadiusKm { get; set; }
        public int? Tempo_inserimento { get; set; }
    }

    /// <summary>A service offered to book (a Disposizione of some hours), as TipoServizi.</summary>
    public sealed class ServiceType
    {
        public int IDTipoServizio { get; set; }
        public int ID_Azienda { get; set; }
        public string TipoServizio { get; set; }
        public string Descrizione { get; set; }
        public int? Ore { get; set; }
        public int? Km { get; set; }
        public bool IsDisposizione { get; set; }
        public bool Eliminato { get; set; }
    }

    public sealed class Tour
    {
        public int Id { get; set; }
        public int IDAzienda { get; set; }
        public string Name { get; set; }
        public string TipoServizio { get; set; }
        public string Descrizione { get; set; }
        public int? Ore { get; set; }
        public int? Km { get; set; }
        public string Partenza { get; set; }
        public string Provincia { get; set; }
        public double? Lat { get; set; }
        public double? Lng { get; set; }
        public string Link { get; set; }
    }

    public sealed class RentalStation
    {
        public int Id { get; set; }
        public int IDAzienda { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public string Provincia { get; set; }
    }

    /// <summary>A car-pooling trip with its stops (the app's CarPooling_Viaggio).</summary>
    public sealed class CarPoolingTrip
    {
        public int Id { get; set; }
        public string Codice { get; set; }
        public string TipoMezzo { get; set; }
        public int IdAzienda { get; set; }
        public string Titolo { get; set; }
        public string Partenza { get; set; }
        public int NPasseggeriMax { get; set; }
        public DateTime DataOra { get; set; }
        public int LimiteEliminazione { get; set; }
        public int LimitePrenotazione { get; set; }
        public DateTime DataInserimento { get; set; }
        public DateTime DataModifica { get; set; }
        public string Autore { get; set; }
        public List<CarPoolingLeg> Tratte { get; set; } = new List<CarPoolingLeg>();
    }

    public sealed class CarPoolingLeg
    {
        public int Id { get; set; }
        public int IdViaggio { get; set; }
        public string Destinazione { get; set; }
        public decimal Importo { get; set; }
        public decimal Iva { get; set; }
        public int Durata { get; set; }
        public int Ordine { get; set; }
    }

    /// <summary>A group of partner companies with its marketplace notification switches.</summary>
    public sealed class PartnerGroup
    {
        public int Id { get; set; }
        public int IdAzienda { get; set; }
        public string Name { get; set; }
        public string GroupType { get; set; }
        public bool AllowMarketplaceEmail { get; set; }
        public bool AllowMarketplacePush { get; set; }
        public List<int> Members { get; set; } = new List<int>();
    }

    #endregion

    #region People

    /// <summary>A customer of a company (the app's ClientiModel, plus what the server keeps about it).</summary>
    public sealed class Customer
    {
        public int IDCliente { get; set; }
        public int ID_Azienda { get; set; }
        public string RagioneSociale { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string Indirizzo { get; set; }
        public string Citta { get; set; }
        public string Cap { get; set; }
        public string Nazione { get; set; }
        public string Telefono { get; set; }
        public string Cellulare { get; set; }
        public string Email { get; set; }
        public string PartitaIva { get; set; }
        public string CodFiscale { get; set; }
        public string Note { get; set; }
        public bool Eliminato { get; set; }
        public bool Bloccato { get; set; }
        /// <summary>A corporate account whose users book for it; its code lets a user join it.</summary>
        public bool IsMaster { get; set; }
        public string CodiceMaster { get; set; }
        public int? IdClienteMaster { get; set; }
        public bool PrezzoTotaleSlaves { get; set; } = true;
        public string Logo { get; set; }
        public string Alias { get; set; }
        public bool IsHotel { get; set; }
        public decimal Credito { get; set; }
        public List<string> PaymentMethods { get; set; } = new List<string>();
        public List<string> Commesse { get; set; } = new List<string>();
        public List<string> Cdc { get; set; } = new List<string>();
        /// <summary>This customer's own configuration values, over the company's defaults.</summary>
        public Dictionary<string, JToken> Config { get; set; } = new Dictionary<string, JToken>();
        /// <summary>The personalised configuration (GetConfig): {Nome, Valore, Bloccato}.</summary>
        public List<JObject> ConfigPersonalizzata { get; set; } = new List<JObject>();
        /// <summary>Billing data (PA_CessionarioCommittente), null until saved.</summary>
        public JObject Billing { get; set; }
        /// <summary>A stored card's last digits (payment/insertpayment).</summary>
        public string CcNumbers { get; set; }
    }

    /// <summary>Someone who signs in: a customer, a driver, an admin, or both admin and driver.</summary>
    public sealed class User
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Country { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public int IdAzienda { get; set; }
        public List<string> Grants { get; set; } = new List<string>();
        public int? IdCliente { get; set; }
        public int? IdAutista { get; set; }
        public bool IsCompany { get; set; }
        public string CompanyEmail { get; set; }
        public bool IsHotel { get; set; }
        /// <summary>"active", or "pending" while the registration is not complete.</summary>
        public string Status { get; set; } = "active";
        public bool OtpValidated { get; set; }
        public bool Deleted { get; set; }

        public bool Has(string grant) => Grants.Any(g => string.Equals(g, grant, StringComparison.OrdinalIgnoreCase));
        public bool IsAdmin => Has("admin") || Has("super_admin");
        public bool IsDriver => IdAutista != null && Has("autista");
        public bool IsCustomer => IdCliente != null && !IsAdmin && !IsDriver;
    }

    /// <summary>A driver (the app's AutistiModel).</summary>
    public sealed class Driver
    {
        public int IDAutista { get; set; }
        public int ID_Azienda { get; set; }
        public string RagioneSociale { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string Intestazione => string.IsNullOrEmpty(RagioneSociale) ? $"{Nome} {Cognome}" : string.IsNullOrEmpty(Nome) && string.IsNullOrEmpty(Cognome) ? RagioneSociale : $"{RagioneSociale} ({Nome} {Cognome})";
        public string Indirizzo { get; set; }
        public string Citta { get; set; }
        public int? Provincia { get; set; }
        public int? Regione { get; set; }
        public string Cap { get; set; }
        public string Telefono { get; set; }
        public string Fax { get; set; }
        public string Cellulare { get; set; }
        public string CellulareS { get; set; }
        public string Email { get; set; }
        public string NomeSkype { get; set; }
        public string PartitaIva { get; set; }
        public string CodFiscale { get; set; }
        public string NumeroPatente { get; set; }
        public string PatenteTipo { get; set; }
        public DateTime? ScadenzaPatente { get; set; }
        public DateTime? ScadenzaKb { get; set; }
        public string Note { get; set; }
        public bool Eliminato { get; set; }
        public string UserName { get; set; }
        public bool? IsCollaboratore { get; set; }
        public int? Voto { get; set; }
        public string Email_Notifica { get; set; }
        public string Marca { get; set; }
        public string Modello { get; set; }
        public string Categoria { get; set; }
        public Guid? Guid { get; set; }
        public bool IsDisponibile { get; set; }
        public string FotoPatente { get; set; }
        public string FotoIscrizioneRuolo { get; set; }
        public string FotoKB { get; set; }
        public string FotoCQC { get; set; }
        public string FotoAutista { get; set; }
        public string VideoPitch { get; set; }
        public int? ID_Tipologie_Autista { get; set; }
        public DateTime? ScadenzaCqc { get; set; }
    }

    /// <summary>A vehicle (the app's MezziModel).</summary>
    public sealed class Vehicle
    {
        public int IDMezzo { get; set; }
        public int ID_Azienda { get; set; }
        public string Marca { get; set; }
        public string Modello { get; set; }
        public string Categoria { get; set; }
        public string Targa { get; set; }
        public DateTime? ScadenzaRevisione { get; set; }
        public DateTime? ScadenzaBollo { get; set; }
        public string Licenza { get; set; }
        public DateTime? ScadenzaLicenza { get; set; }
        public string Note { get; set; }
        public bool Eliminato { get; set; }
        public int? ID_Autista { get; set; }
        public string MezzoCompleto { get; set; }
        public DateTime? ScadenzaAssicurazione { get; set; }
        public decimal? Km { get; set; }
        public string Anno { get; set; }
        public string Colore { get; set; }
        public string Sigla { get; set; }
        public Guid? Guid { get; set; }
        public string FotoMezzo { get; set; }
        public string FotoAssicurazione { get; set; }
        public string FotoLicenza { get; set; }
        public int? FuelType { get; set; }
        public int? Emissioni { get; set; }
        public int? ConfigurazioneVan { get; set; }

        public string Describe() => $"{Marca} {Modello} {Targa}".Trim();
    }

    /// <summary>A customer's passenger (the app's Passeggeri).</summary>
    public sealed class Passenger
    {
        public int IDPasseggero { get; set; }
        public int ID_Cliente { get; set; }
        public string Passeggero { get; set; }
        public bool Eliminato { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string Telefono { get; set; }
        public string Cellulare { get; set; }
        public string Email { get; set; }
        public string Note { get; set; }
        public string Utente { get; set; }
        public string CDC { get; set; }
        public string Commessa { get; set; }
        public string Campo2 { get; set; }
        public string Campo4 { get; set; }
        public int IDAzienda { get; set; } = 1;
        public bool CreateAccount { get; set; }
        public bool Abilitato { get; set; } = true;
    }

    /// <summary>A passenger on a trip (the app's ViaggiPasseggeriWithPasseggero).</summary>
    public sealed class TripPassenger
    {
        public TripPassengerLink ViaggiPasseggeri { get; set; }
        public Passenger Passeggero { get; set; }

        public static TripPassenger From(Passenger p, int idViaggio) => new TripPassenger
        {
            Passeggero = p,
            ViaggiPasseggeri = new TripPassengerLink
            {
                Id = p.IDPasseggero * 100 + idViaggio % 100,
                IdViaggio = idViaggio,
                Passeggero = p.Passeggero,
                CellularePasseggero = p.Cellulare,
                EmailPasseggero = p.Email,
                NotePasseggero = p.Note,
                IdPasseggero = p.IDPasseggero,
                IdCliente = p.ID_Cliente,
            },
        };
    }

    public sealed class TripPassengerLink
    {
        public int? Id { get; set; }
        public int IdViaggio { get; set; }
        public string Passeggero { get; set; }
        public string CellularePasseggero { get; set; }
        public string EmailPasseggero { get; set; }
        public string NotePasseggero { get; set; }
        public bool NotificaDettagli { get; set; }
        public int? IdPasseggero { get; set; }
        public int? IdCliente { get; set; }
        public DateTime? CreationDate { get; set; }
    }

    #endregion

    #region Trips

    /// <summary>A trip, with the app's ViaggiModel names. What the server keeps besides (sharing,
    /// notice) is at the end; values it does not know are kept in <see cref="Extra"/>.</summary>
    public sealed class Trip
    {
        public int IDViaggio { get; set; }
        public int ID_Azienda { get; set; }
        public int Quantity { get; set; }
        public DateTime Data { get; set; }
        public DateTime dtfine { get; set; }
        public decimal PuntoPartenzaLat { get; set; }
        public decimal PuntoPartenzaLong { get; set; }
        public decimal PuntoDestinazioneLat { get; set; }
        public decimal PuntoDestinazioneLong { get; set; }
        public string Partenza { get; set; }
        public string Destinazione { get; set; }
        public string NumeroPersone { get; set; }
        public string Nome_Cognome { get; set; }
        public string Mezzo { get; set; }
        public int? KmMezzoInizio { get; set; }
        public int? KmMezzoFine { get; set; }
        public int? ID_Mezzo { get; set; }
        public int? ID_Tipo_Servizio { get; set; }
        public string Categoria { get; set; }
        public string TipoServizio { get; set; }
        public bool? IsDisposizione { get; set; }
        public string Descrizione { get; set; }
        public string DescrizioneViaggio { get; set; }
        public string Cliente { get; set; }
        public string Note { get; set; }
        public string NoteGenerali { get; set; }
        public string PathAllegatoDescrizione { get; set; }
        public string PathDocumentoNote { get; set; }
        public int? IDAliquota { get; set; }
        public int? ID_Fattura { get; set; }
        public string Autista { get; set; }
        public string AutistaOccasionale { get; set; }
        public decimal? Importo { get; set; }
        public decimal? Imponibile { get; set; }
        public decimal? AliquotaIva { get; set; }
        public string ModalitaPagamento { get; set; }
        public decimal? Sconto { get; set; }
        public decimal? ScontoSuggerito { get; set; }
        public decimal? Commissione { get; set; }
        public decimal? CommissioneSuggerita { get; set; }
        public string DareAvere { get; set; }
        public string Avere { get; set; }
        public bool Prenotato { get; set; }
        public bool InCorso { get; set; }
        public bool Concluso { get; set; }
        public bool Annullato { get; set; }
        public bool Fatturato { get; set; }
        public bool ProntoFattura { get; set; }
        public bool? RicevutaFiscale { get; set; }
        public bool CartaCredito { get; set; }
        public bool Contanti { get; set; }
        public string Passeggero { get; set; }
        public int? NumSeggiolini { get; set; }
        public string cdc { get; set; }
        public bool notifica { get; set; }
        public int ID_Cliente { get; set; }
        public int? ID_Referente { get; set; }
        public int? ID_Autista { get; set; }
        public decimal? Tot_km { get; set; }
        public decimal? Tot_H { get; set; }
        public decimal? TempoAttesa { get; set; }
        public bool Trasferito { get; set; }
        public bool Ricevuto { get; set; }
        public bool Condiviso { get; set; }
        public int? ID_Viaggio_Collaboratore { get; set; }
        public int? ID_Collaboratore { get; set; }
        public bool ViaggioConfermatoAutista { get; set; }
        public string NumeroProgressivo { get; set; }
        public int? NumeroProgressivo_Int { get; set; }
        public bool? InFattura { get; set; }
        public string Commessa { get; set; }
        public int? StatoCondiviso { get; set; }
        public string Email_cliente { get; set; }
        public string Spieg_extra { get; set; }
        public string Campo1 { get; set; }
        public string Campo2 { get; set; }
        public int? Campo3 { get; set; }
        public string Campo4 { get; set; }
        public string Route { get; set; }
        public int? Tot_Minuti { get; set; }
        public string Email_Prenota { get; set; }
        public string Telefono_Prenota { get; set; }
        public string CellularePasseggero { get; set; }
        public string IndicazioneVolo { get; set; }
        public string Preventivo { get; set; }
        public int? TD { get; set; }
        public string CatMezzo { get; set; }
        public string NumMaxPasseggeri { get; set; }
        public string NumMaxBagStiva { get; set; }
        public string NumMaxBagMano { get; set; }
        public string CatTitolo { get; set; }
        public decimal? Credito { get; set; }
        public bool? ImportoFissato { get; set; }
        public JToken Tratte { get; set; }
        public DateTime? ReportArrivalTime { get; set; }
        public DateTime? PickupTime { get; set; }
        public string NazionePickup { get; set; }
        public string NazioneDropOff { get; set; }
        public int IdAliquotaNazione { get; set; }
        public string DescrizioneAliquotaNazione { get; set; }
        public string NaturaAliquotaNazione { get; set; }
        public int IdValutaRichiesta { get; set; }
        public string ValutaRichiesta { get; set; }
        public decimal CambioValutaDaEuro { get; set; }
        public string ValutaListino { get; set; }
        public decimal CambioValutaListino { get; set; }
        public List<TripPassenger> Passeggeri { get; set; } = new List<TripPassenger>();

        // What the server keeps besides the app's fields.
        public bool Eliminato { get; set; }
        /// <summary>A notice about the trip for the drivers and partners (HTML).</summary>
        public string Comunicazione { get; set; }
        /// <summary>When the trip was put on the marketplace.</summary>
        public DateTime? SharedAt { get; set; }
        /// <summary>The companies a shared trip is offered to; empty for every partner.</summary>
        public List<int> SharedTo { get; set; } = new List<int>();
        public string SharedCategorie { get; set; }
        public DateTime? CreatedAt { get; set; }
        public int? CreatedBy { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> Extra { get; set; } = new Dictionary<string, JToken>();
    }

    public sealed class Invoice
    {
        public int Id { get; set; }
        public int IdAzienda { get; set; }
        public int IdCliente { get; set; }
        public string Numero { get; set; }
        public DateTime Data { get; set; }
        public List<int> Viaggi { get; set; } = new List<int>();
    }

    /// <summary>An electronic receipt (Billy) emitted for a trip, and where it was sent.</summary>
    public sealed class Receipt
    {
        public int Id { get; set; }
        public int IdAzienda { get; set; }
        public int IdViaggio { get; set; }
        public string Numero { get; set; }
        public DateTime Emesso { get; set; }
        public decimal Importo { get; set; }
        public string CodiceLotteria { get; set; }
        public List<string> InviatoA { get; set; } = new List<string>();
    }

    /// <summary>A refuelling (the app's RifornimentiCarburanteModel), with the driver who made it.</summary>
    public sealed class Refuel
    {
        public int IDRifornimento { get; set; }
        public int ID_Azienda { get; set; }
        public int? IdAutista { get; set; }
        public string Autista { get; set; }
        public DateTime Data { get; set; }
        public string Stazione { get; set; }
        public string Indirizzo { get; set; }
        public decimal? Importo { get; set; }
        public string ModalitaPagamento { get; set; }
        public int ID_Auto { get; set; }
        public decimal Km { get; set; }
        public decimal? Litri { get; set; }
        public string Note { get; set; }
        public string Utente { get; set; }
        public bool Eliminato { get; set; }
        public string MezzoCompleto { get; set; }
    }

    /// <summary>A driver's working day (the app's RilevamentiPresenzeModel).</summary>
    public sealed class Presence
    {
        public int IDRilevazione { get; set; }
        public int ID_Autista { get; set; }
        public string Autista { get; set; }
        public DateTime DataInizio { get; set; }
        public DateTime? DataFine { get; set; }
        public string Note { get; set; }
        public bool Eliminato { get; set; }
        public bool Controllato { get; set; }
        public bool InizioControllato { get; set; }
    }

    /// <summary>A position sent by a driver's phone, with the trip status change it goes with.</summary>
    public sealed class Position
    {
        public int UserId { get; set; }
        public int? IdAutista { get; set; }
        public int IdAzienda { get; set; }
        public int? IdViaggio { get; set; }
        public double? Lat { get; set; }
        public double? Lng { get; set; }
        public string Alt { get; set; }
        public string Vel { get; set; }
        public DateTime UTC { get; set; }
        public string OldStatoViaggio { get; set; }
        public string NewStatoViaggio { get; set; }
    }

    #endregion

    #region Money

    public sealed class NexiCard
    {
        public int ID { get; set; }
        public int IdCliente { get; set; }
        public int IdAzienda { get; set; }
        public string NumeriCartaDiCredito { get; set; }
        public string Scadenza { get; set; }
        public string Circuito { get; set; }
    }

    /// <summary>The Nexi payment of one trip (the app's NexiPagamentiViaggio). Whether it was paid
    /// is only in <see cref="StandInData.NexiPaidTrips"/>, which only a test sets.</summary>
    public sealed class NexiTripPayment
    {
        public int ID { get; set; }
        public int IdViaggio { get; set; }
        public int IdAzienda { get; set; }
        public int IdCliente { get; set; }
        /// <summary>The customer's Nexi card that pays the trip.</summary>
        public int IdPagamentoNexi { get; set; }
        public decimal Importo { get; set; }
        public bool? AllowDriverTransaction { get; set; }
    }

    public sealed class Voucher
    {
        public string Codice { get; set; }
        public int IdAzienda { get; set; }
        public decimal Importo { get; set; }
        public int? UsedBy { get; set; }
        public DateTime? UsedAt { get; set; }
    }

    public sealed class CreditMovement
    {
        public int IdCliente { get; set; }
        public int IdAzienda { get; set; }
        public decimal Importo { get; set; }
        public string Note { get; set; }
        public DateTime Data { get; set; }
    }

    public sealed class LoyaltyLog
    {
        /// <summary>"flyingblue", "millemiglia" or "volare".</summary>
        public string Programme { get; set; }
        public int IdCliente { get; set; }
        public string Code { get; set; }
        public decimal Punti { get; set; }
        public DateTime Data { get; set; }
        public int? IdViaggio { get; set; }
    }

    #endregion

    #region Sign-in and devices

    public sealed class OneTimeCode
    {
        /// <summary>The email or the phone the code was sent to.</summary>
        public string Address { get; set; }
        public int UserId { get; set; }
        public string Code { get; set; }
        public DateTime Sent { get; set; }
        public bool Used { get; set; }
    }

    public sealed class Device
    {
        public string InstallationID { get; set; }
        public string PlatformHandle { get; set; }
        public int Platform { get; set; }
        public int UserId { get; set; }
        public DateTime Registered { get; set; }
    }

    /// <summary>A user's request to join a corporate account, or to use its payment methods.</summary>
    public sealed class AssociationRequest
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int? IdCliente { get; set; }
        public int? IdMaster { get; set; }
        public string Kind { get; set; }
        public string Stato { get; set; } = "pending";
        public DateTime Data { get; set; }
    }

    public sealed class StoredFile
    {
        public string ContentType { get; set; }
        public byte[] Bytes { get; set; }
    }

    #endregion

    /// <summary>Distances on the earth's surface.</summary>
    public static class Geo
    {
        /// <summary>How much longer a road is than the straight line (the phone's map uses the same).</summary>
        public const double RoadFactor = 1.3;

        public static double Km(double lat1, double lng1, double lat2, double lng2)
        {
            const double EarthRadiusKm = 6371;
            double dLat = (lat2 - lat1) * Math.PI / 180;
            double dLng = (lng2 - lng1) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        public static double RoadKm(double lat1, double lng1, double lat2, double lng2) => Km(lat1, lng1, lat2, lng2) * RoadFactor;
    }
}
