// Part of the back-end stand-in (stubs/Server): the loyalty programmes (Flying Blue, MilleMiglia,
// Volare). It serves each programme's texts in the user's language (v2/loyalty/{programme}/settings),
// the customer's membership code (v2/loyalty/{programme}/code, which the customer's configuration then
// shows) and the points credited to it (v2/loyalty/{programme}/logs). Points are credited when a
// trip of a customer with a code ends: the programme's multiplier times the price with VAT.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class LoyaltyEndpoints
    {
        /// <summary>Each programme: the prefix of its settings' names, the configuration key of the
        /// customer's code, and the form of a valid code.</summary>
        private static readonly Dictionary<string, (string prefix, string codeKey, Regex pattern)> Programmes = new Dictionary<string, (string, string, Regex)>
        {
            ["flyingblue"] = ("FlyingBlue", "FlyingBlueCode", new Regex("^[0-9]{10}$")),
            ["millemiglia"] = ("MilleMiglia", "MilleMigliaCode", new Regex("^[A-Za-z0-9]{6,12}$")),
            ["volare"] = ("Volare", "VolareMembershipNumber", new Regex("^[0-9]{6,12}$")),
        };

        public static void Map(WebApplication app, StandIn s)
        {
            foreach (string programme in Programmes.Keys)
            {
                string p = programme;
                Api.Map(app, s, "GET", $"v2/loyalty/{p}/settings", c => Settings(c, p), auth: false);
                Api.Map(app, s, "POST", $"v2/loyalty/{p}/code", c => SaveCode(c, p));
                Api.Map(app, s, "GET", $"v2/loyalty/{p}/logs", c => Logs(c, p));
            }
        }

        private static LoyaltyText Texts(StandInData d, string programme, string language)
        {
            if (!d.LoyaltySettings.TryGetValue(programme, out var byLanguage) || byLanguage.Count == 0)
            {
                return null;
            }
            string lang = (language ?? "en").Trim().ToLowerInvariant();
            return byLanguage.TryGetValue(lang, out LoyaltyText t) ? t : byLanguage.TryGetValue("en", out t) ? t : byLanguage.Values.First();
        }

        private static IResult Settings(Call c, string programme)
        {
            LoyaltyText t = Texts(c.Data, programme, c.Q("language"));
            if (t == null)
            {
                return Wire.Fail("Error_programme_not_found");
            }
            string prefix = Programmes[programme].prefix;
            return Wire.Ok(new JObject
            {
                [prefix + "MarketingPageBigText"] = t.BigText,
                [prefix + "MarketingPageSmallText"] = t.SmallText,
                [prefix + "MarketingUrl"] = t.Url,
                [prefix + "Multiplier"] = t.Multiplier,
                [prefix + "UpdateCodePageSmallText"] = t.UpdateSmallText,
                [prefix + "ViaggioConfermatoPageSmallText"] = t.ConfirmedSmallText,
            });
        }

        /// <summary>Stores the customer's code for a programme. A customer earns with one programme at
        /// a time, so the codes of the others are dropped.</summary>
        private static IResult SaveCode(Call c, string programme)
        {
            Customer customer = c.Data.Customer(c.BInt("idcliente"));
            if (!SignInEndpoints.MayActFor(c, customer) || (c.BInt("idazienda") != null && customer.ID_Azienda != c.BInt("idazienda")))
            {
                return Wire.Fail("Error_customer_not_found");
            }
            var (prefix, codeKey, pattern) = Programmes[programme];
            string code = c.BStr("code")?.Trim().Replace(" ", "");
            if (string.IsNullOrEmpty(code) || !pattern.IsMatch(code))
            {
                return Wire.Fail($"ErrorInsert{prefix}Code");
            }
            foreach (var other in Programmes.Values)
            {
                customer.Config[other.codeKey] = "";
            }
            customer.Config[codeKey] = code.ToUpperInvariant();
            return Wire.Ok(code.ToUpperInvariant());
        }

        private static IResult Logs(Call c, string programme)
        {
            Customer customer = c.Data.Customer(int.TryParse(c.Q("idcliente"), out int id) ? id : (int?)null);
            if (!SignInEndpoints.MayActFor(c, customer))
            {
                return Wire.Fail("Error_customer_not_found");
            }
            string code = c.Q("code")?.Trim();
            var logs = c.Data.LoyaltyLogs.Where(l => l.Programme == programme && l.IdCliente == customer.IDCliente && string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(l => l.Data)
                .Select(l => new JObject
                {
                    ["PuntiAccreditati"] = l.Punti,
                    ["DataInvioText"] = l.Data.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                });
            return Wire.Ok(new JArray(logs));
        }

        /// <summary>Credits the points of an ended trip to its customer's programme, once.</summary>
        internal static void CreditPoints(StandInData d, Trip trip)
        {
            Customer customer = d.Customer(trip.ID_Cliente);
            if (customer == null || trip.Ricevuto || d.LoyaltyLogs.Any(l => l.IdViaggio == trip.IDViaggio))
            {
                return;
            }
            foreach (var pair in Programmes)
            {
                string code = customer.Config.TryGetValue(pair.Value.codeKey, out JToken value) ? Wire.Str(value) : null;
                if (string.IsNullOrWhiteSpace(code))
                {
                    continue;
                }
                int multiplier = Texts(d, pair.Key, "en")?.Multiplier ?? 1;
                decimal price = (trip.Importo ?? 0) * (1 + (trip.AliquotaIva ?? 10) / 100);
                d.LoyaltyLogs.Add(new LoyaltyLog
                {
                    Programme = pair.Key,
                    IdCliente = customer.IDCliente,
                    Code = code,
                    Punti = Math.Round(price * multiplier, 0),
                    Data = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified),
                    IdViaggio = trip.IDViaggio,
                });
                return;
            }
        }
    }
}
