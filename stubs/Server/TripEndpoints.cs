// Part of the back-end stand-in (stubs/Server): trips and pricing. It serves what booking needs
// (viaggi/calculateviaggio, getcoords, getdirections, minutesforarea, v2/viaggi/getminutescliente,
// v2/areeoperative/iscoordinateallowed, v2/aziende/disposizioni, GetDisposizioniPerAzienda,
// GetToursPerAzienda, favorites/azienda/get, viaggi/listamezzi, viaggi/alias, GetCategorieMezziDD,
// GetInserimentoViaggiParameters, GetGeolocationParameters, CheckEstero), the passengers
// (passeggeri/...), storing and changing trips (InsertViaggio, InsertInviaViaggio, UpdateViaggio,
// UpdateInviaViaggio, UpdateViaggioLM, CancellaViaggioCliente), reading them (v2/viaggi/GetViaggio,
// GetViaggio, the customer's lists, v2/viaggi/comunicazione, the admin board
// viaggi/admin/getviaggihome(admin), and the old list names), and the invoice PDF
// (invoices/{id}/export/pdf).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class TripEndpoints
    {
        private static readonly Dictionary<string, string> ValueAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["DataFine"] = "dtfine",
        };

        internal static readonly string[] ValutaNames = { "", "EUR", "GBP", "CHF", "USD" };

        public static void Map(WebApplication app, StandIn s)
        {
            // Booking
            Api.Map(app, s, "POST", "viaggi/calculateviaggio", c => Calculate(c));
            Api.Map(app, s, "GET", "viaggi/getcoords", c => Geocode(c));
            Api.Map(app, s, "GET", "viaggi/getdirections", c => Directions(c));
            Api.Map(app, s, "POST", "viaggi/minutesforarea", c => Minutes(c, areaOnly: true));
            Api.Map(app, s, "POST", "v2/viaggi/getminutescliente", c => Minutes(c, areaOnly: false));
            Api.Map(app, s, "POST", "v2/areeoperative/iscoordinateallowed", c => AddressAllowed(c));
            Api.Map(app, s, "GET", "v2/aziende/disposizioni", c => Wire.Ok(Disposizioni(c, c.QInt("idazienda"), c.QInt("idcliente"))));
            Api.MapWs(app, s, "GET", "GetDisposizioniPerAzienda", c => Wire.Json(Disposizioni(c, c.QInt("id"), c.User.IdCliente)));
            Api.MapWs(app, s, "GET", "GetToursPerAzienda", c => Tours(c));
            Api.Map(app, s, "GET", "favorites/azienda/get", c => Favourites(c));
            Api.Map(app, s, "GET", "viaggi/listamezzi", c => Wire.Ok(new JArray(c.Data.Categories.Select(x => Preventivo(x, 0, 1, 0, null, 0, 1)))));
            Api.Map(app, s, "GET", "viaggi/alias", c => Alias(c));
            Api.MapWs(app, s, "GET", "GetCategorieMezziDD", c => Wire.Json(new JArray(c.Data.Categories.Select(x => new JObject { ["ID"] = x.Id, ["Desc"] = x.Desc }))));
            Api.MapWs(app, s, "GET", "GetInserimentoViaggiParameters", c => BookingParameters(c));
            Api.MapWs(app, s, "GET", "GetGeolocationParameters", c => GeolocationParameters(c));
            Api.MapWs(app, s, "POST", "CheckEstero", c => Abroad(c));

            // Passengers
            Api.Map(app, s, "POST", "passeggeri/getpasseggeri", c => PassengerList(c));
            Api.Map(app, s, "POST", "passeggeri/deletepasseggero", c => PassengerDelete(c));
            Api.Map(app, s, "POST", "passeggeri/insertpasseggero", c => PassengerInsert(c));

            // Storing and changing trips
            Api.MapWs(app, s, "POST", "InsertViaggio", c => Insert(c, notify: false));
            Api.MapWs(app, s, "POST", "InsertInviaViaggio", c => Insert(c, notify: true));
            Api.MapWs(app, s, "POST", "UpdateViaggio", c => Update(c, notify: false));
            Api.MapWs(app, s, "POST", "UpdateInviaViaggio", c => Update(c, notify: true));
            Api.MapWs(app, s, "POST", "UpdateViaggioLM", c => Update(c, notify: false));
            Api.MapWs(app, s, "POST", "CancellaViaggioCliente", c => Cancel(c));

            // Reading trips
            Api.Map(app, s, "GET", "v2/viaggi/GetViaggio", c => GetTrip(c));
            Api.MapWs(app, s, "GET", "GetViaggio", c => GetTripRaw(c));
            Api.MapWs(app, s, "POST", "GetViaggiNonConclusiCliente", c => CustomerTrips(c, done: false));
            Api.MapWs(app, s, "POST", "GetViaggiConclusiCliente", c => CustomerTrips(c, done: true));
            Api.Map(app, s, "GET", "v2/viaggi/comunicazione", c => Notice(c));
            Api.Map(app, s, "POST", "viaggi/admin/getviaggihome", c => AdminTrips(c));
            Api.Map(app, s, "POST", "viaggi/admin/getviaggihomeadmin", c => AdminHome(c));
            MapOldLists(app, s);

            // Invoices
            Api.MapWs(app, s, "GET", "invoices/{id}/export/pdf", c => InvoicePdf(c));
        }

        #region Projections

        /// <summary>A trip as the app's ViaggiModel.</summary>
        internal static JObject TripJson(StandInData d, Trip t)
        {
            JObject o = JObject.FromObject(t, JsonSerializer.Create(Wire.Settings));
            // The app reads a stored trip's amount with VAT and takes the VAT out again before it
            // saves; the stand-in keeps it without VAT (as its receipts, invoices and points do).
            if (t.Importo != null)
            {
                o["Importo"] = Math.Round(t.Importo.Value * (100 + (t.AliquotaIva ?? 10)) / 100, 2);
            }
            if (t.PuntoPartenzaLat != 0 || t.PuntoPartenzaLong != 0)
            {
                o["Origin"] = new JObject { ["lat"] = (double)t.PuntoPartenzaLat, ["lng"] = (double)t.PuntoPartenzaLong };
            }
            if (t.PuntoDestinazioneLat != 0 || t.PuntoDestinazioneLong != 0)
            {
                o["Destination"] = new JObject { ["lat"] = (double)t.PuntoDestinazioneLat, ["lng"] = (double)t.PuntoDestinazioneLong };
            }
            return o;
        }

        /// <summary>A trip as the app's ViaggiClient: a ViaggiModel with the names of its companies and customer.</summary>
        internal static JObject TripClientJson(StandInData d, Trip t)
        {
            JObject o = TripJson(d, t);
            Company company = d.Company(t.ID_Azienda);
            Company partner = d.Company(t.ID_Collaboratore);
            Customer customer = d.Customer(t.ID_Cliente);
            Customer master = d.Customer(customer?.IdClienteMaster);
            string customerName = t.Ricevuto ? partner?.Nome ?? t.Cliente : StandInData.CustomerName(customer) ?? t.Cliente;
            o["RagioneSociale"] = customerName;
            o["Azienda"] = company?.Nome;
            o["NomeAzienda"] = company?.Nome;
            o["NomeAziendaCollaboratore"] = partner?.Nome;
            o["ClienteRagioneSociale"] = customerName;
            o["ClienteRagioneSocialeMaster"] = t.Ricevuto ? null : master?.RagioneSociale;
            return o;
        }

        /// <summary>The price of a category for a trip (the app's PreventivoModel).</summary>
        private static JObject Preventivo(Category x, decimal total, int quantity, int childSeats, decimal? vat, int currency, decimal rate, string natura = "", string vatText = null) => new JObject
        {
            ["tipomezzo"] = new JObject { ["id"] = x.Id, ["title"] = x.Title, ["summary"] = x.Summary },
            ["totale"] = total,
            ["quantity"] = quantity,
            ["seats"] = x.Seats,
            ["baggage"] = x.Baggage,
            ["luggage"] = x.Luggage,
            ["childseat"] = childSeats,
            ["AliquotaIva"] = vat,
            ["DescrizioneIva"] = vatText ?? (vat == null ? null : $"IVA {vat.Value.ToString("0.##", CultureInfo.InvariantCulture)}%"),
            ["IdAliquotaNazione"] = vat == 0 ? 2 : 1,
            ["Natura"] = natura,
            ["CurrencyStart"] = currency == 0 ? null : (int?)currency,
            ["CurrencyEnd"] = 1,
            ["ExchangeRate"] = rate,
            ["ExchangeRateFromEuro"] = rate,
            ["IdValutaRichiesta"] = currency == 0 ? 1 : currency,
        };

        #endregion

        #region Booking

        /// <summary>A point of a trip: its PuntoPartenza/Destinazione values, else its Origin/Destination.</summary>
        private static (double lat, double lng)? Point(JObject trip, string latName, string lngName, string objectName)
        {
            double lat = (double)(Wire.Dec(trip?.GetValue(latName, StringComparison.OrdinalIgnoreCase)) ?? 0);
            double lng = (double)(Wire.Dec(trip?.GetValue(lngName, StringComparison.OrdinalIgnoreCase)) ?? 0);
            if (lat == 0 && lng == 0 && trip?.GetValue(objectName, StringComparison.OrdinalIgnoreCase) is JObject o)
            {
                lat = (double)(Wire.Dec(o.GetValue("lat", StringComparison.OrdinalIgnoreCase) ?? o.GetValue("Latitude", StringComparison.OrdinalIgnoreCase)) ?? 0);
                lng = (double)(Wire.Dec(o.GetValue("lng", StringComparison.OrdinalIgnoreCase) ?? o.GetValue("Longitude", StringComparison.OrdinalIgnoreCase)) ?? 0);
            }
            return lat == 0 && lng == 0 ? ((double, double)?)null : (lat, lng);
        }

        private static int Currency(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return 1;
            }
            int? number = Wire.Int(token);
            if (number != null)
            {
                return number.Value is >= 1 and <= 4 ? number.Value : 1;
            }
            int index = Array.FindIndex(ValutaNames, n => n.Equals(token.ToString(), StringComparison.OrdinalIgnoreCase));
            return index > 0 ? index : 1;
        }

        /// <summary>Whether an hour falls in the company's night (InizioNotte to FineNotte).</summary>
        private static bool AtNight(Company company, DateTime when)
        {
            int start = company.Params.TryGetValue("InizioNotte", out int s) ? s : 23;
            int end = company.Params.TryGetValue("FineNotte", out int e) ? e : 5;
            int hour = when.Hour;
            return start > end ? hour >= start || hour < end : hour >= start && hour < end;
        }

        /// <summary>Prices every asked category of a trip from the company's tariffs: distance between
        /// pickup and drop-off for a transfer, hours for a Disposizione or a tour, days for a rental;
        /// the minimum fare, the night surcharge, child seats and the quantity; in the asked currency.</summary>
        private static IResult Calculate(Call c)
        {
            Company company = c.Data.Company(c.QInt("idazienda") ?? c.BInt("aziendaid"));
            if (company == null)
            {
                return Wire.Fail("AziendaNonTrovata");
            }
            JObject trip = c.B("viaggio") as JObject;
            if (trip == null)
            {
                return Wire.Fail("Viaggio mancante");
            }
            var asked = (c.B("preventivo") as JArray)?.OfType<JObject>().Select(p => (
                id: Wire.Str((p.GetValue("tipomezzo", StringComparison.OrdinalIgnoreCase) as JObject)?.GetValue("id", StringComparison.OrdinalIgnoreCase)),
                quantity: Math.Max(1, Wire.Int(p.GetValue("quantity", StringComparison.OrdinalIgnoreCase)) ?? 1),
                seats: Math.Max(0, Wire.Int(p.GetValue("childseat", StringComparison.OrdinalIgnoreCase)) ?? 0))).ToList();
            (JArray prices, string problem) = Prices(c.Data, company, trip, asked, Currency(c.B("currency")),
                c.BStr("nazionePickup") ?? Wire.Str(trip.GetValue("NazionePickup", StringComparison.OrdinalIgnoreCase)));
            return problem == null ? Wire.Ok(prices) : Wire.Fail(problem);
        }

        /// <summary>The prices of the asked categories (all, when none is asked) of a trip, or what
        /// keeps it from being priced.</summary>
        private static (JArray prices, string problem) Prices(StandInData d, Company company, JObject trip, List<(string id, int quantity, int seats)> asked, int currency, string pickupCountry)
        {
            int td = Wire.Int(trip.GetValue("TD", StringComparison.OrdinalIgnoreCase)) ?? 57;
            var from = Point(trip, "PuntoPartenzaLat", "PuntoPartenzaLong", "Origin");
            var to = Point(trip, "PuntoDestinazioneLat", "PuntoDestinazioneLong", "Destination");
            DateTime when = Wire.Date(trip.GetValue("Data", StringComparison.OrdinalIgnoreCase)) ?? DateTime.Now;
            DateTime? end = Wire.Date(trip.GetValue("dtfine", StringComparison.OrdinalIgnoreCase)) ?? Wire.Date(trip.GetValue("DataFine", StringComparison.OrdinalIgnoreCase));

            double km = 0;
            decimal hours = 0;
            int days = 1;
            switch (td)
            {
                case 2:
                    ServiceType service = d.Service(Wire.Int(trip.GetValue("ID_Tipo_Servizio", StringComparison.OrdinalIgnoreCase)));
                    hours = service?.Ore ?? Wire.Dec(trip.GetValue("Tot_H", StringComparison.OrdinalIgnoreCase)) ?? 0;
                    if (hours <= 0)
                    {
                        return (null, "Durata della disposizione mancante");
                    }
                    break;
                case 3:
                    hours = Wire.Dec(trip.GetValue("Tot_H", StringComparison.OrdinalIgnoreCase)) ?? 0;
                    if (hours <= 0)
                    {
                        int? booked = Wire.Int(trip.GetValue("ID_Tipo_Servizio", StringComparison.OrdinalIgnoreCase));
                        Tour tour = d.Tours.FirstOrDefault(t => t.IDAzienda == company.IDAzienda && t.Id == booked)
                            ?? d.Tours.Where(t => t.IDAzienda == company.IDAzienda && from != null && t.Lat != null)
                            .OrderBy(t => Geo.Km(from.Value.lat, from.Value.lng, t.Lat.Value, t.Lng.Value)).FirstOrDefault();
                        hours = tour?.Ore ?? 4;
                    }
                    break;
                case 58:
                    if (end != null && end > when)
                    {
                        days = Math.Max(1, (int)Math.Ceiling((end.Value - when).TotalDays));
                    }
                    break;
                default:
                    if (from == null || to == null)
                    {
                        return (null, "Partenza o destinazione senza coordinate");
                    }
                    km = Geo.RoadKm(from.Value.lat, from.Value.lng, to.Value.lat, to.Value.lng);
                    break;
            }

            decimal rate = d.ExchangeRates.TryGetValue(ValutaNames[currency], out decimal r) ? r : 1;
            bool abroad = !string.IsNullOrWhiteSpace(pickupCountry) && !pickupCountry.Trim().Equals("IT", StringComparison.OrdinalIgnoreCase) && !pickupCountry.Trim().Equals("Italia", StringComparison.OrdinalIgnoreCase);
            decimal vat = abroad ? 0 : company.AliquotaIva;
            bool night = AtNight(company, when);

            if (asked == null || asked.Count == 0)
            {
                asked = d.Categories.Select(x => (id: x.Id, quantity: 1, seats: 0)).ToList();
            }

            var prices = new JArray();
            foreach (var item in asked)
            {
                Category category = d.Category(item.id) ?? d.Category(item.id + ".png");
                if (category == null)
                {
                    continue;
                }
                decimal total = 0;
                if (company.Tariffs.TryGetValue(category.Id, out Tariff tariff))
                {
                    decimal one = td switch
                    {
                        2 => Math.Max(tariff.MinFare, tariff.PerHour * hours),
                        3 => tariff.PerHour * hours,
                        58 => tariff.PerDay * days,
                        _ => Math.Max(tariff.MinFare, tariff.BaseFare + tariff.PerKm * (decimal)km),
                    };
                    if (night && td != 58)
                    {
                        one += one * company.NightSurchargePercent / 100;
                    }
                    one += item.seats * company.ChildSeatPrice;
                    total = Math.Round(one * item.quantity * rate, 2);
                }
                prices.Add(Preventivo(category, total, item.quantity, item.seats, vat, currency, rate, abroad ? "N2" : "", abroad ? "Non imponibile" : null));
            }
            return (prices, null);
        }

        private static string Normal(string text) =>
            Regex.Replace((text ?? "").ToLowerInvariant().Replace("'", " "), @"[^\p{L}\p{N}]+", " ").Trim();

        /// <summary>The known place an address names: the same text, else the place whose words it
        /// contains most; a bare city name gives the middle of that city's places.</summary>
        internal static (Place place, double lat, double lng, string text)? FindPlace(StandInData d, string address)
        {
            string wanted = Normal(address);
            if (wanted.Length == 0)
            {
                return null;
            }
            Place exact = d.Places.FirstOrDefault(p => Normal(p.Description) == wanted);
            if (exact != null)
            {
                return (exact, exact.Lat, exact.Lng, exact.Description);
            }
            // A bare city name, or a city followed by its province, resolves to the mean of the
            // seeded places in that city, not to the city's own centre as a geocoder such as
            // Google's returns. For example, two places at latitudes 45.0 and 45.2 give 45.1.
            // GeocodeResult then marks the answer APPROXIMATE.
            var city = d.Places.Where(p => Normal(p.City) == wanted || Normal(p.City + " " + p.Province) == wanted).ToList();
            if (city.Count > 0)
            {
                Place first = city[0];
                return (null, city.Average(p => p.Lat), city.Average(p => p.Lng), $"{first.City}, {first.Province}, Italia");
            }
            var words = wanted.Split(' ').Where(w => w.Length > 1).ToHashSet();
            var best = d.Places.Select(p =>
            {
                var placeWords = Normal(p.Description).Split(' ').Where(w => w.Length > 1).ToHashSet();
                double score = words.Count == 0 ? 0 : words.Count(placeWords.Contains) / (double)words.Count;
                return (p, score, name: Normal(p.Description.Split(',')[0]));
            }).OrderByDescending(x => x.score).FirstOrDefault();
            // This matching is a word count, not a geocoder's address parsing, and words of one
            // letter are dropped first. An address of the words via, roma, 10 and milano whose
            // best place shares three of them scores 0.75 and matches. One that shares two scores
            // 0.5 and matches only if it contains that place's first comma-separated part.
            if (best.p != null && (best.score >= 0.6 || wanted.Contains(best.name)))
            {
                return (best.p, best.p.Lat, best.p.Lng, best.p.Description);
            }
            return null;
        }

        private static JObject GeocodeResult((Place place, double lat, double lng, string text) found)
        {
            var components = new JArray();
            void Add(string longName, string shortName, params string[] types)
            {
                if (!string.IsNullOrEmpty(longName))
                {
                    components.Add(new JObject { ["long_name"] = longName, ["short_name"] = shortName ?? longName, ["types"] = new JArray(types) });
                }
            }
            Place p = found.place;
            if (p != null)
            {
                Add(p.Number, p.Number, "street_number");
                Add(p.Route, p.Route, "route");
                Add(p.City, p.City, "locality", "political");
                Add(p.Province, p.Province, "administrative_area_level_2", "political");
                Add(p.Region, p.Region, "administrative_area_level_1", "political");
                Add(p.Country == "IT" ? "Italia" : p.Country, p.Country, "country", "political");
                Add(p.Cap, p.Cap, "postal_code");
            }
            return new JObject
            {
                ["formatted_address"] = found.text,
                ["address_components"] = components,
                ["geometry"] = new JObject
                {
                    ["location"] = new JObject { ["lat"] = found.lat, ["lng"] = found.lng },
                    ["location_type"] = p == null ? "APPROXIMATE" : "ROOFTOP",
                },
                ["place_id"] = p == null ? null : Normal(p.Description).Replace(' ', '-'),
                ["types"] = new JArray(p == null ? "locality" : "street_address"),
            };
        }

        /// <summary>An address text to coordinates, as Google's geocode JSON.</summary>
        private static IResult Geocode(Call c)
        {
            var found = FindPlace(c.Data, c.Q("address"));
            if (found == null)
            {
                return Wire.Ok(new JObject { ["results"] = new JArray(), ["status"] = "ZERO_RESULTS" });
            }
            return Wire.Ok(new JObject { ["results"] = new JArray(GeocodeResult(found.Value)), ["status"] = "OK" });
        }

        private static (double lat, double lng)? Where(StandInData d, string text)
        {
            var parts = (text ?? "").Split(',');
            if (parts.Length == 2 && Wire.Dbl(parts[0]) is double lat && Wire.Dbl(parts[1]) is double lng)
            {
                return (lat, lng);
            }
            var found = FindPlace(d, text);
            return found == null ? ((double, double)?)null : (found.Value.lat, found.Value.lng);
        }

        private static IResult Directions(Call c)
        {
            var from = Where(c.Data, c.Q("origin"));
            var to = Where(c.Data, c.Q("destination"));
            if (from == null || to == null)
            {
                return Wire.Json(new JObject { ["routes"] = new JArray(), ["status"] = "NOT_FOUND" });
            }
            // Google's Directions service routes over the road network and lists one step per
            // manoeuvre. Here the distance comes from Geo.RoadKm between the two points, and the
            // duration is that distance at a fixed 11 metres a second. For example, 22 km gives
            // 22000 m and 2000 s, shown as 33 min. The one leg carries a single step with those
            // same totals.
            double metres = Math.Round(Geo.RoadKm(from.Value.lat, from.Value.lng, to.Value.lat, to.Value.lng) * 1000);
            double seconds = Math.Round(metres / 11);
            var leg = new JObject
            {
                ["distance"] = new JObject { ["value"] = metres, ["text"] = $"{(metres / 1000).ToString("0.0", CultureInfo.InvariantCulture)} km" },
                ["duration"] = new JObject { ["value"] = seconds, ["text"] = $"{Math.Round(seconds / 60)} min" },
                ["start_location"] = new JObject { ["lat"] = from.Value.lat, ["lng"] = from.Value.lng },
                ["end_location"] = new JObject { ["lat"] = to.Value.lat, ["lng"] = to.Value.lng },
                ["steps"] = new JArray(new JObject { ["distance"] = new JObject { ["value"] = metres }, ["duration"] = new JObject { ["value"] = seconds } }),
            };
            return Wire.Json(new JObject { ["routes"] = new JArray(new JObject { ["legs"] = new JArray(leg) }), ["status"] = "OK" });
        }

        internal static Area AreaAt(StandInData d, int company, double lat, double lng) =>
            d.Areas.Where(a => a.IdAzienda == company && Geo.Km(a.Lat, a.Lng, lat, lng) <= a.RadiusKm)
                .OrderBy(a => Geo.Km(a.Lat, a.Lng, lat, lng)).FirstOrDefault();

        /// <summary>The minimum notice for a booking: the customer's own setting, else the served
        /// area's, else the company's.</summary>
        private static IResult Minutes(Call c, bool areaOnly)
        {
            Company company = c.Data.Company(c.QInt("idazienda") ?? c.BInt("idazienda"));
            if (company == null)
            {
                return Wire.Fail("AziendaNonTrovata");
            }
            double? lat = Wire.Dbl(c.BStr("latitude")), lng = Wire.Dbl(c.BStr("longitude"));
            Area area = lat == null || lng == null ? null : AreaAt(c.Data, company.IDAzienda, lat.Value, lng.Value);
            Customer customer = c.Data.Customer(c.BInt("idcliente"));
            int? companyDefault = Wire.Int(company.CustomerDefaults.TryGetValue("Tempo_inserimento", out JToken t) ? t : null);
            int? minutes;
            if (areaOnly)
            {
                if (area == null)
                {
                    return Wire.Fail("NotInAreaErrorTitle");
                }
                minutes = area.Tempo_inserimento ?? companyDefault;
            }
            else
            {
                int? own = customer != null && customer.Config.TryGetValue("Tempo_inserimento", out JToken o) ? Wire.Int(o) : null;
                minutes = own ?? area?.Tempo_inserimento ?? companyDefault;
            }
            return Wire.Ok(new JObject { ["Tempo_inserimento"] = minutes ?? 480, ["Area"] = area?.Nome });
        }

        private static IResult AddressAllowed(Call c)
        {
            Company company = c.Data.Company(c.QInt("idazienda"));
            double? lat = Wire.Dbl(c.BStr("Latitude")), lng = Wire.Dbl(c.BStr("Longitude"));
            if (company == null || lat == null || lng == null)
            {
                return Wire.Fail(company == null ? "AziendaNonTrovata" : "AddressErrorTitleText");
            }
            Area area = AreaAt(c.Data, company.IDAzienda, lat.Value, lng.Value);
            return area == null ? Wire.Fail("NotInAreaErrorTitle") : Wire.Ok(area.Nome);
        }

        private static JArray Disposizioni(Call c, int? idAzienda, int? idCliente)
        {
            Customer customer = c.Data.Customer(idCliente);
            bool blocked = customer != null && customer.ConfigPersonalizzata.Concat(c.Data.Customer(customer.IdClienteMaster)?.ConfigPersonalizzata ?? new List<JObject>())
                .Any(x => x.Value<string>("Nome") == "Tipo Servizio" && x.Value<string>("Valore") == "Disposizione" && x.Value<bool?>("Bloccato") == true);
            var list = blocked ? Enumerable.Empty<ServiceType>() : c.Data.Services.Where(x => x.ID_Azienda == idAzienda && !x.Eliminato && x.IsDisposizione);
            return new JArray(list.OrderBy(x => x.Ore).Select(x => new JObject
            {
                ["IDTipoServizio"] = x.IDTipoServizio,
                ["Id"] = x.IDTipoServizio,
                ["ID_Azienda"] = x.ID_Azienda,
                ["IDAzienda"] = x.ID_Azienda,
                ["TipoServizio"] = x.TipoServizio,
                ["Descrizione"] = x.Descrizione,
                ["Eliminato"] = x.Eliminato,
                ["IsDisposizione"] = x.IsDisposizione,
                ["Ore"] = x.Ore,
                ["Km"] = x.Km,
            }));
        }

        private static IResult Tours(Call c)
        {
            int? company = c.QInt("id");
            var list = c.Data.Tours.Where(t => t.IDAzienda == company).Select(t => new JObject
            {
                ["Id"] = t.Id,
                ["IDTipoServizio"] = t.Id,
                ["IDAzienda"] = t.IDAzienda,
                ["ID_Azienda"] = t.IDAzienda,
                ["TipoServizio"] = t.TipoServizio,
                ["Name"] = t.Name,
                ["Descrizione"] = t.Descrizione,
                ["Ore"] = t.Ore,
                ["Km"] = t.Km,
                ["Link"] = t.Link,
                ["Partenza"] = t.Partenza,
                ["Provincia"] = t.Provincia,
                ["Lat"] = t.Lat,
                ["Lng"] = t.Lng,
                ["IsDisposizione"] = false,
                ["IsValid"] = true,
            });
            return Wire.Json(new JArray(list));
        }

        private static IResult Favourites(Call c)
        {
            // The stations of the rental company asked for (the app names the rental partner by its id).
            int? company = c.QInt("idazienda");
            if (company == null || !c.Data.RentalStations.Any(x => x.IDAzienda == company))
            {
                return Wire.Json(new JObject { ["Success"] = false, ["Payload"] = null });
            }
            string type = c.Q("type") ?? "noleggio";
            var list = type.Equals("noleggio", StringComparison.OrdinalIgnoreCase)
                ? c.Data.RentalStations.Where(x => x.IDAzienda == company)
                : Enumerable.Empty<RentalStation>();
            var payload = new JArray(list.Select(x => new JObject
            {
                ["Id"] = x.Id,
                ["IDAzienda"] = x.IDAzienda,
                ["Name"] = x.Name,
                ["Address"] = x.Address,
                ["Lat"] = x.Lat,
                ["Lng"] = x.Lng,
                ["Fav_type"] = type,
                ["IsValid"] = true,
                ["Provincia"] = x.Provincia,
            }));
            return Wire.Json(new JObject { ["Success"] = true, ["Payload"] = payload.ToString(Formatting.None) });
        }

        private static IResult Alias(Call c)
        {
            Customer customer = c.Data.Customer(c.QInt("id"));
            if (customer == null || customer.ID_Azienda != (c.QInt("idazienda") ?? customer.ID_Azienda))
            {
                return Wire.Fail("Error_customer_not_found");
            }
            string alias = customer.Alias;
            if (string.IsNullOrWhiteSpace(alias))
            {
                alias = c.Data.Customer(customer.IdClienteMaster)?.Alias ?? "";
            }
            return Wire.Ok(alias);
        }

        private static IResult BookingParameters(Call c)
        {
            Company company = c.UserCompany;
            if (company == null)
            {
                return Wire.Json(new JObject { ["ret"] = "Error", ["error"] = "Azienda non trovata" });
            }
            var result = new JObject();
            foreach (string key in new[] { "InizioViaggio", "InizioNotte", "FineNotte" })
            {
                if (company.Params.TryGetValue(key, out int value))
                {
                    result[key] = value;
                }
            }
            return Wire.Json(result);
        }

        private static IResult GeolocationParameters(Call c)
        {
            Company company = c.UserCompany;
            var result = new JObject();
            foreach (var pair in company?.Params.Where(p => p.Key.Contains("Geoloc", StringComparison.OrdinalIgnoreCase)) ?? Enumerable.Empty<KeyValuePair<string, int>>())
            {
                result[pair.Key] = pair.Value;
            }
            return company == null ? Wire.Json(new JObject { ["ret"] = "Error" }) : Wire.Json(result);
        }

        private static IResult Abroad(Call c)
        {
            (double lat, double lng)? Read(string name)
            {
                JObject o = c.B(name) as JObject;
                double? lat = (double?)Wire.Dec(o?.GetValue("lat", StringComparison.OrdinalIgnoreCase) ?? o?.GetValue("Latitude", StringComparison.OrdinalIgnoreCase));
                double? lng = (double?)Wire.Dec(o?.GetValue("lng", StringComparison.OrdinalIgnoreCase) ?? o?.GetValue("Longitude", StringComparison.OrdinalIgnoreCase));
                return lat == null || lng == null ? ((double, double)?)null : (lat.Value, lng.Value);
            }
            var from = Read("PointPartenza");
            var to = Read("PointArrivo");
            if (from == null && to == null)
            {
                return Wire.Json(new JObject { ["ret"] = "Error", ["error"] = "Coordinate mancanti" });
            }
            static bool InItaly((double lat, double lng) p) => p.lat >= 35.4 && p.lat <= 47.1 && p.lng >= 6.6 && p.lng <= 18.6;
            return Wire.Json(new JObject
            {
                ["ret"] = "Ok",
                ["PartenzaEstero"] = from != null && !InItaly(from.Value),
                ["ArrivoEstero"] = to != null && !InItaly(to.Value),
                ["Estero"] = (from != null && !InItaly(from.Value)) || (to != null && !InItaly(to.Value)),
            });
        }

        #endregion

        #region Passengers

        private static Customer PassengerCustomer(Call c)
        {
            Customer customer = c.Data.Customer(c.BInt("clienteid"));
            return SignInEndpoints.MayActFor(c, customer) ? customer : null;
        }

        private static IResult PassengerList(Call c)
        {
            Customer customer = PassengerCustomer(c);
            if (customer == null)
            {
                return Wire.Fail("Error_customer_not_found");
            }
            var list = c.Data.Passengers.Where(p => p.ID_Cliente == customer.IDCliente && !p.Eliminato).OrderBy(p => p.Passeggero);
            return Wire.Ok(Wire.Serialize(list));
        }

        private static IResult PassengerDelete(Call c)
        {
            Customer customer = PassengerCustomer(c);
            JObject model = Wire.Parse(c.BStr("passeggerimodel")) as JObject;
            Passenger passenger = c.Data.Passengers.FirstOrDefault(p => p.IDPasseggero == Wire.Int(model?.GetValue("IDPasseggero", StringComparison.OrdinalIgnoreCase)) && !p.Eliminato);
            if (customer == null || passenger == null || passenger.ID_Cliente != customer.IDCliente)
            {
                return Wire.Fail("Error_passenger_not_found");
            }
            passenger.Eliminato = true;
            return Wire.Ok(Wire.Serialize(c.Data.Passengers.Where(p => p.ID_Cliente == customer.IDCliente && !p.Eliminato)));
        }

        private static IResult PassengerInsert(Call c)
        {
            Customer customer = PassengerCustomer(c);
            JObject model = Wire.Parse(c.BStr("passeggerimodel")) as JObject;
            if (customer == null || model == null)
            {
                return Wire.Fail(customer == null ? "Error_customer_not_found" : "Error_passenger_missing");
            }
            var passenger = new Passenger();
            Wire.Apply(passenger, model.Properties().Select(p => new KeyValuePair<string, JToken>(p.Name, p.Value)));
            if (string.IsNullOrWhiteSpace(passenger.Passeggero))
            {
                passenger.Passeggero = $"{passenger.Nome} {passenger.Cognome}".Trim();
            }
            if (string.IsNullOrWhiteSpace(passenger.Passeggero))
            {
                return Wire.Fail("Error_passenger_name_missing");
            }
            passenger.IDPasseggero = c.Data.NextId(c.Data.Passengers, p => p.IDPasseggero, 600);
            passenger.ID_Cliente = customer.IDCliente;
            passenger.IDAzienda = customer.ID_Azienda;
            passenger.Eliminato = false;
            c.Data.Passengers.Add(passenger);
            return Wire.Ok(Wire.Serialize(passenger));
        }

        #endregion

        #region Storing and changing trips

        private static void ApplyValues(Trip trip, JObject values, params string[] skip)
        {
            var pairs = values.Properties().Where(p => !skip.Contains(p.Name, StringComparer.OrdinalIgnoreCase)).ToList();
            foreach (JProperty p in pairs.Where(p => p.Name.Equals("PuntoPartenza", StringComparison.OrdinalIgnoreCase) || p.Name.Equals("PuntoDestinazione", StringComparison.OrdinalIgnoreCase)))
            {
                var m = Regex.Match(Wire.Str(p.Value) ?? "", @"POINT\(\s*(-?[0-9.]+)\s+(-?[0-9.]+)\s*\)", RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    decimal lat = decimal.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), lng = decimal.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                    if (p.Name.Equals("PuntoPartenza", StringComparison.OrdinalIgnoreCase))
                    {
                        trip.PuntoPartenzaLat = lat;
                        trip.PuntoPartenzaLong = lng;
                    }
                    else
                    {
                        trip.PuntoDestinazioneLat = lat;
                        trip.PuntoDestinazioneLong = lng;
                    }
                }
            }
            var known = pairs.Where(p => !p.Name.StartsWith("PuntoPartenza", StringComparison.OrdinalIgnoreCase) || p.Name.Length > "PuntoPartenza".Length)
                .Where(p => !p.Name.Equals("PuntoDestinazione", StringComparison.OrdinalIgnoreCase))
                .Select(p => new KeyValuePair<string, JToken>(p.Name, p.Value));
            List<string> unknown = Wire.Apply(trip, known, ValueAliases);
            foreach (string name in unknown)
            {
                trip.Extra[name] = values.GetValue(name)?.DeepClone();
            }
        }

        /// <summary>Stores a new trip from the app's values. Answers the new id, or "false".</summary>
        private static IResult Insert(Call c, bool notify)
        {
            JObject values = c.B("Values") as JObject;
            if (values == null)
            {
                return Wire.Text("false");
            }
            var trip = new Trip();
            ApplyValues(trip, values, "IDViaggio");
            User u = c.User;
            if (!u.IsAdmin || trip.ID_Azienda == 0)
            {
                trip.ID_Azienda = u.IdAzienda;
            }
            Company company = c.Data.Company(trip.ID_Azienda);
            if (company == null || (u.IsAdmin && u.IdAzienda != company.IDAzienda))
            {
                return Wire.Text("false");
            }
            if (u.IsCustomer || !u.IsAdmin)
            {
                if (u.IdCliente == null)
                {
                    return Wire.Text("false");
                }
                trip.ID_Cliente = u.IdCliente.Value;
            }
            Customer customer = c.Data.Customer(trip.ID_Cliente);
            if (customer == null || customer.ID_Azienda != company.IDAzienda || customer.Bloccato)
            {
                return Wire.Text("false");
            }
            string problem = Check(c.Data, trip, customerBooking: !u.IsAdmin);
            if (problem != null)
            {
                Console.WriteLine($"[server] trip not stored: {problem}");
                return Wire.Text("false");
            }
            if (trip.ID_Autista != null && c.Data.Driver(trip.ID_Autista)?.ID_Azienda != company.IDAzienda)
            {
                trip.ID_Autista = null;
            }
            if (trip.ID_Mezzo != null && c.Data.Vehicle(trip.ID_Mezzo)?.ID_Azienda != company.IDAzienda)
            {
                trip.ID_Mezzo = null;
            }
            trip.IDViaggio = c.Data.NextId(c.Data.Trips, t => t.IDViaggio, 3001);
            trip.Prenotato = true;
            trip.Eliminato = false;
            trip.InCorso = trip.Concluso = trip.Fatturato = trip.ProntoFattura = trip.Annullato = false;
            trip.Trasferito = trip.Ricevuto = trip.Condiviso = false;
            trip.StatoCondiviso = 0;
            trip.ViaggioConfermatoAutista = false;
            trip.notifica = trip.ID_Autista != null && (notify || trip.notifica);
            trip.CreatedAt = DateTime.Now;
            trip.CreatedBy = u.Id;
            if (string.IsNullOrWhiteSpace(trip.Passeggero))
            {
                trip.Passeggero = StandInData.CustomerName(customer);
            }
            Passenger known = c.Data.Passengers.FirstOrDefault(p => p.ID_Cliente == customer.IDCliente && !p.Eliminato && string.Equals(p.Passeggero, trip.Passeggero?.Trim(), StringComparison.OrdinalIgnoreCase));
            trip.Passeggeri = known == null ? new List<TripPassenger>() : new List<TripPassenger> { TripPassenger.From(known, trip.IDViaggio) };
            if (string.IsNullOrWhiteSpace(trip.ModalitaPagamento))
            {
                trip.ModalitaPagamento = customer.PaymentMethods.FirstOrDefault();
            }
            c.Data.Complete(trip);
            c.Data.Number(trip);
            c.Data.Trips.Add(trip);
            c.Data.EnsureNexiRecord(trip);
            if (trip.Credito > 0)
            {
                customer.Credito -= Math.Min(customer.Credito, trip.Credito.Value);
            }
            return Wire.Text(trip.IDViaggio.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>What makes a trip impossible to store, or null.</summary>
        private static string Check(StandInData d, Trip trip, bool customerBooking)
        {
            if (string.IsNullOrWhiteSpace(trip.Partenza))
            {
                return "no pickup";
            }
            if (trip.Data == default)
            {
                return "no date";
            }
            if (trip.TD == null || !new[] { 2, 3, 5, 57, 58 }.Contains(trip.TD.Value))
            {
                return "unknown kind of trip";
            }
            if (trip.TD == 57 && string.IsNullOrWhiteSpace(trip.Destinazione))
            {
                return "no drop-off for a transfer";
            }
            if (trip.TD == 2 && d.Service(trip.ID_Tipo_Servizio) == null && (trip.Tot_H ?? 0) <= 0)
            {
                return "no duration for a Disposizione";
            }
            if (customerBooking && trip.Data < DateTime.Now.AddMinutes(-5))
            {
                return "a date in the past";
            }
            if (trip.TD == 58 && trip.dtfine <= trip.Data)
            {
                return "a rental that ends before it starts";
            }
            return null;
        }

        /// <summary>Whether the signed-in user may change a trip: its customer (before it starts),
        /// an admin of its company, or its driver.</summary>
        private static bool MayChange(Call c, Trip trip)
        {
            User u = c.User;
            if (u.IsAdmin && u.IdAzienda == trip.ID_Azienda)
            {
                return true;
            }
            if (u.IdAutista != null && trip.ID_Autista == u.IdAutista)
            {
                return true;
            }
            return u.IdCliente != null && trip.ID_Cliente == u.IdCliente && !trip.Ricevuto && !trip.InCorso && !trip.Concluso && !trip.Annullato;
        }

        /// <summary>Changes a stored trip with the app's values. Answers "1", or "0".</summary>
        private static IResult Update(Call c, bool notify)
        {
            JObject values = c.B("Values") as JObject;
            Trip trip = c.Data.Trip(Wire.Int(values?.GetValue("IDViaggio", StringComparison.OrdinalIgnoreCase)));
            if (trip == null || !MayChange(c, trip))
            {
                return Wire.Text("0");
            }
            Trip before = Copy(trip);
            bool byCustomer = !(c.User.IsAdmin && c.User.IdAzienda == trip.ID_Azienda) && !(c.User.IdAutista != null && c.User.IdAutista == trip.ID_Autista);
            var skip = new List<string> { "IDViaggio", "ID_Azienda", "Ricevuto", "Trasferito", "Condiviso", "StatoCondiviso", "ID_Viaggio_Collaboratore", "ID_Collaboratore", "NumeroProgressivo", "NumeroProgressivo_Int" };
            if (byCustomer)
            {
                skip.AddRange(new[] { "ID_Cliente", "ID_Autista", "ID_Mezzo", "Concluso", "InCorso", "Fatturato", "ProntoFattura", "notifica", "Notifica", "ViaggioConfermatoAutista", "Importo", "Commissione" });
            }
            ApplyValues(trip, values, skip.ToArray());
            if (trip.ID_Autista != null && c.Data.Driver(trip.ID_Autista)?.ID_Azienda != trip.ID_Azienda)
            {
                trip.ID_Autista = before.ID_Autista;
            }
            if (trip.ID_Mezzo != null && c.Data.Vehicle(trip.ID_Mezzo)?.ID_Azienda != trip.ID_Azienda)
            {
                trip.ID_Mezzo = before.ID_Mezzo;
            }
            string problem = Check(c.Data, trip, customerBooking: false);
            if (problem != null)
            {
                Restore(trip, before);
                Console.WriteLine($"[server] trip {trip.IDViaggio} not changed: {problem}");
                return Wire.Text("0");
            }
            int oldDriver = Wire.Int(c.B("OldSelectedAutistaID")) ?? -1, newDriver = Wire.Int(c.B("NewSelectedAutistaID")) ?? -1;
            if (trip.ID_Autista != before.ID_Autista)
            {
                // A new driver has to confirm again; he is told when the change is sent to him.
                trip.ViaggioConfermatoAutista = false;
                trip.notifica = trip.ID_Autista != null && (notify || (oldDriver != -1 && newDriver == trip.ID_Autista));
            }
            if (notify && trip.ID_Autista != null)
            {
                trip.notifica = true;
            }
            if (trip.ID_Autista == null && trip.ID_Mezzo == null && string.IsNullOrWhiteSpace(trip.AutistaOccasionale))
            {
                trip.notifica = false;
                trip.ViaggioConfermatoAutista = false;
            }
            if (byCustomer)
            {
                Reprice(c.Data, trip);
            }
            c.Data.Complete(trip);
            AfterChange(c.Data, before, trip);
            return Wire.Text("1");
        }

        /// <summary>A customer's changed trip, whose amount the app does not send, priced as a new one:
        /// one vehicle of its category at the company's tariff, with VAT, less the trip's credit; kept without VAT.</summary>
        private static void Reprice(StandInData d, Trip trip)
        {
            int quantity = Math.Max(1, trip.Quantity);
            var asked = new List<(string id, int quantity, int seats)> { (trip.Categoria, quantity, trip.NumSeggiolini ?? 0) };
            JObject price = Prices(d, d.Company(trip.ID_Azienda), JObject.FromObject(trip, JsonSerializer.Create(Wire.Settings)), asked, 1, trip.NazionePickup)
                .prices?.OfType<JObject>().FirstOrDefault();
            if (price != null)
            {
                decimal vat = trip.AliquotaIva ?? price.Value<decimal>("AliquotaIva");
                decimal withVat = price.Value<decimal>("totale") / quantity * (100 + vat) / 100 - (trip.Credito ?? 0);
                trip.Importo = Math.Round(Math.Max(0, withVat) * 100 / (100 + vat), 2);
            }
        }

        private static Trip Copy(Trip trip) => JsonConvert.DeserializeObject<Trip>(JsonConvert.SerializeObject(trip, Wire.Settings), Wire.Settings);

        private static void Restore(Trip trip, Trip before)
        {
            trip.Extra.Clear();
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(before, Wire.Settings), trip, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
        }

        /// <summary>What follows a change of a trip: the invoice when it is invoiced, the loyalty points
        /// when it ends, and the partner's copy of a shared trip.</summary>
        internal static void AfterChange(StandInData d, Trip before, Trip trip)
        {
            if (trip.Concluso && !before.Concluso)
            {
                trip.InCorso = false;
                if (trip.dtfine <= trip.Data)
                {
                    trip.dtfine = DateTime.Now > trip.Data ? DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified) : trip.Data.AddHours(1);
                }
                LoyaltyEndpoints.CreditPoints(d, trip);
            }
            if (trip.Fatturato && !before.Fatturato)
            {
                trip.ProntoFattura = true;
                Invoice(d, trip);
            }
            MarketplaceEndpoints.Propagate(d, before, trip);
        }

        internal static Invoice Invoice(StandInData d, Trip trip)
        {
            Invoice invoice = d.Invoices.FirstOrDefault(i => i.Id == trip.ID_Fattura);
            if (invoice != null)
            {
                return invoice;
            }
            int next = d.Invoices.Where(i => i.IdAzienda == trip.ID_Azienda).Count() + 1;
            invoice = new Invoice
            {
                Id = d.NextId(d.Invoices, i => i.Id, 801),
                IdAzienda = trip.ID_Azienda,
                IdCliente = trip.ID_Cliente,
                Numero = $"FT-{next:0000}",
                Data = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified),
                Viaggi = new List<int> { trip.IDViaggio },
            };
            d.Invoices.Add(invoice);
            trip.ID_Fattura = invoice.Id;
            return invoice;
        }

        private static IResult Cancel(Call c)
        {
            Trip trip = c.Data.Trip(c.BInt("ID_Viaggio"));
            JObject KO(string error) => new JObject { ["result"] = "KO", ["error"] = error };
            if (trip == null)
            {
                return Wire.Json(KO("Viaggio non trovato"));
            }
            if (trip.ID_Cliente != c.BInt("ID_Cliente") || c.User.IdCliente != trip.ID_Cliente)
            {
                return Wire.Json(KO("Il viaggio non è tuo"));
            }
            if (trip.Annullato)
            {
                return Wire.Json(KO("Il viaggio è già annullato"));
            }
            if (trip.InCorso || trip.Concluso)
            {
                return Wire.Json(KO("Il viaggio è già iniziato"));
            }
            Trip before = Copy(trip);
            trip.Annullato = true;
            trip.notifica = false;
            AfterChange(c.Data, before, trip);
            return Wire.Json(new JObject { ["result"] = "OK", ["error"] = "" });
        }

        #endregion

        #region Reading trips

        /// <summary>Whether the signed-in user may see a trip: its company or the partner it was shared
        /// with, its customer, its driver.</summary>
        internal static bool MaySee(Call c, Trip trip)
        {
            User u = c.User;
            if (u.IdCliente != null && !u.IsAdmin && u.IdAutista == null)
            {
                return trip.ID_Cliente == u.IdCliente && !trip.Ricevuto;
            }
            return u.IdAzienda == trip.ID_Azienda || u.IdAzienda == trip.ID_Collaboratore || (u.IdAutista != null && trip.ID_Autista == u.IdAutista)
                || (trip.Condiviso && !trip.Trasferito && (trip.SharedTo.Count == 0 || trip.SharedTo.Contains(u.IdAzienda)));
        }

        private static IResult GetTrip(Call c)
        {
            Trip trip = c.Data.Trip(c.QInt("id"));
            int? company = c.QInt("idAzienda");
            if (trip == null || !MaySee(c, trip) || (company != null && company != trip.ID_Azienda && company != trip.ID_Collaboratore && !c.User.IsCustomer && c.User.IdAutista != trip.ID_Autista))
            {
                return Wire.Fail("Viaggio non trovato");
            }
            return Wire.Ok(TripJson(c.Data, trip));
        }

        private static IResult GetTripRaw(Call c)
        {
            Trip trip = c.Data.Trip(c.QInt("id"));
            return trip == null || !MaySee(c, trip) ? Wire.NotFound("Viaggio non trovato") : Wire.Json(TripJson(c.Data, trip));
        }

        private static IResult CustomerTrips(Call c, bool done)
        {
            int? customer = c.User.IdCliente;
            var list = c.Data.Trips.Where(t => !t.Eliminato && customer != null && t.ID_Cliente == customer && !t.Ricevuto && !t.Annullato && t.Concluso == done);
            list = done ? list.OrderByDescending(t => t.Data) : list.OrderBy(t => t.Data);
            int size = c.BInt("PageSize") ?? 0, index = c.BInt("PageIndex") ?? 0;
            if (size > 0)
            {
                list = list.Skip(index * size).Take(size);
            }
            return Wire.Json(new JArray(list.Select(t => TripJson(c.Data, t))));
        }

        private static IResult Notice(Call c)
        {
            Trip trip = c.Data.Trip(c.QInt("idviaggio"));
            int? company = c.QInt("idaziendaviaggio");
            if (trip == null || (company != null && trip.ID_Azienda != company))
            {
                return Wire.Fail("Viaggio non trovato");
            }
            string text = !string.IsNullOrWhiteSpace(trip.Comunicazione) ? trip.Comunicazione : c.Data.Company(trip.ID_Azienda)?.Comunicazione ?? "";
            return Wire.Ok(text);
        }

        /// <summary>The trips of a company between two dates: all, still open or finished.</summary>
        private static IResult AdminTrips(Call c)
        {
            int? company = Wire.Int(c.B("IdAzienda"));
            if (company == null || !c.User.IsAdmin || c.User.IdAzienda != company)
            {
                return Wire.Fail("Unauthorized");
            }
            DateTime? from = Wire.Date(c.B("DateFrom")), to = Wire.Date(c.B("DateTo"));
            JToken statusToken = c.B("Status");
            string status = (Wire.Int(statusToken) switch { 1 => "ongoing", 2 => "finished", 0 => "all", _ => Wire.Str(statusToken) ?? "all" }).ToLowerInvariant();
            var list = c.Data.Trips.Where(t => !t.Eliminato && t.ID_Azienda == company)
                .Where(t => from == null || t.Data.Date >= from.Value.Date)
                .Where(t => to == null || t.Data.Date <= to.Value.Date)
                .Where(t => status switch
                {
                    "ongoing" or "unfinished" => !t.Concluso && !t.Annullato,
                    "finished" => t.Concluso || t.Annullato,
                    _ => true,
                })
                .OrderBy(t => t.Data);
            return Wire.Ok(new JArray(list.Select(t => TripJson(c.Data, t))));
        }

        /// <summary>The admin's board: the company's trips still to be done, received ones included.</summary>
        private static IResult AdminHome(Call c)
        {
            int? company = Wire.Int(c.B("IdAzienda"));
            if (company == null || !c.User.IsAdmin || c.User.IdAzienda != company)
            {
                return Wire.Fail("Unauthorized");
            }
            var list = c.Data.Trips.Where(t => !t.Eliminato && t.ID_Azienda == company && !t.Concluso && !t.Annullato).OrderBy(t => t.Data);
            return Wire.Ok(new JArray(list.Select(t => TripClientJson(c.Data, t))));
        }

        /// <summary>The old web service's list names, which the app declares but no screen calls.</summary>
        private static void MapOldLists(WebApplication app, StandIn s)
        {
            IEnumerable<Trip> Own(Call c) => c.Data.Trips.Where(t => !t.Eliminato && !t.Annullato && t.ID_Azienda == c.User.IdAzienda);
            IEnumerable<Trip> OfDriver(Call c) => c.Data.Trips.Where(t => !t.Eliminato && !t.Annullato && t.ID_Autista == c.QInt("idAutista"));
            IResult List(Call c, IEnumerable<Trip> trips) => Wire.Json(new JArray(trips.OrderBy(t => t.Data).Select(t => TripJson(c.Data, t))));
            IResult Paged(Call c, IEnumerable<Trip> trips)
            {
                int size = c.BInt("PageSize") ?? 0, index = c.BInt("PageIndex") ?? 0;
                var ordered = trips.OrderBy(t => t.Data).AsEnumerable();
                return List(c, size > 0 ? ordered.Skip(index * size).Take(size) : ordered);
            }
            DateTime Day(Call c, string name) => Wire.Date(c.B(name)) ?? DateTime.Today;
            IResult Summary(Call c, IEnumerable<Trip> trips)
            {
                int month = c.BInt("Mese") ?? DateTime.Today.Month, year = c.BInt("Anno") ?? DateTime.Today.Year;
                var days = trips.Where(t => t.Data.Month == month && t.Data.Year == year).GroupBy(t => t.Data.Date).OrderBy(g => g.Key)
                    .Select(g => new JObject { ["DateField"] = g.Key, ["nViaggi"] = g.Count() });
                return Wire.Json(new JArray(days));
            }

            Api.MapWs(app, s, "POST", "GetViaggiPerGiorno", c => List(c, Own(c).Where(t => t.Data.Date == Day(c, "dt").Date)));
            Api.MapWs(app, s, "POST", "GetStoricoViaggiPerGiorno", c => List(c, Own(c).Where(t => t.Concluso && t.Data.Date == Day(c, "dt").Date)));
            Api.MapWs(app, s, "POST", "GetStoricoViaggi", c => List(c, Own(c).Where(t => t.Concluso && t.Data.Month == (c.BInt("Mese") ?? 0) && t.Data.Year == (c.BInt("Anno") ?? 0))));
            Api.MapWs(app, s, "POST", "GetRiepilogoViaggiNonConclusi", c => Summary(c, c.Data.Trips.Where(t => !t.Eliminato && !t.Annullato && !t.Concluso && t.ID_Azienda == (c.BInt("IDAzienda") ?? c.User.IdAzienda))));
            Api.MapWs(app, s, "POST", "GetRiepilogoViaggiConclusi", c => Summary(c, Own(c).Where(t => t.Concluso)));
            Api.MapWs(app, s, "POST", "GetViaggiReport", c =>
            {
                DateTime from = Wire.Date(c.B("Inizio")) ?? DateTime.MinValue, to = Wire.Date(c.B("Fine")) ?? DateTime.MaxValue;
                string Text(string n) => c.BStr(n)?.Trim() ?? "";
                return List(c, Own(c).Where(t => t.Data.Date >= from.Date && t.Data.Date <= to.Date)
                    .Where(t => Text("Cliente") == "" || (t.Cliente ?? "").Contains(Text("Cliente"), StringComparison.OrdinalIgnoreCase))
                    .Where(t => Text("Partenza") == "" || (t.Partenza ?? "").Contains(Text("Partenza"), StringComparison.OrdinalIgnoreCase))
                    .Where(t => Text("Destinazione") == "" || (t.Destinazione ?? "").Contains(Text("Destinazione"), StringComparison.OrdinalIgnoreCase))
                    .Where(t => Text("Passeggero") == "" || (t.Passeggero ?? "").Contains(Text("Passeggero"), StringComparison.OrdinalIgnoreCase))
                    .Where(t => Text("CDC") == "" || string.Equals(t.cdc, Text("CDC"), StringComparison.OrdinalIgnoreCase))
                    .Where(t => c.BInt("Autista") == null || t.ID_Autista == c.BInt("Autista"))
                    .Where(t => c.BInt("Mezzo") == null || t.ID_Mezzo == c.BInt("Mezzo")));
            });
            Api.MapWs(app, s, "GET", "GetViaggiNonAncoraConclusi", c => List(c, Own(c).Where(t => !t.Concluso)));
            Api.MapWs(app, s, "GET", "GetViaggiNonConfermati", c => List(c, Own(c).Where(t => !t.Concluso && !t.ViaggioConfermatoAutista)));
            Api.MapWs(app, s, "GET", "GetViaggiProssimiNonIniziati", c => List(c, Own(c).Where(t => !t.Concluso && !t.InCorso && t.Data >= DateTime.Now)));
            Api.MapWs(app, s, "GET", "GetViaggiNonConclusi", c => List(c, OfDriver(c).Where(t => !t.Concluso)));
            Api.MapWs(app, s, "POST", "GetViaggiNonConclusi", c => Paged(c, Own(c).Where(t => !t.Concluso)));
            Api.MapWs(app, s, "GET", "GetViaggiConclusi", c => List(c, OfDriver(c).Where(t => t.Concluso)));
            Api.MapWs(app, s, "POST", "GetViaggiConclusi", c => Paged(c, Own(c).Where(t => t.Concluso)));
            Api.MapWs(app, s, "GET", "GetViaggiCondivisi", c => List(c, OfDriver(c).Where(t => t.Ricevuto || t.Condiviso)));
        }

        #endregion

        #region Invoices

        private static IResult InvoicePdf(Call c)
        {
            Invoice invoice = int.TryParse(c.Http.Request.RouteValues["id"]?.ToString(), out int id) ? c.Data.Invoices.FirstOrDefault(i => i.Id == id) : null;
            if (invoice == null)
            {
                return Wire.NotFound("Fattura non trovata");
            }
            bool mine = c.User.IdCliente == invoice.IdCliente || (c.User.IsAdmin && c.User.IdAzienda == invoice.IdAzienda)
                || c.Data.Customer(invoice.IdCliente)?.IdClienteMaster == c.User.IdCliente;
            if (!mine)
            {
                return Wire.NotFound("Fattura non trovata");
            }
            Company company = c.Data.Company(invoice.IdAzienda);
            Customer customer = c.Data.Customer(invoice.IdCliente);
            JObject billing = customer?.Billing;
            var lines = new List<string>
            {
                $"{company?.Nome} - P.IVA {company?.PIva}",
                $"{company?.Indirizzo} {company?.Civico}, {company?.Citta}",
                "",
                $"Fattura n. {invoice.Numero} del {invoice.Data:dd/MM/yyyy}",
                $"Cliente: {billing?.Value<string>("Denominazione") ?? StandInData.CustomerName(customer)}",
                $"Codice fiscale: {billing?.Value<string>("CodiceFiscale") ?? customer?.CodFiscale}",
                "",
            };
            decimal net = 0, tax = 0;
            foreach (Trip trip in invoice.Viaggi.Select(v => c.Data.Trips.FirstOrDefault(t => t.IDViaggio == v)).Where(t => t != null))
            {
                decimal amount = trip.Importo ?? 0;
                decimal vat = Math.Round(amount * (trip.AliquotaIva ?? 10) / 100, 2);
                net += amount;
                tax += vat;
                lines.Add($"Viaggio n. {trip.NumeroProgressivo} del {trip.Data:dd/MM/yyyy HH:mm}: {trip.Partenza} -> {trip.Destinazione}");
                lines.Add($"    Imponibile EUR {amount.ToString("0.00", CultureInfo.InvariantCulture)}   IVA {(trip.AliquotaIva ?? 10).ToString("0.##", CultureInfo.InvariantCulture)}% EUR {vat.ToString("0.00", CultureInfo.InvariantCulture)}");
            }
            lines.Add("");
            lines.Add($"Totale imponibile EUR {net.ToString("0.00", CultureInfo.InvariantCulture)}   Totale IVA EUR {tax.ToString("0.00", CultureInfo.InvariantCulture)}   Totale EUR {(net + tax).ToString("0.00", CultureInfo.InvariantCulture)}");
            byte[] pdf = Pdf.Make($"Fattura {invoice.Numero}", lines);
            return Wire.Attachment(c.Http, pdf, "application/pdf", $"Fattura_{invoice.Numero}.pdf");
        }

        #endregion
    }
}
