// Part of the back-end stand-in (stubs/Server): the marketplace, where a company gives trips to
// partner companies. It serves the list of trips offered to a company (v2/viaggi/condivisi-list,
// GetViaggiCondivisiPerGiorno, GetRiepilogoViaggiCondivisi) and their details (GetViaggioCondiviso,
// GetViaggioPrisalix), putting a trip on the marketplace (CondividiViaggio), giving it straight to a
// partner (AssegnaViaggioCollabora) or to an outside driver (AssegnaViaggioCollInterno), buying it
// (AcquisisciViaggioCondiviso), accepting or refusing what was given or changed
// (v2/viaggi/AccettaModificheViaggio, AccettaModificheViaggio, RifiutaViaggioCondiviso) and taking it
// back (RiprendiViaggioCondiviso). A trip given to a partner really moves: the partner gets its own
// copy (Ricevuto, linked to the original), and the original is marked Trasferito.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class MarketplaceEndpoints
    {
        /// <summary>The booking details a partner's copy follows; a change of them is to be accepted again.</summary>
        private static readonly string[] Details =
        {
            nameof(Trip.Data), nameof(Trip.dtfine), nameof(Trip.Partenza), nameof(Trip.Destinazione), nameof(Trip.PuntoPartenzaLat), nameof(Trip.PuntoPartenzaLong),
            nameof(Trip.PuntoDestinazioneLat), nameof(Trip.PuntoDestinazioneLong), nameof(Trip.NumeroPersone), nameof(Trip.Passeggero), nameof(Trip.CellularePasseggero),
            nameof(Trip.Categoria), nameof(Trip.TD), nameof(Trip.ID_Tipo_Servizio), nameof(Trip.Tot_km), nameof(Trip.Tot_H), nameof(Trip.Commissione),
            nameof(Trip.DescrizioneViaggio), nameof(Trip.IndicazioneVolo), nameof(Trip.NumSeggiolini), nameof(Trip.Spieg_extra),
        };

        public static void Map(WebApplication app, StandIn s)
        {
            Api.Map(app, s, "POST", "v2/viaggi/condivisi-list", c => Offered(c, c.QInt("idazienda") ?? c.BInt("IDAzienda"), null));
            Api.MapWs(app, s, "POST", "GetViaggiCondivisiPerGiorno", c => Offered(c, c.BInt("IDAzienda"), Wire.Date(c.B("dt"))));
            Api.MapWs(app, s, "POST", "GetRiepilogoViaggiCondivisi", c => OfferedSummary(c));
            Api.MapWs(app, s, "GET", "GetViaggioCondiviso", c => Detail(c));
            Api.MapWs(app, s, "GET", "GetViaggioPrisalix", c => Detail(c));
            Api.MapWs(app, s, "POST", "CondividiViaggio", c => Share(c));
            Api.MapWs(app, s, "POST", "AssegnaViaggioCollabora", c => GiveToPartner(c));
            Api.MapWs(app, s, "POST", "AssegnaViaggioCollInterno", c => GiveToOutsideDriver(c));
            Api.MapWs(app, s, "POST", "AcquisisciViaggioCondiviso", c => Buy(c));
            Api.Map(app, s, "POST", "v2/viaggi/AccettaModificheViaggio", c => Accept(c, c.QInt("idazienda")));
            Api.MapWs(app, s, "POST", "AccettaModificheViaggio", c => Accept(c, c.BInt("IDAzienda")));
            Api.MapWs(app, s, "POST", "RifiutaViaggioCondiviso", c => Refuse(c));
            Api.MapWs(app, s, "POST", "RiprendiViaggioCondiviso", c => TakeBack(c));
        }

        private static JObject Ret(string ret, string error = "") => new JObject { ["ret"] = ret, ["error"] = error };

        private static Trip Snapshot(Trip trip) => JsonConvert.DeserializeObject<Trip>(JsonConvert.SerializeObject(trip, Wire.Settings), Wire.Settings);

        /// <summary>Whether a trip is on the marketplace for a company.</summary>
        internal static bool OfferedTo(StandInData d, Trip t, int company)
        {
            if (t.Eliminato || !t.Condiviso || t.Trasferito || t.Annullato || t.Concluso || t.InCorso || t.ID_Azienda == company)
            {
                return false;
            }
            bool excluded = d.PartnerGroups.Any(g => g.IdAzienda == t.ID_Azienda && string.Equals(g.GroupType, "b", StringComparison.OrdinalIgnoreCase) && g.Members.Contains(company));
            return !excluded && (t.SharedTo.Count == 0 || t.SharedTo.Contains(company));
        }

        private static JObject Cell(StandInData d, Trip t) => new JObject
        {
            ["IDViaggio"] = t.IDViaggio,
            ["iD_Azienda"] = t.ID_Azienda.ToString(),
            ["Data"] = t.Data,
            ["Partenza"] = t.Partenza,
            ["Destinazione"] = t.Destinazione,
            ["Passeggero"] = t.Passeggero,
            ["NumeroPersone"] = t.NumeroPersone,
            ["Categoria"] = t.Categoria,
            ["Azienda"] = d.Company(t.ID_Azienda)?.Nome,
            ["Importo"] = t.Importo ?? 0,
            ["Commissione"] = t.Commissione ?? 0,
            ["Avere"] = t.Avere,
            ["DareAvere"] = t.DareAvere,
            ["ModalitaPagamento"] = t.ModalitaPagamento ?? "",
            ["Spieg_extra"] = t.Spieg_extra,
            ["Stato"] = "Condiviso",
            ["Status"] = 13,
            ["TD"] = t.TD,
        };

        private static IResult Offered(Call c, int? company, DateTime? day)
        {
            if (company == null || c.Data.Company(company) == null || c.User.IdAzienda != company)
            {
                return Wire.Json(new JArray());
            }
            var list = c.Data.Trips.Where(t => OfferedTo(c.Data, t, company.Value))
                .Where(t => day == null ? t.Data.Date >= DateTime.Today : t.Data.Date == day.Value.Date)
                .OrderBy(t => t.Data);
            return Wire.Json(new JArray(list.Select(t => Cell(c.Data, t))));
        }

        private static IResult OfferedSummary(Call c)
        {
            int company = c.BInt("IDAzienda") ?? c.User.IdAzienda;
            int month = c.BInt("Mese") ?? DateTime.Today.Month, year = c.BInt("Anno") ?? DateTime.Today.Year;
            var days = c.Data.Trips.Where(t => OfferedTo(c.Data, t, company) && t.Data.Month == month && t.Data.Year == year)
                .GroupBy(t => t.Data.Date).OrderBy(g => g.Key).Select(g => new JObject { ["DateField"] = g.Key, ["nViaggi"] = g.Count() });
            return Wire.Json(new JArray(days));
        }

        private static IResult Detail(Call c)
        {
            Trip trip = c.Data.Trip(c.QInt("id"));
            if (trip == null || !(OfferedTo(c.Data, trip, c.User.IdAzienda) || TripEndpoints.MaySee(c, trip)))
            {
                return Wire.NotFound("Viaggio non trovato");
            }
            return Wire.Json(TripEndpoints.TripJson(c.Data, trip));
        }

        /// <summary>An admin's own trip that may still be given away.</summary>
        private static Trip Giveable(Call c, int? id, out string error)
        {
            Trip trip = c.Data.Trip(id);
            error = null;
            if (trip == null || !c.User.IsAdmin || trip.ID_Azienda != c.User.IdAzienda)
            {
                error = "Viaggio non trovato";
            }
            else if (trip.Annullato || trip.Concluso || trip.InCorso)
            {
                error = "Il viaggio non può essere condiviso";
            }
            else if (trip.Trasferito)
            {
                error = "Il viaggio è già stato ceduto";
            }
            else if (trip.Ricevuto && !c.User.Has("area_manager"))
            {
                error = "Un viaggio ricevuto non può essere condiviso";
            }
            return error == null ? trip : null;
        }

        private static IResult Share(Call c)
        {
            Trip trip = Giveable(c, c.BInt("IDViaggio"), out string error);
            if (trip == null)
            {
                return Wire.Json(Ret("Error", error));
            }
            if (c.BInt("IDAzienda") != null && c.BInt("IDAzienda") != trip.ID_Azienda)
            {
                return Wire.Json(Ret("Error", "Azienda non valida"));
            }
            var chosen = (c.BStr("AziendeScelte") ?? "").Split(new[] { '-', ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => int.TryParse(x.Trim(), out int id) ? id : 0)
                .Where(id => id != trip.ID_Azienda && c.Data.Company(id) != null).Distinct().ToList();
            trip.Condiviso = true;
            trip.Trasferito = false;
            trip.StatoCondiviso = 0;
            trip.SharedTo = chosen;
            trip.SharedAt = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
            trip.SharedCategorie = c.BStr("Categorie");
            trip.ID_Autista = null;
            trip.ID_Mezzo = null;
            trip.notifica = false;
            trip.ViaggioConfermatoAutista = false;
            c.Data.Complete(trip);
            return Wire.Json(Ret("Ok"));
        }

        /// <summary>The partner's copy of a trip it takes on.</summary>
        private static Trip CopyFor(StandInData d, Trip origin, int partner, string category, int stato)
        {
            Trip copy = Snapshot(origin);
            copy.IDViaggio = d.NextId(d.Trips, t => t.IDViaggio, 3001);
            copy.ID_Azienda = partner;
            copy.Ricevuto = true;
            copy.Condiviso = false;
            copy.Trasferito = false;
            copy.StatoCondiviso = stato;
            copy.ID_Collaboratore = origin.ID_Azienda;
            copy.ID_Viaggio_Collaboratore = origin.IDViaggio;
            copy.ID_Autista = null;
            copy.ID_Mezzo = null;
            copy.AutistaOccasionale = null;
            copy.notifica = false;
            copy.ViaggioConfermatoAutista = false;
            copy.SharedTo = new List<int>();
            copy.SharedAt = null;
            copy.Cliente = d.Company(origin.ID_Azienda)?.Nome;
            copy.ID_Fattura = null;
            copy.Fatturato = copy.ProntoFattura = false;
            copy.NumeroProgressivo = null;
            copy.NumeroProgressivo_Int = null;
            if (!string.IsNullOrWhiteSpace(category))
            {
                copy.Categoria = category;
            }
            bool direct = d.PaymentMethod(origin.ModalitaPagamento)?.Direct == true;
            if (!direct && origin.Commissione != null)
            {
                copy.Importo = origin.Commissione;
            }
            copy.CreatedAt = DateTime.Now;
            d.Complete(copy);
            d.Number(copy);
            d.Trips.Add(copy);
            origin.Trasferito = true;
            origin.Condiviso = true;
            origin.ID_Collaboratore = partner;
            origin.ID_Viaggio_Collaboratore = copy.IDViaggio;
            origin.StatoCondiviso = stato;
            return copy;
        }

        private static IResult GiveToPartner(Call c)
        {
            Trip trip = Giveable(c, c.BInt("IDViaggio"), out _);
            Company partner = c.Data.Company(c.BInt("IDAzienda"));
            Company own = c.UserCompany;
            if (trip == null || partner == null || own == null || !CompanyEndpoints.Partners(c.Data, own).Any(p => p.IDAzienda == partner.IDAzienda))
            {
                return Wire.Text("false");
            }
            trip.SharedAt = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
            trip.SharedTo = new List<int> { partner.IDAzienda };
            CopyFor(c.Data, trip, partner.IDAzienda, c.BStr("CatMezzo"), stato: 2);
            return Wire.Text("true");
        }

        private static IResult GiveToOutsideDriver(Call c)
        {
            Trip trip = c.Data.Trip(c.BInt("IDViaggio"));
            Driver driver = c.Data.Driver(c.BInt("IDAutista"));
            if (trip == null || !c.User.IsAdmin || trip.ID_Azienda != c.User.IdAzienda || trip.Concluso || trip.Annullato)
            {
                return Wire.Json(Ret("Error", "Viaggio non trovato"));
            }
            if (driver == null || driver.ID_Azienda != trip.ID_Azienda || driver.IsCollaboratore != true)
            {
                return Wire.Json(Ret("Error", "Collaboratore non trovato"));
            }
            Trip before = Snapshot(trip);
            trip.ID_Autista = driver.IDAutista;
            trip.ViaggioConfermatoAutista = false;
            trip.notifica = true;
            string category = c.BStr("CatMezzo");
            if (!string.IsNullOrWhiteSpace(category) && c.Data.Category(category) != null)
            {
                trip.Categoria = category;
            }
            c.Data.Complete(trip);
            TripEndpoints.AfterChange(c.Data, before, trip);
            return Wire.Json(Ret("Ok"));
        }

        /// <summary>A company takes a trip offered on the marketplace. A company without Premium
        /// waits some minutes after the trip was offered.</summary>
        private static IResult Buy(Call c)
        {
            Trip trip = c.Data.Trip(c.BInt("IDViaggio"));
            Company buyer = c.Data.Company(c.BInt("IDAzienda"));
            if (buyer == null || !c.User.IsAdmin || c.User.IdAzienda != buyer.IDAzienda)
            {
                return Wire.Json(Ret("Error", "Azienda non valida"));
            }
            if (trip == null || !OfferedTo(c.Data, trip, buyer.IDAzienda) || (c.BInt("IDAziendaOrigine") != null && c.BInt("IDAziendaOrigine") != trip.ID_Azienda))
            {
                return Wire.Json(Ret("Error", "Il viaggio non è più disponibile"));
            }
            Company origin = c.Data.Company(trip.ID_Azienda);
            if (!buyer.Premium)
            {
                double waited = (DateTime.Now - (trip.SharedAt ?? DateTime.MinValue)).TotalMinutes;
                int delay = origin?.NoPremiumDelayMinutes ?? 0;
                if (waited < delay)
                {
                    var answer = Ret("NoPremium", "Serve l'abbonamento Premium");
                    answer["timeDelay"] = (int)Math.Ceiling(delay - waited);
                    return Wire.Json(answer);
                }
            }
            Trip copy = CopyFor(c.Data, trip, buyer.IDAzienda, c.BStr("CatMezzo"), stato: 0);
            var ok = Ret("Ok");
            ok["IDViaggio"] = copy.IDViaggio;
            return Wire.Json(ok);
        }

        /// <summary>A received copy of this company, and the original it came from.</summary>
        private static (Trip copy, Trip origin) Received(Call c, int? id, int? company)
        {
            Trip copy = c.Data.Trip(id);
            if (copy == null || !copy.Ricevuto || copy.ID_Azienda != (company ?? c.User.IdAzienda) || !c.User.IsAdmin || c.User.IdAzienda != copy.ID_Azienda)
            {
                return (null, null);
            }
            return (copy, c.Data.Trip(copy.ID_Viaggio_Collaboratore));
        }

        private static IResult Accept(Call c, int? company)
        {
            var (copy, origin) = Received(c, c.BInt("IDViaggio"), company);
            if (copy == null)
            {
                return Wire.Json(Ret("Error", "Viaggio non trovato"));
            }
            if (copy.StatoCondiviso != 2)
            {
                return Wire.Json(Ret("Error", "Nulla da accettare"));
            }
            copy.StatoCondiviso = 0;
            if (origin != null)
            {
                origin.StatoCondiviso = 0;
            }
            return Wire.Json(Ret("Ok"));
        }

        private static void Release(Trip origin)
        {
            origin.Trasferito = false;
            origin.Condiviso = false;
            origin.StatoCondiviso = 0;
            origin.ID_Collaboratore = null;
            origin.ID_Viaggio_Collaboratore = null;
            origin.SharedTo = new List<int>();
            origin.SharedAt = null;
        }

        private static IResult Refuse(Call c)
        {
            var (copy, origin) = Received(c, c.BInt("IDViaggio"), c.BInt("IDAzienda"));
            if (copy == null)
            {
                return Wire.Json(Ret("Error", "Viaggio non trovato"));
            }
            if (copy.InCorso || copy.Concluso)
            {
                return Wire.Json(Ret("Error", "Il viaggio è già iniziato"));
            }
            copy.Eliminato = true;
            if (origin != null && origin.ID_Viaggio_Collaboratore == copy.IDViaggio)
            {
                Release(origin);
            }
            return Wire.Json(Ret("Ok"));
        }

        private static IResult TakeBack(Call c)
        {
            Trip origin = c.Data.Trip(c.BInt("IDViaggio"));
            if (origin == null || !c.User.IsAdmin || origin.ID_Azienda != c.User.IdAzienda || !origin.Condiviso)
            {
                return Wire.Json(Ret("Error", "Viaggio non trovato"));
            }
            Trip copy = c.Data.Trip(origin.ID_Viaggio_Collaboratore);
            if (origin.InCorso || origin.Concluso || copy?.InCorso == true || copy?.Concluso == true)
            {
                return Wire.Json(Ret("Error", "Il viaggio è già iniziato"));
            }
            if (copy != null && copy.Ricevuto)
            {
                copy.Eliminato = true;
            }
            Release(origin);
            return Wire.Json(Ret("Ok"));
        }

        /// <summary>Keeps an original and its partner's copy in step after a change of either: the
        /// copy follows the original's booking details (to be accepted again) and its cancellation;
        /// the original follows the copy's progress.</summary>
        internal static void Propagate(StandInData d, Trip before, Trip trip)
        {
            if (!trip.Ricevuto && trip.Trasferito && d.Trip(trip.ID_Viaggio_Collaboratore) is Trip copy && copy.Ricevuto)
            {
                if (trip.Annullato && !before.Annullato)
                {
                    copy.Annullato = true;
                    copy.notifica = false;
                    return;
                }
                bool changed = false;
                foreach (string name in Details)
                {
                    var prop = typeof(Trip).GetProperty(name);
                    object was = prop.GetValue(before), now = prop.GetValue(trip);
                    if (!Equals(was, now))
                    {
                        prop.SetValue(copy, now);
                        changed = true;
                    }
                }
                if (changed)
                {
                    copy.StatoCondiviso = 2;
                    trip.StatoCondiviso = 2;
                    d.Complete(copy);
                }
            }
            else if (trip.Ricevuto && d.Trip(trip.ID_Viaggio_Collaboratore) is Trip origin && origin.ID_Viaggio_Collaboratore == trip.IDViaggio)
            {
                bool ended = trip.Concluso && !origin.Concluso;
                origin.ViaggioConfermatoAutista = trip.ViaggioConfermatoAutista;
                origin.InCorso = trip.InCorso;
                origin.Concluso = trip.Concluso;
                origin.PickupTime = trip.PickupTime;
                if (ended)
                {
                    origin.dtfine = trip.dtfine;
                    LoyaltyEndpoints.CreditPoints(d, origin);
                }
            }
        }
    }
}
