// Part of the back-end stand-in (stubs/Server): what every endpoint group shares. Api maps a
// handler under its path (and the old web-service names under the three bases the app may use),
// reads the request before the handler runs, finds the signed-in user from the Bearer token and
// runs the handler while holding the data's lock. Wire writes the answers the way the app reads
// them: JSON with the app's names, the {success, message, payload} envelope with its payload as a
// JSON-encoded string, raw text, PDFs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>One request as a handler sees it.</summary>
    public sealed class Call
    {
        public HttpContext Http { get; init; }
        public StandIn Server { get; init; }
        public StandInData Data => Server.Data;
        /// <summary>The signed-in user (Bearer token, or a token in the body), or null.</summary>
        public User User { get; set; }
        public string Token { get; init; }
        public string RawBody { get; init; }
        /// <summary>The body parsed as JSON (a JSON text sent as a JSON string is parsed too), or null.</summary>
        public JToken Body { get; init; }
        public IFormFile File { get; init; }
        public byte[] FileBytes { get; init; }

        public string Q(string name) => Http.Request.Query.TryGetValue(name, out var v) ? v.ToString() : null;

        public int? QInt(string name) => int.TryParse(Q(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : (int?)null;

        public DateTime? QDate(string name) =>
            DateTime.TryParse(Q(name), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d : (DateTime?)null;

        /// <summary>A member of the body object, whatever the case of its name.</summary>
        public JToken B(string name) => (Body as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);

        public string BStr(string name) => Wire.Str(B(name));

        public int? BInt(string name) => Wire.Int(B(name));

        public T BodyAs<T>() where T : class
        {
            try
            {
                return Body?.ToObject<T>(JsonSerializer.Create(Wire.Settings));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public Company UserCompany => User == null ? null : Data.Company(User.IdAzienda);
        public Customer UserCustomer => User == null ? null : Data.Customer(User.IdCliente);
        public Driver UserDriver => User == null ? null : Data.Driver(User.IdAutista);
    }

    /// <summary>How handlers are put on paths.</summary>
    public static class Api
    {
        /// <summary>The bases under which the app's old web-service client may call a name: it keeps
        /// whichever base the previous call left, so each name is served under all three.</summary>
        public static readonly string[] WsBases = { "MelbetraWS/api/melbetra/", "CollaboraWS/api/collabora/", "" };

        public static void Map(WebApplication app, StandIn server, string verb, string path, Func<Call, IResult> handler, bool auth = true)
        {
            app.MapMethods("/" + path.TrimStart('/'), new[] { verb }, (Delegate)(async (HttpContext http) =>
            {
                Call call = await Read(http, server);
                lock (server.Data.Sync)
                {
                    call.User = Identify(server.Data, call);
                    if (auth && call.User == null)
                    {
                        return Wire.Unauthorized();
                    }
                    try
                    {
                        return handler(call);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine($"[server] {verb} /{path} failed: {e.GetBaseException().Message}");
                        return Wire.Json(new { success = false, message = "Something goes wrong", payload = (string)null }, 500);
                    }
                }
            }));
        }

        /// <summary>A name of the old web service, under its three possible bases.</summary>
        public static void MapWs(WebApplication app, StandIn server, string verb, string name, Func<Call, IResult> handler, bool auth = true)
        {
            foreach (string prefix in WsBases)
            {
                Map(app, server, verb, prefix + name, handler, auth);
            }
        }

        private static async Task<Call> Read(HttpContext http, StandIn server)
        {
            string token = null;
            string header = http.Request.Headers.Authorization.ToString();
            if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                token = header.Substring(7).Trim();
            }

            string raw = null;
            JToken body = null;
            IFormFile file = null;
            byte[] fileBytes = null;
            if (http.Request.HasFormContentType)
            {
                IFormCollection form = await http.Request.ReadFormAsync();
                file = form.Files.FirstOrDefault();
                if (file != null)
                {
                    using var memory = new MemoryStream();
                    await file.CopyToAsync(memory);
                    fileBytes = memory.ToArray();
                }
                var fields = new JObject();
                foreach (var field in form)
                {
                    fields[field.Key] = field.Value.ToString();
                }
                body = fields;
            }
            else if (http.Request.ContentLength != 0 && (http.Request.Method == "POST" || http.Request.Method == "PUT"))
            {
                using var reader = new StreamReader(http.Request.Body, Encoding.UTF8);
                raw = await reader.ReadToEndAsync();
                body = Wire.Parse(raw);
            }
            return new Call { Http = http, Server = server, Token = token, RawBody = raw, Body = body, File = file, FileBytes = fileBytes };
        }

        /// <summary>The user of the Bearer token; failing that, of the lrm token some bodies carry.</summary>
        private static User Identify(StandInData data, Call call)
        {
            if (call.Token != null && data.Sessions.TryGetValue(call.Token, out int id))
            {
                return data.User(id);
            }
            string bodyToken = call.BStr("token");
            if (!string.IsNullOrEmpty(bodyToken) && data.LrmTokens.TryGetValue(bodyToken, out int lrmId))
            {
                return data.User(lrmId);
            }
            return null;
        }
    }

    /// <summary>The shapes of the answers.</summary>
    public static class Wire
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Culture = CultureInfo.InvariantCulture,
            DateParseHandling = DateParseHandling.DateTime,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            NullValueHandling = NullValueHandling.Include,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            Error = (sender, e) => e.ErrorContext.Handled = true,
        };

        public static string Serialize(object value) => JsonConvert.SerializeObject(value, Settings);

        public static JToken ToToken(object value) => value == null ? JValue.CreateNull() : JToken.FromObject(value, JsonSerializer.Create(Settings));

        /// <summary>Parses a body. A JSON text sent as a JSON string is parsed again.</summary>
        public static JToken Parse(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return null;
            }
            try
            {
                // Dates stay text here, so that no text that only looks like a date changes; Date()
                // reads them where a date is meant.
                JToken token = JsonConvert.DeserializeObject<JToken>(raw, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None, Culture = CultureInfo.InvariantCulture });
                if (token?.Type == JTokenType.String)
                {
                    string inner = token.Value<string>().Trim();
                    if (inner.StartsWith("{") || inner.StartsWith("["))
                    {
                        return Parse(inner);
                    }
                }
                return token;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static IResult Json(object value, int status = 200) =>
            Results.Content(value is JToken t ? t.ToString(Formatting.None) : Serialize(value), "application/json; charset=utf-8", Encoding.UTF8, status);

        public static IResult Text(string text, int status = 200) => Results.Content(text, "text/plain; charset=utf-8", Encoding.UTF8, status);

        public static IResult Html(string html) => Results.Content(html, "text/html; charset=utf-8", Encoding.UTF8);

        /// <summary>The envelope {success, message, payload}. A payload that is not already text is
        /// sent as its JSON text, since the app reads payload.ToString() as JSON.</summary>
        public static IResult Envelope(bool success, string message, object payload, int status = 200)
        {
            string text = payload switch
            {
                null => null,
                string s => s,
                bool b => b ? "true" : "false",
                IFormattable f when payload is int || payload is long || payload is decimal || payload is double => f.ToString(null, CultureInfo.InvariantCulture),
                JToken j => j.ToString(Formatting.None),
                _ => Serialize(payload),
            };
            return Json(new JObject { ["success"] = success, ["message"] = message ?? "", ["payload"] = text }, status);
        }

        public static IResult Ok(object payload) => Envelope(true, "", payload);

        public static IResult Fail(string message, object payload = null) => Envelope(false, message, payload);

        public static IResult Unauthorized() => Envelope(false, "Unauthorized", null, 401);

        public static IResult NotFound(string message = "Not found") => Envelope(false, message, null, 404);

        /// <summary>Raw bytes with a plain "attachment; filename=..." header the app's parser reads.</summary>
        public static IResult Attachment(HttpContext http, byte[] bytes, string contentType, string fileName)
        {
            http.Response.Headers["Content-Disposition"] = $"attachment; filename={fileName}";
            return Results.Bytes(bytes, contentType);
        }

        #region Reading loose values

        public static string Str(JToken t) =>
            t == null || t.Type == JTokenType.Null ? null
            : t.Type == JTokenType.String ? t.Value<string>()
            : t.Type == JTokenType.Date ? t.Value<DateTime>().ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)
            : t is JValue v ? Convert.ToString(v.Value, CultureInfo.InvariantCulture)
            : t.ToString(Formatting.None);

        public static int? Int(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null)
            {
                return null;
            }
            if (t.Type == JTokenType.Integer || t.Type == JTokenType.Float)
            {
                return (int)t.Value<double>();
            }
            if (t.Type == JTokenType.Boolean)
            {
                return t.Value<bool>() ? 1 : 0;
            }
            return int.TryParse(t.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : (int?)null;
        }

        public static decimal? Dec(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null)
            {
                return null;
            }
            if (t.Type == JTokenType.Integer || t.Type == JTokenType.Float)
            {
                return t.Value<decimal>();
            }
            return Dec(t.ToString());
        }

        public static decimal? Dec(string s) =>
            decimal.TryParse((s ?? "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d) ? d : (decimal?)null;

        public static double? Dbl(string s) =>
            double.TryParse((s ?? "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : (double?)null;

        public static bool? Bool(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null)
            {
                return null;
            }
            if (t.Type == JTokenType.Boolean)
            {
                return t.Value<bool>();
            }
            if (t.Type == JTokenType.Integer)
            {
                return t.Value<int>() != 0;
            }
            return bool.TryParse(t.ToString(), out bool b) ? b : (bool?)null;
        }

        /// <summary>A date as the app sends it; one sent as UTC (RestSharp's own serializer does
        /// that) is turned into the local clock time the app works in.</summary>
        public static DateTime? Date(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null)
            {
                return null;
            }
            DateTime d;
            if (t.Type == JTokenType.Date)
            {
                d = t.Value<DateTime>();
            }
            else if (!DateTime.TryParse(t.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out d))
            {
                return null;
            }
            return Local(d);
        }

        public static DateTime Local(DateTime d) =>
            DateTime.SpecifyKind(d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d, DateTimeKind.Unspecified);

        /// <summary>Sets the members of a record from loose values, matching names without regard to
        /// case (the app sends "Tot_h" for Tot_H, "Notifica" for notifica), converting what it can and
        /// leaving what it cannot. Returns the names it did not know.</summary>
        public static List<string> Apply(object target, IEnumerable<KeyValuePair<string, JToken>> values, IDictionary<string, string> aliases = null)
        {
            var unknown = new List<string>();
            var props = target.GetType().GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
            foreach (var pair in values)
            {
                string name = aliases != null && aliases.TryGetValue(pair.Key, out string alias) ? alias : pair.Key;
                if (!props.TryGetValue(name, out var prop))
                {
                    unknown.Add(pair.Key);
                    continue;
                }
                if (TryConvert(pair.Value, prop.PropertyType, out object value))
                {
                    prop.SetValue(target, value);
                }
            }
            return unknown;
        }

        public static bool TryConvert(JToken token, Type type, out object value)
        {
            value = null;
            Type inner = Nullable.GetUnderlyingType(type);
            bool nullable = inner != null || !type.IsValueType;
            Type t = inner ?? type;
            if (token == null || token.Type == JTokenType.Null || (token.Type == JTokenType.String && token.Value<string>() == "" && t != typeof(string)))
            {
                if (nullable)
                {
                    return true;
                }
                return false;
            }
            try
            {
                if (t == typeof(string))
                {
                    value = Str(token);
                }
                else if (t == typeof(int))
                {
                    int? i = Int(token);
                    if (i == null)
                    {
                        return false;
                    }
                    value = i.Value;
                }
                else if (t == typeof(decimal))
                {
                    decimal? d = Dec(token);
                    if (d == null)
                    {
                        return false;
                    }
                    value = d.Value;
                }
                else if (t == typeof(bool))
                {
                    bool? b = Bool(token);
                    if (b == null)
                    {
                        return false;
                    }
                    value = b.Value;
                }
                else if (t == typeof(DateTime))
                {
                    DateTime? d = Date(token);
                    if (d == null)
                    {
                        return false;
                    }
                    value = d.Value;
                }
                else
                {
                    value = token.ToObject(type, JsonSerializer.Create(Settings));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }
}
