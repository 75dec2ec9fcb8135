// Part of the back-end stand-in (stubs/Server): drivers, vehicles and presence. It serves the
// drivers and vehicles of a company (v2/drivers/..., v2/autisti/update-lite, v2/cars/...,
// viaggi/gettargaformezzo, GetAutisti, GetAutistiDD, GetAutistiCollaboratoriDD, GetMezziDD,
// GetMezziDDCollaboratori), a driver's trips (GetViaggiNonConclusiLM, GetViaggiConclusiLM,
// GetViaggiConclusiMezzo) and their status changes (UpdateStatusViaggioCollabora,
// UpdateStatusViaggio, NotificaAssegnazioneViaggio), the working day (InsertPresenza and the other
// presence names), the positions the phone sends (v2/viaggi/AddRilevameto, AddRilevameto) and the
// refuels (GetRifornimentiCarburante, InsertRifornimentoCarburante, UpdateRifornimentoCarburante).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class DriverEndpoints
    {
        /// <summary>The app's ViaggiStatus codes.</summary>
        private enum Status
        {
            Eliminato = 0, Inserito = 1, Prenotato = 2, Assegnato = 3, Notificato = 4, Confermato = 5, InCorso = 6, Terminato = 7,
            ProntoDaFatturare = 8, Fatturato = 9, Trasferito = 11, Ricevuto = 12, Condiviso = 13, InFattura = 14, Annullato = 15, DaAccettare = 16,
        }

        public static void Map(WebApplication app, StandIn s)
        {
            // Drivers and vehicles
            Api.Map(app, s, "GET", "v2/drivers/driversbycompany", c => Drivers(c));
            Api.Map(app, s, "GET", "v2/drivers/driver", c => DriverById(c));
            Api.Map(app, s, "POST", "v2/autisti/update-lite", c => UpdateDriver(c));
            Api.Map(app, s, "GET", "v2/cars/carsbycompany", c => Vehicles(c));
            Api.Map(app, s, "GET", "v2/cars/car", c => VehicleById(c));
            Api.Map(app, s, "GET", "v2/cars/categories", c => Wire.Ok(new JArray(c.Data.Categories.Select(x => new JObject { ["Id"] = x.Id, ["Summary"] = x.Summary, ["Example"] = x.Example }))));
            Api.Map(app, s, "POST", "v2/cars/update-lite", c => UpdateVehicle(c));
            Api.Map(app, s, "GET", "viaggi/gettargaformezzo", c => Plate(c));
            Api.MapWs(app, s, "GET", "GetAutisti", c => Wire.Json(new JArray(OwnDrivers(c).Select(Wire.ToToken))));
            Api.MapWs(app, s, "GET", "GetAutistiDD", c => DropDown(OwnDrivers(c).Where(d => d.IsCollaboratore != true).Select(d => (d.IDAutista, d.Intestazione))));
            Api.MapWs(app, s, "GET", "GetAutistiCollaboratoriDD", c => DropDown(OwnDrivers(c).Where(d => d.IsCollaboratore == true).Select(d => (d.IDAutista, d.Intestazione))));
            Api.MapWs(app, s, "GET", "GetMezziDD", c => DropDown(OwnVehicles(c).Select(v => (v.IDMezzo, v.Describe()))));
            Api.MapWs(app, s, "GET", "GetMezziDDCollaboratori", c => VehiclesOfCategories(c));

            // A driver's trips and their status
            Api.MapWs(app, s, "GET", "GetViaggiNonConclusiLM", c => DriverTrips(c, done: false));
            Api.MapWs(app, s, "GET", "GetViaggiConclusiLM", c => DriverTrips(c, done: true));
            Api.MapWs(app, s, "POST", "GetViaggiConclusiMezzo", c => VehicleHistory(c));
            Api.MapWs(app, s, "POST", "UpdateStatusViaggioCollabora", c => UpdateStatus(c));
            Api.MapWs(app, s, "POST", "UpdateStatusViaggio", c => UpdateStatus(c));
            Api.MapWs(app, s, "POST", "NotificaAssegnazioneViaggio", c => NotifyAssignment(c));

            // The working day
            Api.MapWs(app, s, "POST", "InsertPresenza", c => InsertPresence(c));
            Api.MapWs(app, s, "GET", "GetRilevamentiPresenzeIniziate", c => Presences(c, p => p.ID_Autista == c.QInt("idAutista") && p.DataFine == null, c.QInt("idAutista")));
            Api.MapWs(app, s, "POST", "GetRilevamentiPresenze", c => PagedPresences(c, p => p.ID_Autista == c.BInt("IDAutista"), c.BInt("IDAutista")));
            Api.MapWs(app, s, "POST", "GetRilevazionePresenzeNonControllate", c => PagedPresences(c, p => !p.Controllato && DriverOf(c, p) != null, null));
            Api.MapWs(app, s, "POST", "PresenzaControllata", c => CheckPresence(c, p => p.Controllato = true));
            Api.MapWs(app, s, "POST", "PresenzaInizioControllato", c => CheckPresence(c, p => p.InizioControllato = true));
            Api.MapWs(app, s, "POST", "InsertRilevamentoPresenze", c => SavePresence(c, insert: true));
            Api.MapWs(app, s, "POST", "UpdateRilevamentoPresenze", c => SavePresence(c, insert: false));

            // Positions
            Api.Map(app, s, "POST", "v2/viaggi/AddRilevameto", c => AddPosition(c, c.QInt("idazienda")));
            Api.MapWs(app, s, "POST", "AddRilevameto", c => AddPosition(c, c.User.IdAzienda));

            // Refuels
            Api.MapWs(app, s, "POST", "GetRifornimentiCarburante", c => Refuels(c));
            Api.MapWs(app, s, "POST", "InsertRifornimentoCarburante", c => SaveRefuel(c, insert: true));
            Api.MapWs(app, s, "POST", "UpdateRifornimentoCarburante", c => SaveRefuel(c, insert: false));
        }

        private static IEnumerable<Driver> OwnDrivers(Call c) => c.Data.Drivers.Where(d => d.ID_Azienda == c.User.IdAzienda && !d.Eliminato).OrderBy(d => d.Cognome);

        private static IEnumerable<Vehicle> OwnVehicles(Call c) => c.Data.Vehicles.Where(v => v.ID_Azienda == c.User.IdAzienda && !v.Eliminato).OrderBy(v => v.IDMezzo);

        private static IResult DropDown(IEnumerable<(int id, string text)> items) =>
            Wire.Json(new JArray(items.Select(x => new JObject { ["ID"] = x.id.ToString(CultureInfo.InvariantCulture), ["Desc"] = x.text })));

        /// <summary>Whether the signed-in user may act for a driver: the driver himself or an admin of his company.</summary>
        private static bool MayActFor(Call c, Driver driver) =>
            driver != null && (c.User.IdAutista == driver.IDAutista || (c.User.IsAdmin && c.User.IdAzienda == driver.ID_Azienda));

        #region Drivers and vehicles

        private static IResult Drivers(Call c)
        {
            int? company = c.QInt("idcompany");
            if (c.Data.Company(company) == null)
            {
                return Wire.Fail("AziendaNonTrovata");
            }
            var list = c.Data.Drivers.Where(d => d.ID_Azienda == company && !d.Eliminato).OrderBy(d => d.Cognome).ThenBy(d => d.Nome);
            return Wire.Ok(new JArray(list.Select(Wire.ToToken)));
        }

        private static IResult DriverById(Call c)
        {
            Driver driver = c.Data.Driver(c.QInt("iddriver"));
            return driver == null ? Wire.Fail("Error_driver_not_found") : Wire.Ok(Wire.ToToken(driver));
        }

        private static IResult UpdateDriver(Call c)
        {
            Driver driver = c.Data.Driver(c.BInt("IDAutista"));
            if (!MayActFor(c, driver) || driver.ID_Azienda != (c.QInt("idazienda") ?? driver.ID_Azienda))
            {
                return Wire.Fail("Error_driver_not_found");
            }
            var editable = new[] { "Telefono", "Cellulare", "CellulareS", "Email", "Indirizzo", "Citta", "Cap", "Note", "IsDisponibile", "Guid",
                "FotoPatente", "FotoIscrizioneRuolo", "FotoKB", "FotoCQC", "FotoAutista", "VideoPitch", "NumeroPatente", "PatenteTipo",
                "ScadenzaPatente", "ScadenzaKb", "ScadenzaCqc", "Email_Notifica", "NomeSkype" };
            var values = editable.Select(k => new KeyValuePair<string, JToken>(k, c.B(k))).Where(p => p.Value != null);
            Wire.Apply(driver, values);
            return Wire.Ok(Wire.ToToken(driver));
        }

        private static IResult Vehicles(Call c)
        {
            int? company = c.QInt("idcompany");
            if (c.Data.Company(company) == null)
            {
                return Wire.Fail("AziendaNonTrovata");
            }
            var list = c.Data.Vehicles.Where(v => v.ID_Azienda == company && !v.Eliminato).OrderBy(v => v.IDMezzo);
            return Wire.Ok(new JArray(list.Select(Wire.ToToken)));
        }

        private static IResult VehicleById(Call c)
        {
            Vehicle vehicle = c.Data.Vehicle(c.QInt("idcar"));
            return vehicle == null ? Wire.Fail("Error_vehicle_not_found") : Wire.Ok(Wire.ToToken(vehicle));
        }

        private static IResult UpdateVehicle(Call c)
        {
            Vehicle vehicle = c.Data.Vehicle(c.BInt("IDMezzo"));
            int? company = c.QInt("idazienda");
            bool mayChange = vehicle != null && (company == null || company == vehicle.ID_Azienda)
                && ((c.User.IsAdmin && c.User.IdAzienda == vehicle.ID_Azienda) || (c.User.IdAutista != null && vehicle.ID_Autista == c.User.IdAutista));
            if (!mayChange)
            {
                return Wire.Fail("Error_vehicle_not_found");
            }
            var editable = new[] { "Guid", "FotoMezzo", "FotoAssicurazione", "FotoLicenza", "Km", "Note", "Colore", "Anno", "Sigla",
                "ScadenzaRevisione", "ScadenzaBollo", "ScadenzaLicenza", "ScadenzaAssicurazione", "Licenza", "FuelType", "Emissioni", "ConfigurazioneVan" };
            var values = editable.Select(k => new KeyValuePair<string, JToken>(k, c.B(k))).Where(p => p.Value != null);
            Wire.Apply(vehicle, values);
            JToken driver = c.B("ID_Autista");
            if (driver != null && c.User.IsAdmin)
            {
                int? id = Wire.Int(driver);
                if (id == null || c.Data.Driver(id)?.ID_Azienda == vehicle.ID_Azienda)
                {
                    vehicle.ID_Autista = id;
                }
            }
            vehicle.MezzoCompleto = vehicle.Describe();
            return Wire.Ok(Wire.ToToken(vehicle));
        }

        private static IResult Plate(Call c)
        {
            Vehicle vehicle = c.Data.Vehicle(c.QInt("id"));
            return vehicle == null ? Wire.Fail("Error_vehicle_not_found") : Wire.Ok(vehicle.Targa);
        }

        private static IResult VehiclesOfCategories(Call c)
        {
            var categories = (c.Q("categorie") ?? "").Split(new[] { '-', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
            var partners = CompanyEndpoints.Partners(c.Data, c.UserCompany ?? new Company()).Select(x => x.IDAzienda).ToHashSet();
            var list = c.Data.Vehicles.Where(v => !v.Eliminato && partners.Contains(v.ID_Azienda))
                .Where(v => categories.Count == 0 || categories.Contains(v.Categoria, StringComparer.OrdinalIgnoreCase))
                .Select(v => (v.IDMezzo, $"{v.Describe()} ({c.Data.Company(v.ID_Azienda)?.Nome})"));
            return DropDown(list);
        }

        #endregion

        #region A driver's trips

        private static IResult DriverTrips(Call c, bool done)
        {
            Driver driver = c.Data.Driver(c.QInt("idAutista"));
            if (!MayActFor(c, driver))
            {
                return Wire.Json(new JArray());
            }
            var list = c.Data.Trips.Where(t => !t.Eliminato && !t.Annullato && t.ID_Autista == driver.IDAutista && t.Concluso == done);
            list = done ? list.OrderByDescending(t => t.Data) : list.OrderBy(t => t.Data);
            return Wire.Json(new JArray(list.Select(t => TripEndpoints.TripJson(c.Data, t))));
        }

        private static IResult VehicleHistory(Call c)
        {
            Driver driver = c.Data.Driver(c.BInt("IDAutista"));
            if (!MayActFor(c, driver))
            {
                return Wire.Json(new JArray());
            }
            var vehicles = c.Data.Vehicles.Where(v => v.ID_Autista == driver.IDAutista && !v.Eliminato).Select(v => v.IDMezzo).ToHashSet();
            var list = c.Data.Trips.Where(t => !t.Eliminato && !t.Annullato && t.Concluso)
                .Where(t => vehicles.Count > 0 ? t.ID_Mezzo != null && vehicles.Contains(t.ID_Mezzo.Value) : t.ID_Autista == driver.IDAutista)
                .OrderByDescending(t => t.Data);
            return Wire.Json(new JArray(list.Select(t => TripEndpoints.TripJson(c.Data, t))));
        }

        /// <summary>Moves a trip to a status: what each status means is set on the trip's flags,
        /// when the trip is in a state that allows it. Answers "true" or "false".</summary>
        private static IResult UpdateStatus(Call c)
        {
            Trip trip = c.Data.Trip(c.BInt("IDViaggio"));
            int? code = c.BInt("Status");
            if (trip == null || code == null || !Enum.IsDefined(typeof(Status), code.Value))
            {
                return Wire.Text("false");
            }
            bool isAdmin = c.User.IsAdmin && (c.User.IdAzienda == trip.ID_Azienda);
            bool isDriver = c.User.IdAutista != null && trip.ID_Autista == c.User.IdAutista;
            if (!isAdmin && !isDriver)
            {
                return Wire.Text("false");
            }
            Trip before = JsonConvert.DeserializeObject<Trip>(JsonConvert.SerializeObject(trip, Wire.Settings), Wire.Settings);
            bool done = Move(trip, (Status)code.Value, isAdmin);
            if (!done)
            {
                return Wire.Text("false");
            }
            TripEndpoints.AfterChange(c.Data, before, trip);
            return Wire.Text("true");
        }

        private static bool Move(Trip trip, Status status, bool isAdmin)
        {
            if (trip.Annullato || trip.Eliminato)
            {
                return false;
            }
            bool hasDriver = (trip.ID_Autista != null && trip.ID_Autista != 0) || !string.IsNullOrWhiteSpace(trip.AutistaOccasionale);
            DateTime now = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
            switch (status)
            {
                case Status.Inserito:
                case Status.Prenotato:
                    if (trip.Concluso || trip.InCorso)
                    {
                        return false;
                    }
                    trip.Prenotato = true;
                    return true;
                case Status.Assegnato:
                    return hasDriver && !string.IsNullOrEmpty(trip.Mezzo) && !trip.Concluso;
                case Status.Notificato:
                    if (!hasDriver || trip.Concluso)
                    {
                        return false;
                    }
                    trip.notifica = true;
                    return true;
                case Status.Confermato:
                    if (!hasDriver || trip.Concluso || trip.InCorso)
                    {
                        return false;
                    }
                    trip.notifica = true;
                    trip.ViaggioConfermatoAutista = true;
                    return true;
                case Status.InCorso:
                    if (!hasDriver || trip.Concluso)
                    {
                        return false;
                    }
                    trip.notifica = true;
                    trip.ViaggioConfermatoAutista = true;
                    trip.InCorso = true;
                    trip.PickupTime ??= now;
                    return true;
                case Status.Terminato:
                    if (trip.Concluso)
                    {
                        // Ended already: the report saved again keeps it so.
                        return hasDriver;
                    }
                    if (!hasDriver || !(trip.InCorso || trip.ViaggioConfermatoAutista))
                    {
                        return false;
                    }
                    trip.Concluso = true;
                    trip.InCorso = false;
                    trip.dtfine = now > trip.Data ? now : trip.dtfine;
                    return true;
                case Status.ProntoDaFatturare:
                    if (!trip.Concluso)
                    {
                        return false;
                    }
                    trip.ProntoFattura = true;
                    return true;
                case Status.Fatturato:
                    if (!trip.Concluso || !isAdmin)
                    {
                        return false;
                    }
                    trip.Fatturato = true;
                    return true;
                case Status.InFattura:
                    if (!trip.Concluso || !isAdmin)
                    {
                        return false;
                    }
                    trip.InFattura = true;
                    return true;
                case Status.Annullato:
                    if (!isAdmin || trip.InCorso || trip.Concluso)
                    {
                        return false;
                    }
                    trip.Annullato = true;
                    trip.notifica = false;
                    return true;
                case Status.Eliminato:
                    if (!isAdmin || trip.InCorso || trip.Concluso)
                    {
                        return false;
                    }
                    trip.Eliminato = true;
                    return true;
                default:
                    // Sharing states are changed by the marketplace's own calls.
                    return false;
            }
        }

        private static IResult NotifyAssignment(Call c)
        {
            Trip trip = c.Data.Trip(c.BInt("IDViaggio"));
            Driver driver = c.Data.Driver(c.BInt("IDAutista"));
            Vehicle vehicle = c.Data.Vehicle(c.BInt("IDMezzo"));
            if (trip == null || !c.User.IsAdmin || c.User.IdAzienda != trip.ID_Azienda || driver?.ID_Azienda != trip.ID_Azienda || (vehicle != null && vehicle.ID_Azienda != trip.ID_Azienda))
            {
                return Wire.Json(new JObject { ["ret"] = "Error", ["error"] = "Viaggio, autista o mezzo non trovato" });
            }
            Trip before = JsonConvert.DeserializeObject<Trip>(JsonConvert.SerializeObject(trip, Wire.Settings), Wire.Settings);
            if (trip.ID_Autista != driver.IDAutista)
            {
                trip.ViaggioConfermatoAutista = false;
            }
            trip.ID_Autista = driver.IDAutista;
            trip.ID_Mezzo = vehicle?.IDMezzo ?? trip.ID_Mezzo;
            trip.notifica = true;
            c.Data.Complete(trip);
            TripEndpoints.AfterChange(c.Data, before, trip);
            return Wire.Json(new JObject { ["ret"] = "Ok", ["error"] = "" });
        }

        #endregion

        #region The working day

        private static Driver DriverOf(Call c, Presence p)
        {
            Driver driver = c.Data.Driver(p.ID_Autista);
            return MayActFor(c, driver) ? driver : null;
        }

        private static JObject PresenceJson(StandInData d, Presence p)
        {
            p.Autista = d.Driver(p.ID_Autista)?.Intestazione ?? p.Autista;
            return JObject.FromObject(p, JsonSerializer.Create(Wire.Settings));
        }

        private static IResult Presences(Call c, Func<Presence, bool> filter, int? idAutista)
        {
            if (idAutista != null && !MayActFor(c, c.Data.Driver(idAutista)))
            {
                return Wire.Json(new JArray());
            }
            var list = c.Data.Presences.Where(p => !p.Eliminato).Where(filter).OrderByDescending(p => p.DataInizio);
            return Wire.Json(new JArray(list.Select(p => PresenceJson(c.Data, p))));
        }

        private static IResult PagedPresences(Call c, Func<Presence, bool> filter, int? idAutista)
        {
            if (idAutista != null && !MayActFor(c, c.Data.Driver(idAutista)))
            {
                return Wire.Json(new JArray());
            }
            int size = c.BInt("PageSize") ?? 0, index = c.BInt("PageIndex") ?? 0;
            var list = c.Data.Presences.Where(p => !p.Eliminato).Where(filter).OrderByDescending(p => p.DataInizio).AsEnumerable();
            if (size > 0)
            {
                list = list.Skip(index * size).Take(size);
            }
            return Wire.Json(new JArray(list.Select(p => PresenceJson(c.Data, p))));
        }

        /// <summary>Starts a working day (IDRilevazione 0) or ends the one given.</summary>
        private static IResult InsertPresence(Call c)
        {
            JObject Error(string text) => new JObject { ["ret"] = "Error", ["error"] = text };
            Driver driver = c.Data.Driver(c.BInt("IDAutista"));
            if (!MayActFor(c, driver))
            {
                return Wire.Json(Error("Autista non trovato"));
            }
            int id = c.BInt("IDRilevazione") ?? 0;
            DateTime now = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
            if (id == 0)
            {
                if (c.Data.Presences.Any(p => p.ID_Autista == driver.IDAutista && p.DataFine == null && !p.Eliminato))
                {
                    return Wire.Json(Error("La giornata è già iniziata"));
                }
                DateTime start = Wire.Date(c.B("DataInizio")) is DateTime d && d.Year > 2000 ? d : now;
                var presence = new Presence
                {
                    IDRilevazione = c.Data.NextId(c.Data.Presences, p => p.IDRilevazione),
                    ID_Autista = driver.IDAutista,
                    Autista = driver.Intestazione,
                    DataInizio = start,
                    Note = c.BStr("Note"),
                };
                c.Data.Presences.Add(presence);
                return Wire.Json(new JObject { ["ret"] = "Ok", ["IDRilevazione"] = presence.IDRilevazione });
            }
            Presence open = c.Data.Presences.FirstOrDefault(p => p.IDRilevazione == id && p.ID_Autista == driver.IDAutista && !p.Eliminato);
            if (open == null)
            {
                return Wire.Json(Error("Giornata non trovata"));
            }
            if (open.DataFine != null)
            {
                return Wire.Json(Error("La giornata è già finita"));
            }
            DateTime end = Wire.Date(c.B("DataFine")) is DateTime e && e.Year > 2000 ? e : now;
            open.DataFine = end < open.DataInizio ? open.DataInizio : end;
            string note = c.BStr("Note");
            if (!string.IsNullOrWhiteSpace(note))
            {
                open.Note = note;
            }
            return Wire.Json(new JObject { ["ret"] = "Ok", ["IDRilevazione"] = open.IDRilevazione });
        }

        private static IResult CheckPresence(Call c, Action<Presence> mark)
        {
            Presence presence = c.Data.Presences.FirstOrDefault(p => p.IDRilevazione == c.BInt("IDRilevazione") && !p.Eliminato);
            if (presence == null || !c.User.IsAdmin || c.Data.Driver(presence.ID_Autista)?.ID_Azienda != c.User.IdAzienda)
            {
                return Wire.Json(new JObject { ["ret"] = "Error", ["error"] = "Rilevazione non trovata" });
            }
            mark(presence);
            return Wire.Json(new JObject { ["ret"] = "Ok" });
        }

        private static IResult SavePresence(Call c, bool insert)
        {
            Driver driver = c.Data.Driver(c.BInt("ID_Autista"));
            if (!MayActFor(c, driver))
            {
                return Wire.Json(new JObject { ["ret"] = "Error", ["error"] = "Autista non trovato" });
            }
            Presence presence = insert ? new Presence { IDRilevazione = c.Data.NextId(c.Data.Presences, p => p.IDRilevazione) }
                : c.Data.Presences.FirstOrDefault(p => p.IDRilevazione == c.BInt("IDRilevazione") && !p.Eliminato);
            if (presence == null)
            {
                return Wire.Json(new JObject { ["ret"] = "Error", ["error"] = "Rilevazione non trovata" });
            }
            int keep = presence.IDRilevazione;
            var values = new[] { "DataInizio", "DataFine", "Note", "Eliminato" }.Select(k => new KeyValuePair<string, JToken>(k, c.B(k))).Where(p => p.Value != null);
            Wire.Apply(presence, values);
            presence.IDRilevazione = keep;
            presence.ID_Autista = driver.IDAutista;
            presence.Autista = driver.Intestazione;
            if (insert)
            {
                c.Data.Presences.Add(presence);
            }
            return Wire.Json(new JObject { ["ret"] = "Ok", ["IDRilevazione"] = presence.IDRilevazione });
        }

        #endregion

        #region Positions

        private static IResult AddPosition(Call c, int? idAzienda)
        {
            if (idAzienda == null || c.Data.Company(idAzienda) == null)
            {
                return Wire.Fail("AziendaNonTrovata");
            }
            int? idViaggio = c.BInt("IdViaggio");
            if (idViaggio != null && c.Data.Trip(idViaggio) == null)
            {
                return Wire.Fail("Viaggio non trovato");
            }
            var position = new Position
            {
                UserId = c.User.Id,
                IdAutista = c.User.IdAutista,
                IdAzienda = idAzienda.Value,
                IdViaggio = idViaggio,
                Lat = Wire.Dbl(c.BStr("Lat")),
                Lng = Wire.Dbl(c.BStr("Lng")),
                Alt = c.BStr("Alt"),
                Vel = c.BStr("Vel"),
                UTC = Wire.Date(c.B("UTC")) ?? DateTime.Now,
                OldStatoViaggio = c.BStr("OldStatoViaggio"),
                NewStatoViaggio = c.BStr("NewStatoViaggio"),
            };
            c.Data.Positions.Add(position);
            return Wire.Ok(c.Data.Positions.Count);
        }

        #endregion

        #region Refuels

        private static JObject RefuelJson(StandInData d, Refuel r)
        {
            r.MezzoCompleto = d.Vehicle(r.ID_Auto)?.Describe() ?? r.MezzoCompleto;
            r.Autista ??= d.Driver(r.IdAutista)?.Intestazione;
            return JObject.FromObject(r, JsonSerializer.Create(Wire.Settings));
        }

        private static IResult Refuels(Call c)
        {
            // A driver (also one who is an admin) sees his own refuels; an admin who is not a
            // driver sees the company's.
            var list = c.Data.Refuels.Where(r => !r.Eliminato)
                .Where(r => c.User.IdAutista != null ? r.IdAutista == c.User.IdAutista : c.User.IsAdmin && r.ID_Azienda == c.User.IdAzienda)
                .OrderByDescending(r => r.Data).AsEnumerable();
            int size = c.BInt("PageSize") ?? 0, index = c.BInt("PageIndex") ?? 0;
            if (size > 0)
            {
                list = list.Skip(index * size).Take(size);
            }
            return Wire.Json(new JArray(list.Select(r => RefuelJson(c.Data, r))));
        }

        /// <summary>Stores a refuel of the driver's company vehicle. Answers its id, or "0".</summary>
        private static IResult SaveRefuel(Call c, bool insert)
        {
            Driver driver = c.UserDriver;
            Vehicle vehicle = c.Data.Vehicle(c.BInt("ID_Auto"));
            decimal? litres = Wire.Dec(c.B("Litri")), amount = Wire.Dec(c.B("Importo")), km = Wire.Dec(c.B("Km"));
            DateTime? when = Wire.Date(c.B("Data"));
            bool valid = vehicle != null && vehicle.ID_Azienda == c.User.IdAzienda && (driver != null || c.User.IsAdmin)
                && litres > 0 && amount > 0 && km >= 0 && when != null && when.Value.Year > 2000 && when <= DateTime.Now.AddHours(1);
            if (!valid)
            {
                return Wire.Text("0");
            }
            Refuel refuel;
            if (insert)
            {
                refuel = new Refuel { IDRifornimento = c.Data.NextId(c.Data.Refuels, r => r.IDRifornimento) };
                c.Data.Refuels.Add(refuel);
            }
            else
            {
                refuel = c.Data.Refuels.FirstOrDefault(r => r.IDRifornimento == c.BInt("IDRifornimento") && !r.Eliminato
                    && (r.IdAutista == c.User.IdAutista || (c.User.IsAdmin && r.ID_Azienda == c.User.IdAzienda)));
                if (refuel == null)
                {
                    return Wire.Text("0");
                }
            }
            refuel.ID_Azienda = vehicle.ID_Azienda;
            refuel.IdAutista ??= driver?.IDAutista;
            refuel.Autista = c.Data.Driver(refuel.IdAutista)?.Intestazione ?? c.BStr("Autista");
            refuel.Utente = c.User.Email;
            refuel.Data = when.Value;
            refuel.ID_Auto = vehicle.IDMezzo;
            refuel.Litri = litres;
            refuel.Importo = amount;
            refuel.Km = km.Value;
            refuel.ModalitaPagamento = c.BStr("ModalitaPagamento");
            refuel.Stazione = c.BStr("Stazione");
            refuel.Indirizzo = c.BStr("Indirizzo");
            refuel.Note = c.BStr("Note");
            refuel.MezzoCompleto = vehicle.Describe();
            if (km.Value > (vehicle.Km ?? 0))
            {
                vehicle.Km = km.Value;
            }
            return Wire.Text(insert ? refuel.IDRifornimento.ToString(CultureInfo.InvariantCulture) : "1");
        }

        #endregion
    }
}
