// Part of the back-end stand-in (stubs/Server): companies and partners. It serves the company a
// user chooses by its code (v2/aziende/search-limo, v2/aziende/features), its details
// (viaggi/aziendainfo, GetAzienda, GetAliquotaAzienda, viaggi/getapikeys), the companies it knows
// and works with (v2/aziende/list, v2/aziende/direct, GetAziendeDD, v2/partners/..., GetCollaboratori,
// v2/province/list), the company profile an admin keeps (v2/aziende/update, logo, AdE credentials,
// add-ons, notification switches) and the exchanged-services report with its PDF
// (v2/aziende/servizi-scambiati).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class CompanyEndpoints
    {
        public static void Map(WebApplication app, StandIn s)
        {
            Api.Map(app, s, "GET", "v2/aziende/search-limo", c => SearchByCode(c), auth: false);
            Api.Map(app, s, "GET", "v2/aziende/features", c => Features(c), auth: false);
            Api.Map(app, s, "GET", "viaggi/aziendainfo", c => Info(c), auth: false);
            Api.Map(app, s, "GET", "viaggi/getapikeys", c => ApiKeys(c));
            Api.MapWs(app, s, "GET", "GetAzienda", c => GetAzienda(c));
            Api.MapWs(app, s, "POST", "GetAliquotaAzienda", c => Aliquota(c));

            Api.Map(app, s, "GET", "v2/aziende/list", c => List(c));
            Api.Map(app, s, "GET", "v2/aziende/direct", c => Direct(c));
            Api.MapWs(app, s, "GET", "GetAziendeDD", c => AziendeDD(c));
            Api.Map(app, s, "POST", "v2/partners/gis", c => Gis(c, c.QInt("idazienda")));
            Api.MapWs(app, s, "POST", "GetCollaboratori", c => Gis(c, c.User.IdAzienda));
            Api.Map(app, s, "GET", "v2/partners/groups", c => Groups(c));
            Api.Map(app, s, "GET", "v2/partners/groups/aziende", c => GroupMembers(c));
            Api.Map(app, s, "POST", "v2/partners/groups/update", c => UpdateGroup(c));
            Api.Map(app, s, "GET", "v2/province/list", c => Provinces(c));
            Api.MapWs(app, s, "POST", "GetProvinceDD", c => ProvincesDD(c));

            Api.Map(app, s, "POST", "v2/aziende/update", c => Update(c));
            Api.Map(app, s, "POST", "v2/aziende/logo", c => Logo(c));
            Api.Map(app, s, "GET", "v2/aziende/ade-credentials", c => GetAde(c));
            Api.Map(app, s, "POST", "v2/aziende/ade-credentials/update", c => UpdateAde(c));
            Api.Map(app, s, "GET", "v2/aziende/addons", c => GetAddons(c));
            Api.Map(app, s, "POST", "v2/aziende/addons/update", c => UpdateAddons(c));
            Api.Map(app, s, "GET", "v2/aziende/notifiche/email", c => Switch(c, x => x.NotificheEmail));
            Api.Map(app, s, "POST", "v2/aziende/notifiche/email/switch", c => Toggle(c, x => x.NotificheEmail = !x.NotificheEmail, x => x.NotificheEmail));
            Api.Map(app, s, "GET", "v2/aziende/notifiche/push", c => Switch(c, x => x.NotifichePush));
            Api.Map(app, s, "POST", "v2/aziende/notifiche/push/switch", c => Toggle(c, x => x.NotifichePush = !x.NotifichePush, x => x.NotifichePush));

            Api.Map(app, s, "GET", "v2/aziende/servizi-scambiati", c => Exchanged(c));
            Api.Map(app, s, "GET", "v2/aziende/servizi-scambiati/pdf", c => ExchangedPdf(c));
        }

        #region Projections

        /// <summary>A company as the app's RalneTra Azienda.</summary>
        internal static JObject Azienda(StandIn s, Company x) => new JObject
        {
            ["IDAzienda"] = x.IDAzienda,
            ["Nome"] = x.Nome,
            ["Citta"] = x.Citta,
            ["Indirizzo"] = x.Indirizzo,
            ["Telefono"] = x.Telefono,
            ["Cellulare"] = x.Cellulare,
            ["Email"] = x.Email,
            ["PIva"] = x.PIva,
            ["CFiscale"] = x.CFiscale,
            ["Logo"] = s.Url(x.Logo),
            ["Web"] = x.Web,
            ["Eliminato"] = x.Eliminato,
            ["Firma"] = x.Firma,
            ["Codice"] = x.Codice,
            ["Civico"] = x.Civico,
            ["Nazione"] = x.Nazione,
            ["NomeCommerciale"] = x.NomeCommerciale,
            ["Premium"] = x.Premium,
            ["DelayPercentage"] = x.DelayPercentage,
            ["Certified"] = x.Certified,
            ["VideoPitch"] = x.VideoPitch,
        };

        /// <summary>A company as the app's AziendaModel (lists and pickers).</summary>
        internal static JObject AziendaModel(StandIn s, Company x) => new JObject
        {
            ["IDAzienda"] = x.IDAzienda,
            ["Nome"] = x.Nome,
            ["Citta"] = x.Citta,
            ["Indirizzo"] = $"{x.Indirizzo} {x.Civico}".Trim(),
            ["Telefono"] = x.Telefono,
            ["Cellulare"] = x.Cellulare,
            ["Email"] = x.Email,
            ["PIva"] = x.PIva,
            ["CFiscale"] = x.CFiscale,
            ["Logo"] = s.Url(x.Logo),
            ["Web"] = x.Web,
            ["Eliminato"] = x.Eliminato,
            ["Selezionato"] = false,
        };

        /// <summary>A company as the app's MasterInfo (the company chosen by its code).</summary>
        internal static JObject MasterInfo(StandIn s, Company x) => new JObject
        {
            ["Id"] = x.IDAzienda,
            ["RagioneSociale"] = x.Nome,
            ["PartitaIva"] = x.PIva,
            ["Logo"] = s.Url(x.Logo),
            ["PrezzoTotaleSlaves"] = x.PrezzoTotaleSlaves,
        };

        /// <summary>The company of the query's idazienda when the signed-in user is its admin.</summary>
        private static Company Administered(Call c, int? id)
        {
            Company company = c.Data.Company(id);
            return company != null && c.User.IsAdmin && c.User.IdAzienda == company.IDAzienda ? company : null;
        }

        /// <summary>The companies a company works with: its direct partners and its partner groups.</summary>
        internal static IEnumerable<Company> Partners(StandInData d, Company company)
        {
            var excluded = d.PartnerGroups.Where(g => g.IdAzienda == company.IDAzienda && string.Equals(g.GroupType, "b", StringComparison.OrdinalIgnoreCase)).SelectMany(g => g.Members).ToHashSet();
            var ids = company.DirectPartners
                .Concat(d.PartnerGroups.Where(g => g.IdAzienda == company.IDAzienda && !string.Equals(g.GroupType, "b", StringComparison.OrdinalIgnoreCase)).SelectMany(g => g.Members))
                .Where(id => id != company.IDAzienda && !excluded.Contains(id)).Distinct();
            return ids.Select(id => d.Company(id)).Where(x => x != null && !x.Eliminato);
        }

        #endregion

        #region The company chosen by its code

        /// <summary>The company with that code, else with that VAT number, else with that name.</summary>
        internal static Company Find(StandInData d, string text)
        {
            text = text?.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            string digits = StandInData.Digits(text);
            return d.CompanyByCode(text)
                ?? d.Companies.FirstOrDefault(x => !x.Eliminato && digits.Length >= 11 && StandInData.Digits(x.PIva) == digits)
                ?? d.Companies.FirstOrDefault(x => !x.Eliminato && (string.Equals(x.Nome, text, StringComparison.OrdinalIgnoreCase) || string.Equals(x.NomeCommerciale, text, StringComparison.OrdinalIgnoreCase)));
        }

        private static IResult SearchByCode(Call c)
        {
            Company company = Find(c.Data, c.Q("ragsocorpiva"));
            return company == null || company.Eliminato ? Wire.Fail("AziendaNonTrovata", new JArray()) : Wire.Ok(new JArray(MasterInfo(c.Server, company)));
        }

        private static IResult Features(Call c)
        {
            Company company = Find(c.Data, c.Q("ragsocorpiva"));
            if (company == null)
            {
                return Wire.Fail("AziendaNonTrovata");
            }
            var features = new JObject();
            foreach (string name in new[] { "Tour", "CarRental", "CarPooling" })
            {
                features[name] = company.Features.TryGetValue(name, out bool on) && on;
            }
            return Wire.Ok(features);
        }

        private static IResult Info(Call c)
        {
            Company company = c.Data.Company(c.QInt("idazienda"));
            return company == null ? Wire.Fail("AziendaNonTrovata") : Wire.Ok(Azienda(c.Server, company));
        }

        private static IResult ApiKeys(Call c)
        {
            Company company = c.Data.Company(c.QInt("idazienda"));
            return company == null ? Wire.Fail("AziendaNonTrovata") : Wire.Ok(string.Join("|", company.ApiKeys));
        }

        private static IResult GetAzienda(Call c)
        {
            Company company = c.Data.Company(c.QInt("id"));
            return company == null ? Wire.NotFound("Azienda non trovata") : Wire.Json(Azienda(c.Server, company));
        }

        private static IResult Aliquota(Call c)
        {
            Company company = c.Data.Company(c.BInt("IDAzienda"));
            if (company == null)
            {
                return Wire.NotFound("Azienda non trovata");
            }
            decimal asked = Wire.Dec(c.BStr("Aliquota")) ?? company.AliquotaIva;
            decimal rate = company.AliquotaIva;
            return Wire.Json(new JObject
            {
                ["IDAliquota"] = (int)rate,
                ["Aliquota"] = rate.ToString("0.##", CultureInfo.InvariantCulture),
                ["Descrizione"] = $"IVA {rate.ToString("0.##", CultureInfo.InvariantCulture)}%",
                ["Richiesta"] = asked.ToString("0.00", CultureInfo.InvariantCulture),
                ["Uguale"] = asked == rate,
            });
        }

        #endregion

        #region Companies known and partners

        private static IResult List(Call c)
        {
            Company own = c.Data.Company(c.QInt("idazienda") ?? c.User.IdAzienda);
            if (own == null)
            {
                return Wire.Fail("AziendaNonTrovata");
            }
            // Every company, own first: trips of the company and of its partners are named from it.
            var list = c.Data.Companies.Where(x => !x.Eliminato).OrderBy(x => x.IDAzienda == own.IDAzienda ? 0 : 1).ThenBy(x => x.Nome)
                .Select(x => AziendaModel(c.Server, x));
            return Wire.Ok(new JArray(list));
        }

        private static IResult Direct(Call c)
        {
            Company own = c.Data.Company(c.QInt("idazienda"));
            if (own == null)
            {
                return Wire.Fail("AziendaNonTrovata");
            }
            var list = own.DirectPartners.Select(id => c.Data.Company(id)).Where(x => x != null && !x.Eliminato).Select(x => AziendaModel(c.Server, x));
            return Wire.Ok(new JArray(list));
        }

        private static IResult AziendeDD(Call c)
        {
            Company own = c.UserCompany;
            var list = own == null ? Enumerable.Empty<Company>() : Partners(c.Data, own);
            return Wire.Json(new JArray(list.Select(x => new JObject { ["ID"] = x.IDAzienda.ToString(), ["Desc"] = x.Nome })));
        }

        /// <summary>Partner companies for sharing a trip, filtered by vehicle categories and provinces.</summary>
        private static IResult Gis(Call c, int? idAzienda)
        {
            Company own = c.Data.Company(idAzienda);
            if (own == null)
            {
                return Wire.Fail("AziendaNonTrovata");
            }
            var categories = (c.B("Categorie") as JArray)?.Select(Wire.Str).Where(x => !string.IsNullOrWhiteSpace(x)).ToList() ?? new List<string>();
            var provinces = (c.B("Province") as JArray)?.Select(Wire.Str).Where(x => !string.IsNullOrWhiteSpace(x)).ToList() ?? new List<string>();
            var excluded = c.Data.PartnerGroups.Where(g => g.IdAzienda == own.IDAzienda && string.Equals(g.GroupType, "b", StringComparison.OrdinalIgnoreCase)).SelectMany(g => g.Members).ToHashSet();
            var companies = c.Data.Companies.Where(x => !x.Eliminato && x.IDAzienda != own.IDAzienda && !excluded.Contains(x.IDAzienda))
                .Where(x => categories.Count == 0 || c.Data.Vehicles.Any(v => v.ID_Azienda == x.IDAzienda && !v.Eliminato && categories.Contains(v.Categoria, StringComparer.OrdinalIgnoreCase)))
                .Where(x => provinces.Count == 0 || provinces.Contains(x.Provincia, StringComparer.OrdinalIgnoreCase)
                    || c.Data.Areas.Any(a => a.IdAzienda == x.IDAzienda && provinces.Any(p => InProvince(c.Data, a, p))));
            var drivers = c.Data.Drivers.Where(d => d.ID_Azienda == own.IDAzienda && d.IsCollaboratore == true && !d.Eliminato)
                .Where(d => categories.Count == 0 || categories.Contains(d.Categoria, StringComparer.OrdinalIgnoreCase));
            var result = new JObject
            {
                ["Aziende"] = new JArray(companies.Select(x => new JObject
                {
                    ["idAzienda"] = x.IDAzienda,
                    ["nome"] = x.Nome,
                    ["cellulare"] = x.Cellulare,
                    ["telefono"] = x.Telefono,
                    ["email"] = x.Email,
                    ["pIva"] = x.PIva,
                    ["citta"] = x.Citta,
                    ["provincia"] = x.Provincia,
                    ["premium"] = x.Premium,
                })),
                ["Padroncini"] = new JArray(drivers.Select(d => new JObject
                {
                    ["idAutista"] = d.IDAutista,
                    ["nome"] = d.Intestazione,
                    ["cellulare"] = d.Cellulare,
                    ["email"] = d.Email,
                    ["categoria"] = d.Categoria,
                    ["voto"] = d.Voto,
                })),
            };
            return c.Http.Request.Path.Value.EndsWith("GetCollaboratori", StringComparison.OrdinalIgnoreCase) ? Wire.Json(result) : Wire.Ok(result);
        }

        /// <summary>Whether an area lies in a province: a known place of that province is inside it.</summary>
        private static bool InProvince(StandInData d, Area area, string province) =>
            d.Places.Any(p => string.Equals(p.Province, province, StringComparison.OrdinalIgnoreCase) && Geo.Km(area.Lat, area.Lng, p.Lat, p.Lng) <= area.RadiusKm);

        private static JObject Group(PartnerGroup g) => new JObject
        {
            ["Id"] = g.Id,
            ["Name"] = g.Name,
            ["GroupType"] = g.GroupType,
            ["AllowMarketplaceEmail"] = g.AllowMarketplaceEmail,
            ["AllowMarketplacePush"] = g.AllowMarketplacePush,
        };

        private static IResult Groups(Call c)
        {
            int? company = c.QInt("idazienda");
            if (c.Data.Company(company) == null)
            {
                return Wire.Fail("AziendaNonTrovata");
            }
            return Wire.Ok(new JArray(c.Data.PartnerGroups.Where(g => g.IdAzienda == company).Select(Group)));
        }

        private static IResult GroupMembers(Call c)
        {
            PartnerGroup group = c.Data.PartnerGroups.FirstOrDefault(g => g.Id == c.QInt("idgruppo") && g.IdAzienda == c.QInt("idazienda"));
            if (group == null)
            {
                return Wire.Fail("Error_group_not_found");
            }
            var members = group.Members.Select(id => c.Data.Company(id)).Where(x => x != null && !x.Eliminato).Select(x => AziendaModel(c.Server, x));
            return Wire.Ok(new JArray(members));
        }

        private static IResult UpdateGroup(Call c)
        {
            Company company = Administered(c, c.QInt("idazienda"));
            PartnerGroup group = c.Data.PartnerGroups.FirstOrDefault(g => g.Id == c.BInt("Id") && g.IdAzienda == company?.IDAzienda);
            if (group == null)
            {
                return Wire.Fail("Error_group_not_found");
            }
            group.AllowMarketplaceEmail = Wire.Bool(c.B("AllowMarketplaceEmail")) ?? group.AllowMarketplaceEmail;
            group.AllowMarketplacePush = Wire.Bool(c.B("AllowMarketplacePush")) ?? group.AllowMarketplacePush;
            if (!string.IsNullOrWhiteSpace(c.BStr("Name")))
            {
                group.Name = c.BStr("Name").Trim();
            }
            return Wire.Ok(Group(group));
        }

        private static IResult Provinces(Call c)
        {
            var all = c.Data.Provinces.Concat(c.Data.Companies.Where(x => !x.Eliminato).Select(x => x.Provincia))
                .Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.ToUpperInvariant()).Distinct().OrderBy(p => p);
            return Wire.Ok(new JArray(all.Select(p => new JObject { ["Provincia"] = p })));
        }

        private static IResult ProvincesDD(Call c)
        {
            string pattern = c.BStr("Pattern")?.Trim() ?? "";
            int count = c.BInt("nItems") ?? 0;
            var list = c.Data.Provinces.Where(p => pattern == "" || p.StartsWith(pattern, StringComparison.OrdinalIgnoreCase)).OrderBy(p => p).AsEnumerable();
            if (count > 0)
            {
                list = list.Take(count);
            }
            return Wire.Json(new JArray(list.Select(p => new JObject { ["ID"] = p, ["Desc"] = p })));
        }

        #endregion

        #region The company profile

        private static IResult Update(Call c)
        {
            Company company = Administered(c, c.QInt("idazienda"));
            if (company == null)
            {
                return Wire.Fail("Unauthorized");
            }
            string email = c.BStr("Email")?.Trim();
            if (!string.IsNullOrEmpty(email) && !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                return Wire.Fail("UserRegistrationErrorTextEmail");
            }
            string name = c.BStr("Nome");
            if (name != null && string.IsNullOrWhiteSpace(name))
            {
                return Wire.Fail("Error_company_name_missing");
            }
            var editable = new[] { "Nome", "NomeCommerciale", "Citta", "Indirizzo", "Civico", "Nazione", "Telefono", "Cellulare", "Email", "PIva", "CFiscale", "Web", "Firma", "VideoPitch" };
            var values = editable.Select(k => new KeyValuePair<string, JToken>(k, c.B(k))).Where(p => p.Value != null && p.Value.Type != JTokenType.Null);
            Wire.Apply(company, values);
            string logo = c.BStr("Logo");
            if (!string.IsNullOrWhiteSpace(logo) && !logo.StartsWith(c.Server.BaseUrl ?? "\0", StringComparison.OrdinalIgnoreCase))
            {
                company.Logo = logo;
            }
            return Wire.Ok(Azienda(c.Server, company));
        }

        private static IResult Logo(Call c)
        {
            Company company = Administered(c, c.QInt("idazienda"));
            if (company == null)
            {
                return Wire.Fail("Unauthorized");
            }
            if (c.FileBytes == null || c.FileBytes.Length == 0)
            {
                return Wire.Fail("Error_logo_missing");
            }
            string extension = Path.GetExtension(c.File?.FileName ?? "").ToLowerInvariant();
            if (extension != ".png" && extension != ".gif" && extension != ".webp")
            {
                extension = ".jpg";
            }
            string name = $"{company.Codice.ToLowerInvariant()}_{DateTime.Now.Ticks}{extension}";
            c.Data.Files["loghi/" + name] = new StoredFile { Bytes = c.FileBytes, ContentType = c.File?.ContentType ?? "image/jpeg" };
            company.Logo = "public/loghi/" + name;
            return Wire.Ok(c.Server.Url(company.Logo));
        }

        private static IResult GetAde(Call c)
        {
            Company company = Administered(c, c.QInt("idazienda"));
            if (company == null)
            {
                return Wire.Fail("Unauthorized");
            }
            if (company.Ade == null)
            {
                return Wire.Fail("Error_ade_not_set");
            }
            return Wire.Ok(new JObject
            {
                ["IdAzienda"] = company.IDAzienda,
                ["AeUser"] = company.Ade.AeUser,
                ["AePassword"] = company.Ade.AePassword,
                ["AePin"] = company.Ade.AePin,
            });
        }

        private static IResult UpdateAde(Call c)
        {
            Company company = Administered(c, c.QInt("idazienda"));
            if (company == null)
            {
                return Wire.Fail("Unauthorized");
            }
            string user = c.BStr("AeUser")?.Trim(), password = c.BStr("AePassword"), pin = c.BStr("AePin")?.Trim();
            if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(password) || string.IsNullOrWhiteSpace(pin))
            {
                return Wire.Fail("ActivateBillyErrorMessageText");
            }
            company.Ade = new AdeCredentials { AeUser = user, AePassword = password, AePin = pin };
            return Wire.Ok("true");
        }

        private static JObject Addons(Company company) => new JObject
        {
            ["Id"] = company.IDAzienda,
            ["Id_Azienda"] = company.IDAzienda,
            ["Billy"] = company.Billy,
        };

        private static IResult GetAddons(Call c)
        {
            Company company = c.Data.Company(c.QInt("idazienda"));
            if (company == null || c.User.IdAzienda != company.IDAzienda)
            {
                return Wire.Fail("AziendaNonTrovata");
            }
            return Wire.Ok(Addons(company));
        }

        private static IResult UpdateAddons(Call c)
        {
            Company company = Administered(c, c.QInt("idazienda"));
            if (company == null)
            {
                return Wire.Fail("Unauthorized");
            }
            bool? billy = Wire.Bool(c.B("Billy"));
            if (billy == null)
            {
                return Wire.Fail("Error_addons_missing");
            }
            company.Billy = billy.Value;
            return Wire.Ok(Addons(company));
        }

        private static IResult Switch(Call c, Func<Company, bool> value)
        {
            Company company = c.Data.Company(c.QInt("idazienda"));
            if (company == null || c.User.IdAzienda != company.IDAzienda)
            {
                return Wire.Fail("AziendaNonTrovata");
            }
            return Wire.Ok(value(company));
        }

        private static IResult Toggle(Call c, Action<Company> toggle, Func<Company, bool> value)
        {
            Company company = Administered(c, c.QInt("idazienda"));
            if (company == null)
            {
                return Wire.Fail("Unauthorized");
            }
            toggle(company);
            return Wire.Ok(value(company));
        }

        #endregion

        #region Exchanged services

        /// <summary>The trips a company gave to or received from partners between two days.</summary>
        internal static IEnumerable<Trip> ExchangedTrips(StandInData d, int company, DateTime from, DateTime to, int? partner = null) =>
            d.Trips.Where(t => !t.Eliminato && t.ID_Azienda == company && t.ID_Collaboratore != null && (t.Trasferito || t.Ricevuto))
                .Where(t => t.Data.Date >= from.Date && t.Data.Date <= to.Date)
                .Where(t => partner == null || t.ID_Collaboratore == partner)
                .OrderBy(t => t.Data);

        private static (DateTime from, DateTime to)? Range(Call c)
        {
            DateTime? from = c.QDate("datefrom"), to = c.QDate("dateto");
            if (from == null || to == null || from > to)
            {
                return null;
            }
            return (from.Value, to.Value);
        }

        private static IResult Exchanged(Call c)
        {
            Company company = c.Data.Company(c.QInt("idazienda"));
            var range = Range(c);
            if (company == null || range == null)
            {
                return Wire.Fail(company == null ? "AziendaNonTrovata" : "ErroreDateServiziScambiatiPageText");
            }
            var partners = ExchangedTrips(c.Data, company.IDAzienda, range.Value.from, range.Value.to)
                .Select(t => t.ID_Collaboratore.Value).Distinct().Select(id => c.Data.Company(id)).Where(x => x != null)
                .Select(x => AziendaModel(c.Server, x));
            return Wire.Ok(new JArray(partners));
        }

        private static IResult ExchangedPdf(Call c)
        {
            Company company = c.Data.Company(c.QInt("idazienda"));
            Company partner = c.Data.Company(c.QInt("idlimo"));
            var range = Range(c);
            if (company == null || partner == null || range == null)
            {
                return Wire.NotFound("Richiesta non valida");
            }
            var trips = ExchangedTrips(c.Data, company.IDAzienda, range.Value.from, range.Value.to, partner.IDAzienda).ToList();
            var lines = new List<string>
            {
                $"{company.Nome} - {partner.Nome}",
                $"Dal {range.Value.from:dd/MM/yyyy} al {range.Value.to:dd/MM/yyyy}",
                "",
            };
            decimal given = 0, received = 0;
            foreach (Trip t in trips)
            {
                string direction = t.Ricevuto ? "Ricevuto" : "Ceduto";
                decimal amount = t.Commissione ?? t.Importo ?? 0;
                if (t.Ricevuto) received += amount; else given += amount;
                lines.Add($"{t.Data:dd/MM/yyyy HH:mm}  n. {t.NumeroProgressivo}  {direction}  {t.Partenza} -> {t.Destinazione}  EUR {amount.ToString("0.00", CultureInfo.InvariantCulture)}");
            }
            if (trips.Count == 0)
            {
                lines.Add("Nessun servizio scambiato nel periodo.");
            }
            lines.Add("");
            lines.Add($"Servizi ceduti: EUR {given.ToString("0.00", CultureInfo.InvariantCulture)}   Servizi ricevuti: EUR {received.ToString("0.00", CultureInfo.InvariantCulture)}");
            byte[] pdf = Pdf.Make("Servizi scambiati", lines);
            return Wire.Attachment(c.Http, pdf, "application/pdf", $"ServiziScambiati_{partner.Codice}_{range.Value.from:yyyyMMdd}_{range.Value.to:yyyyMMdd}.pdf");
        }

        #endregion
    }
}
