// Part of the back-end stand-in (stubs/Server): sign-in and users. It serves registration and
// login by email or phone with one-time codes (v2/registration/...: register, register-email,
// login, login-email, resendotp, burnotp, checknumber, onlinestatus, validate, logout), the user's
// own data (updateuser, deleteuser, billing data, config, notification language), the customers
// of a company (v2/clienti/..., GetClienti, GetClientiDD, GetCommesseClienteDD, GetCdcClienteDD,
// GetConfigurazioneCliente), the link of a user to a corporate account (v2/aziende/search,
// v2/aziende/associazione/...) and the phone's push registration (InstallDevice, RemoveDevice).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class SignInEndpoints
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(15);

        public static void Map(WebApplication app, StandIn s)
        {
            // Sign-in: none of these needs a token.
            Api.Map(app, s, "POST", "v2/registration/register", c => RegisterPhone(c), auth: false);
            Api.Map(app, s, "POST", "v2/registration/register-email", c => RegisterEmail(c), auth: false);
            Api.Map(app, s, "POST", "v2/registration/login", c => LoginPhone(c), auth: false);
            Api.Map(app, s, "POST", "v2/registration/login-email", c => LoginEmail(c), auth: false);
            Api.Map(app, s, "POST", "v2/registration/resendotp", c => ResendOtp(c), auth: false);
            Api.Map(app, s, "POST", "v2/registration/burnotp", c => BurnOtp(c), auth: false);
            Api.Map(app, s, "GET", "v2/registration/checknumber", c => CheckNumber(c), auth: false);
            Api.Map(app, s, "GET", "v2/registration/onlinestatus", c => Wire.Ok(c.Data.Companies.Count(x => !x.Eliminato) > 0 ? "online" : "offline"), auth: false);
            Api.Map(app, s, "GET", "v2/registration/validate", c => Wire.Ok(Registration(c.Server, c.User, c.Token)));
            Api.Map(app, s, "POST", "v2/registration/logout", c => Logout(c), auth: false);

            // The signed-in user's own data.
            Api.Map(app, s, "POST", "v2/registration/updateuser", c => UpdateUser(c));
            Api.Map(app, s, "POST", "v2/registration/deleteuser", c => DeleteUser(c));
            Api.Map(app, s, "POST", "v2/registration/datifatturazione", c => GetBilling(c));
            Api.Map(app, s, "POST", "v2/registration/datifatturazione/save", c => SaveBilling(c));
            Api.Map(app, s, "GET", "v2/registration/config", c => GetConfig(c));
            Api.Map(app, s, "POST", "v2/registration/notificationlanguage", c => NotificationLanguage(c));
            Api.MapWs(app, s, "GET", "GetConfigurazioneCliente", c => ConfigurazioneCliente(c));

            // The customers of a company.
            Api.Map(app, s, "GET", "v2/clienti/clientibyazienda", c => CustomersOfCompany(c));
            Api.Map(app, s, "POST", "v2/clienti/insertcliente", c => InsertCustomerLite(c));
            Api.MapWs(app, s, "POST", "GetClienti", c => GetClienti(c));
            Api.MapWs(app, s, "POST", "GetClientiDD", c => GetClientiDD(c));
            Api.MapWs(app, s, "POST", "GetCommesseClienteDD", c => CustomerCodes(c, x => x.Commesse));
            Api.MapWs(app, s, "POST", "GetCdcClienteDD", c => CustomerCodes(c, x => x.Cdc));

            // A user and a corporate account.
            Api.Map(app, s, "GET", "v2/aziende/search", c => SearchMasters(c));
            Api.Map(app, s, "POST", "v2/aziende/associazione/richiesta", c => AskAssociation(c, "utente"));
            Api.Map(app, s, "POST", "v2/aziende/associazione/pagamenti", c => AskAssociation(c, "pagamenti"));
            Api.Map(app, s, "POST", "v2/aziende/associazione/auto", c => AutoAssociation(c));

            // Push notifications.
            Api.MapWs(app, s, "POST", "InstallDevice", c => InstallDevice(c));
            Api.MapWs(app, s, "POST", "RemoveDevice", c => RemoveDevice(c));
        }

        #region Projections

        /// <summary>The user as the app keeps it (Registration), with the session's tokens.</summary>
        internal static JObject Registration(StandIn s, User u, string token)
        {
            StandInData d = s.Data;
            Customer customer = d.Customer(u.IdCliente);
            Driver driver = d.Driver(u.IdAutista);
            Customer master = d.Customer(customer?.IdClienteMaster);
            string lrm = token != null && d.SessionLrm.TryGetValue(token, out string l) ? l : "";
            return new JObject
            {
                ["access_token"] = token ?? "",
                ["lrm"] = new JObject
                {
                    ["Grants"] = new JArray(u.Grants.Select(g => g.ToLowerInvariant())),
                    ["access_token"] = lrm,
                    ["IsHotel"] = (u.IsHotel || customer?.IsHotel == true) ? "True" : "False",
                },
                ["otp_validated"] = token != null && u.OtpValidated,
                ["name"] = u.Name,
                ["surname"] = u.Surname,
                ["email"] = u.Email,
                ["phone"] = u.Phone,
                ["username"] = u.Email ?? u.Phone,
                ["idazienda"] = u.IdAzienda.ToString(),
                ["iscompany"] = u.IsCompany,
                ["company_email"] = u.CompanyEmail,
                ["ccnumbers"] = customer?.CcNumbers ?? "",
                ["cliente"] = customer == null ? null : Cliente(customer),
                ["autista"] = driver == null ? null : Wire.ToToken(driver),
                ["userInfo"] = new JObject
                {
                    ["Status"] = u.Status,
                    ["Master"] = new JArray(master == null ? Array.Empty<JObject>() : new[] { MasterInfo(s, master) }),
                },
            };
        }

        /// <summary>A customer as the app's ClientiModel.</summary>
        internal static JObject Cliente(Customer c) => new JObject
        {
            ["IDCliente"] = c.IDCliente,
            ["ID_Azienda"] = c.ID_Azienda,
            ["RagioneSociale"] = c.RagioneSociale,
            ["Nome"] = c.Nome,
            ["Cognome"] = c.Cognome,
            ["Indirizzo"] = c.Indirizzo,
            ["Citta"] = c.Citta,
            ["Provincia"] = null,
            ["Regione"] = null,
            ["Cap"] = c.Cap,
            ["Nazione"] = c.Nazione,
            ["Telefono"] = c.Telefono,
            ["Fax"] = null,
            ["Cellulare"] = c.Cellulare,
            ["Email"] = c.Email,
            ["PartitaIva"] = c.PartitaIva,
            ["CodFiscale"] = c.CodFiscale,
            ["SitoWeb"] = null,
            ["Note"] = c.Note,
            ["Eliminato"] = c.Eliminato,
            ["Utente"] = c.Email,
            ["Email_Fatturazione"] = c.Email,
            ["Email_Conferma1"] = c.Email,
            ["Email_Conferma2"] = null,
            ["Fatt_riepilog"] = c.IsMaster || c.IdClienteMaster != null,
            ["Bloccato"] = c.Bloccato,
        };

        /// <summary>A corporate account as the app's MasterInfo.</summary>
        internal static JObject MasterInfo(StandIn s, Customer master) => new JObject
        {
            ["Id"] = master.IDCliente,
            ["RagioneSociale"] = master.RagioneSociale,
            ["PartitaIva"] = master.PartitaIva,
            ["Logo"] = s.Url(master.Logo) ?? "placeholder",
            ["PrezzoTotaleSlaves"] = master.PrezzoTotaleSlaves,
        };

        /// <summary>A customer's configuration: the company's defaults, then the customer's own values.</summary>
        internal static JObject Configuration(StandInData d, Customer customer)
        {
            Company company = d.Company(customer.ID_Azienda);
            var config = new JObject();
            foreach (var pair in company?.CustomerDefaults ?? new Dictionary<string, JToken>())
            {
                config[pair.Key] = pair.Value?.DeepClone();
            }
            foreach (var pair in customer.Config)
            {
                config[pair.Key] = pair.Value?.DeepClone();
            }
            config["IDCliente"] = customer.IDCliente;
            config["ID_Azienda"] = customer.ID_Azienda;
            config["Alias"] = customer.Alias ?? "";
            config["Albergo"] = customer.IsHotel || (config.Value<bool?>("Albergo") ?? false);
            config["MPagamento"] = customer.PaymentMethods.FirstOrDefault() ?? config.Value<string>("MPagamento");
            return config;
        }

        #endregion

        #region Sign-in

        private static IResult RegisterEmail(Call c)
        {
            string email = c.BStr("email")?.Trim();
            Company company = c.Data.Company(c.BInt("idazienda"));
            if (company == null)
            {
                return Wire.Fail("AziendaNonTrovata");
            }
            if (string.IsNullOrEmpty(email) || !EmailPattern.IsMatch(email))
            {
                return Wire.Fail("UserRegistrationErrorTextEmail");
            }
            if (c.Data.UserByEmail(email) != null)
            {
                return Wire.Fail("Error_user_already_registered");
            }
            User user = NewCustomer(c.Data, company, email, null, null);
            c.Server.SendCode(user, email);
            return Wire.Ok(Registration(c.Server, user, null));
        }

        private static IResult RegisterPhone(Call c)
        {
            Company company = c.Data.Company(c.BInt("idazienda"));
            if (company == null)
            {
                return Wire.Fail("AziendaNonTrovata");
            }
            string phone = FullPhone(c.BStr("prefix"), c.BStr("phone"));
            if (!PhoneIsValid(phone))
            {
                return Wire.Fail("Error_phone_not_valid");
            }
            if (c.Data.UserByPhone(phone) != null)
            {
                return Wire.Fail("Error_user_already_registered");
            }
            User user = NewCustomer(c.Data, company, null, phone, c.BStr("country"));
            c.Server.SendCode(user, phone);
            return Wire.Ok(Registration(c.Server, user, null));
        }

        /// <summary>A new customer, pending until the profile is completed.</summary>
        private static User NewCustomer(StandInData d, Company company, string email, string phone, string country)
        {
            var customer = new Customer
            {
                IDCliente = d.NextId(d.Customers, x => x.IDCliente, 1000),
                ID_Azienda = company.IDAzienda,
                Email = email,
                Cellulare = phone,
                Nazione = string.IsNullOrWhiteSpace(country) ? "IT" : country.ToUpperInvariant(),
                PaymentMethods = company.PaymentMethods.Where(p => d.PaymentMethod(p)?.Direct == true).ToList(),
            };
            d.Customers.Add(customer);
            var user = new User
            {
                Id = d.NextId(d.Users, x => x.Id, 100),
                Email = email,
                Phone = phone,
                Country = customer.Nazione,
                IdAzienda = company.IDAzienda,
                Grants = new List<string> { "cliente" },
                IdCliente = customer.IDCliente,
                Status = "pending",
                OtpValidated = false,
            };
            d.Users.Add(user);
            return user;
        }

        private static IResult LoginEmail(Call c)
        {
            User user = c.Data.UserByEmail(c.BStr("email"));
            if (user == null || user.IdAzienda != c.BInt("idazienda"))
            {
                return Wire.Fail("Error_user_not_found");
            }
            c.Server.SendCode(user, user.Email);
            return Wire.Ok(Registration(c.Server, user, null));
        }

        private static IResult LoginPhone(Call c)
        {
            string phone = FullPhone(c.BStr("prefix"), c.BStr("phone"));
            User user = c.Data.UserByPhone(phone);
            if (user == null || user.IdAzienda != c.BInt("idazienda"))
            {
                return Wire.Fail("Error_user_not_found");
            }
            c.Server.SendCode(user, user.Phone);
            return Wire.Ok(Registration(c.Server, user, null));
        }

        /// <summary>The user a code is for, by email when given, else by phone; the address is the
        /// one its last code went to (the app sends both for a user that has both), else the one given.</summary>
        private static (User user, string address) Addressee(Call c)
        {
            string email = c.BStr("email");
            string phone = c.BStr("phone");
            User user = !string.IsNullOrWhiteSpace(email) ? c.Data.UserByEmail(email) : c.Data.UserByPhone(phone);
            int? company = c.BInt("idazienda");
            if (user != null && company != null && user.IdAzienda != company)
            {
                user = null;
            }
            string address = user == null ? null : c.Data.Codes.LastOrDefault(x => x.UserId == user.Id)?.Address ?? (!string.IsNullOrWhiteSpace(email) ? user.Email : user.Phone);
            return (user, address);
        }

        private static IResult ResendOtp(Call c)
        {
            var (user, address) = Addressee(c);
            if (user == null)
            {
                return Wire.Fail("Error_user_not_found");
            }
            c.Server.SendCode(user, address);
            return Wire.Ok(Registration(c.Server, user, null));
        }

        private static IResult BurnOtp(Call c)
        {
            var (user, address) = Addressee(c);
            if (user == null)
            {
                return Wire.Fail("Error_user_not_found");
            }
            string otp = c.BStr("otp")?.Trim();
            var codes = c.Data.Codes.Where(x => x.UserId == user.Id && StandIn.Matches(x.Address, address)).ToList();
            OneTimeCode last = codes.LastOrDefault();
            if (last == null || string.IsNullOrEmpty(otp))
            {
                return Wire.Fail("Error_otp_wrong");
            }
            if (last.Code != otp)
            {
                // Only the last code sent counts; an earlier one that was used says so.
                return Wire.Fail(codes.Any(x => x.Code == otp && x.Used) ? "Error_otp_used" : "Error_otp_wrong");
            }
            if (last.Used)
            {
                return Wire.Fail("Error_otp_used");
            }
            if (DateTime.Now - last.Sent > CodeLifetime)
            {
                return Wire.Fail("Error_otp_expired");
            }
            last.Used = true;
            user.OtpValidated = true;
            string token = c.Server.NewToken();
            string lrm = "lrm-" + c.Server.NewToken();
            c.Data.Sessions[token] = user.Id;
            c.Data.LrmTokens[lrm] = user.Id;
            c.Data.SessionLrm[token] = lrm;
            return Wire.Ok(Registration(c.Server, user, token));
        }

        private static IResult CheckNumber(Call c)
        {
            string phone = c.Q("phone");
            if (!PhoneIsValid(phone))
            {
                return Wire.Fail("Error_phone_not_valid");
            }
            if (c.Data.UserByPhone(phone) != null)
            {
                return Wire.Fail("Error_phone_already_used");
            }
            return Wire.Ok(StandInData.Digits(phone));
        }

        private static IResult Logout(Call c)
        {
            if (c.Token == null || !c.Data.Sessions.Remove(c.Token))
            {
                return Wire.Fail("Unauthorized");
            }
            if (c.Data.SessionLrm.Remove(c.Token, out string lrm))
            {
                c.Data.LrmTokens.Remove(lrm);
            }
            return Wire.Ok("true");
        }

        internal static string FullPhone(string prefix, string phone)
        {
            string number = (phone ?? "").Replace(" ", "");
            if (number.StartsWith("+") || string.IsNullOrWhiteSpace(prefix))
            {
                return number;
            }
            string p = prefix.Trim().Replace(" ", "");
            return (p.StartsWith("+") ? p : "+" + p) + number.TrimStart('0');
        }

        private static bool PhoneIsValid(string phone)
        {
            string text = (phone ?? "").Replace(" ", "");
            return Regex.IsMatch(text, @"^\+?[0-9]{6,15}$");
        }

        #endregion

        #region The user's own data

        private static IResult UpdateUser(Call c)
        {
            User u = c.User;
            string name = c.BStr("name")?.Trim();
            string surname = c.BStr("surname")?.Trim();
            string email = c.BStr("email")?.Trim();
            string phone = c.BStr("phone")?.Replace(" ", "");
            if (!string.IsNullOrEmpty(email))
            {
                if (!EmailPattern.IsMatch(email))
                {
                    return Wire.Fail("UserRegistrationErrorTextEmail");
                }
                User other = c.Data.UserByEmail(email);
                if (other != null && other.Id != u.Id)
                {
                    return Wire.Fail("Error_email_already_used");
                }
            }
            if (!string.IsNullOrEmpty(phone))
            {
                if (!PhoneIsValid(phone))
                {
                    return Wire.Fail("Error_phone_not_valid");
                }
                User other = c.Data.UserByPhone(phone);
                if (other != null && other.Id != u.Id)
                {
                    return Wire.Fail("Error_phone_already_used");
                }
            }
            if (name != null) u.Name = name;
            if (surname != null) u.Surname = surname;
            if (!string.IsNullOrEmpty(email)) u.Email = email;
            if (!string.IsNullOrEmpty(phone)) u.Phone = phone;
            Customer customer = c.UserCustomer;
            if (customer != null)
            {
                customer.Nome = u.Name;
                customer.Cognome = u.Surname;
                customer.Email = u.Email;
                customer.Cellulare = u.Phone;
            }
            Driver driver = c.UserDriver;
            if (driver != null)
            {
                driver.Nome = u.Name;
                driver.Cognome = u.Surname;
                driver.Email = u.Email;
                driver.Cellulare = u.Phone;
            }
            if (u.Status == "pending" && !string.IsNullOrEmpty(u.Name) && !string.IsNullOrEmpty(u.Surname) && !string.IsNullOrEmpty(u.Email) && !string.IsNullOrEmpty(u.Phone))
            {
                u.Status = "active";
            }
            return Wire.Ok(Registration(c.Server, u, c.Token));
        }

        private static IResult DeleteUser(Call c)
        {
            User u = c.User;
            if (u.IdCliente == null || u.IdCliente != c.BInt("idcliente") || u.IsAdmin || u.IdAutista != null)
            {
                return Wire.Fail("Error_user_cannot_be_deleted");
            }
            Customer customer = c.UserCustomer;
            if (customer != null)
            {
                customer.Eliminato = true;
            }
            u.Deleted = true;
            foreach (string token in c.Data.Sessions.Where(p => p.Value == u.Id).Select(p => p.Key).ToList())
            {
                c.Data.Sessions.Remove(token);
                if (c.Data.SessionLrm.Remove(token, out string lrm))
                {
                    c.Data.LrmTokens.Remove(lrm);
                }
            }
            return Wire.Ok("true");
        }

        /// <summary>Whether the signed-in user may see and change this customer's data.</summary>
        internal static bool MayActFor(Call c, Customer customer) =>
            customer != null && c.User != null &&
            (c.User.IdCliente == customer.IDCliente || (c.User.IsAdmin && c.User.IdAzienda == customer.ID_Azienda));

        private static JObject DefaultBilling(Customer x) => new JObject
        {
            ["Denominazione"] = StandInData.CustomerName(x),
            ["CodiceFiscale"] = x.CodFiscale ?? "",
            ["IdCodice"] = x.PartitaIva ?? "",
            ["Indirizzo"] = x.Indirizzo ?? "",
            ["CAP"] = x.Cap ?? "",
            ["Comune"] = x.Citta ?? "",
            ["Provincia"] = "",
            ["Nazione"] = x.Nazione ?? "IT",
            ["PEC"] = "",
            ["CodiceDestinatario"] = "",
        };

        private static IResult GetBilling(Call c)
        {
            Customer customer = c.Data.Customer(c.BInt("IDCliente") ?? c.User.IdCliente);
            if (!MayActFor(c, customer))
            {
                return Wire.Fail("Error_customer_not_found");
            }
            return Wire.Ok(customer.Billing ?? DefaultBilling(customer));
        }

        private static IResult SaveBilling(Call c)
        {
            JObject cliente = c.B("cliente") as JObject;
            JObject dati = c.B("dati") as JObject;
            Customer customer = c.Data.Customer(Wire.Int(cliente?.GetValue("IDCliente", StringComparison.OrdinalIgnoreCase)) ?? c.User.IdCliente);
            if (!MayActFor(c, customer))
            {
                return Wire.Fail("Error_customer_not_found");
            }
            if (dati == null)
            {
                return Wire.Fail("DatiFatturazioneErrorCampi");
            }
            JObject billing = customer.Billing ?? DefaultBilling(customer);
            foreach (string key in new[] { "Denominazione", "CodiceFiscale", "IdCodice", "Indirizzo", "CAP", "Comune", "Provincia", "Nazione", "PEC", "CodiceDestinatario" })
            {
                JToken value = dati.GetValue(key, StringComparison.OrdinalIgnoreCase);
                if (value != null)
                {
                    billing[key] = Wire.Str(value)?.Trim();
                }
            }
            string nation = billing.Value<string>("Nazione");
            string cf = billing.Value<string>("CodiceFiscale") ?? "";
            bool italian = string.IsNullOrEmpty(nation) || nation.Equals("IT", StringComparison.OrdinalIgnoreCase);
            if (italian && cf.Length > 0 && cf != "X" && !(cf.Length == 16 && Regex.IsMatch(cf, "^[A-Za-z0-9]{16}$")) && !(cf.Length == 11 && Regex.IsMatch(cf, "^[0-9]{11}$")))
            {
                return Wire.Fail("DatiFatturazioneErrorCodiceFiscale");
            }
            customer.Billing = billing;
            customer.CodFiscale = cf;
            customer.PartitaIva = billing.Value<string>("IdCodice");
            customer.Indirizzo = billing.Value<string>("Indirizzo");
            customer.Cap = billing.Value<string>("CAP");
            customer.Citta = billing.Value<string>("Comune");
            customer.Nazione = nation;
            return Wire.Ok(billing);
        }

        private static IResult GetConfig(Call c)
        {
            Customer customer = c.Data.Customer(int.TryParse(c.Q("idcliente"), out int id) ? id : (int?)null);
            if (customer == null || customer.ID_Azienda != c.QInt("idazienda") || !MayActFor(c, customer))
            {
                return Wire.Fail("Error_customer_not_found");
            }
            Customer master = c.Data.Customer(customer.IdClienteMaster);
            var list = customer.ConfigPersonalizzata.Select(x => (JObject)x.DeepClone()).ToList();
            // A user of a corporate account also follows the account's own settings.
            foreach (JObject item in master?.ConfigPersonalizzata ?? new List<JObject>())
            {
                if (!list.Any(x => x.Value<string>("Nome") == item.Value<string>("Nome") && x.Value<string>("Valore") == item.Value<string>("Valore")))
                {
                    list.Add((JObject)item.DeepClone());
                }
            }
            return Wire.Ok(new JArray(list));
        }

        private static IResult NotificationLanguage(Call c)
        {
            Customer customer = c.Data.Customer(c.BInt("idcliente"));
            string language = c.BStr("language")?.Trim().ToUpperInvariant();
            if (!MayActFor(c, customer))
            {
                return Wire.Fail("Error_customer_not_found");
            }
            if (language == null || !Regex.IsMatch(language, "^[A-Z]{2}$"))
            {
                return Wire.Fail("Error_language_not_valid");
            }
            customer.Config["NotificationLanguage"] = language;
            return Wire.Ok(language);
        }

        private static IResult ConfigurazioneCliente(Call c)
        {
            // The customer's own company's configuration, also when a partner company asks about
            // the customer of a trip it received.
            Customer customer = c.Data.Customer(c.QInt("idCliente"));
            if (customer == null)
            {
                return Wire.Json(new { ret = "Error", error = "Cliente non trovato" }, 404);
            }
            return Wire.Json(Configuration(c.Data, customer));
        }

        #endregion

        #region Customers of a company

        private static JObject SearchModel(StandInData d, Customer x)
        {
            Customer master = d.Customer(x.IdClienteMaster);
            string person = $"{x.Nome} {x.Cognome}".Trim();
            string name = string.IsNullOrEmpty(person) ? x.RagioneSociale : person;
            return new JObject
            {
                ["IdCliente"] = x.IDCliente,
                ["IdClienteMaster"] = x.IdClienteMaster,
                ["RagioneSociale"] = name,
                ["RagioneSocialeMaster"] = master?.RagioneSociale,
                ["Cellulare"] = x.Cellulare ?? x.Telefono,
                ["Email"] = x.Email,
                ["Descrizione"] = master == null ? name : $"{name} ({master.RagioneSociale})",
            };
        }

        private static IResult CustomersOfCompany(Call c)
        {
            int? company = c.QInt("idazienda");
            if (c.Data.Company(company) == null)
            {
                return Wire.Fail("AziendaNonTrovata");
            }
            var list = c.Data.Customers.Where(x => x.ID_Azienda == company && !x.Eliminato)
                .OrderBy(x => StandInData.CustomerName(x), StringComparer.OrdinalIgnoreCase)
                .Select(x => SearchModel(c.Data, x));
            return Wire.Ok(new JArray(list));
        }

        private static IResult InsertCustomerLite(Call c)
        {
            Company company = c.Data.Company(c.QInt("idazienda"));
            if (company == null || !c.User.IsAdmin || c.User.IdAzienda != company.IDAzienda)
            {
                return Wire.Fail("Unauthorized");
            }
            string name = c.BStr("RagioneSociale")?.Trim();
            string phone = c.BStr("Cellulare")?.Replace(" ", "");
            string email = c.BStr("Email")?.Trim();
            if (string.IsNullOrEmpty(name) || (string.IsNullOrEmpty(phone) && string.IsNullOrEmpty(email)))
            {
                return Wire.Fail("Error_customer_data_missing");
            }
            if (!string.IsNullOrEmpty(email) && !EmailPattern.IsMatch(email))
            {
                return Wire.Fail("UserRegistrationErrorTextEmail");
            }
            if (!string.IsNullOrEmpty(email) && c.Data.Customers.Any(x => x.ID_Azienda == company.IDAzienda && !x.Eliminato && string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase)))
            {
                return Wire.Fail("Error_customer_already_exists");
            }
            var customer = new Customer
            {
                IDCliente = c.Data.NextId(c.Data.Customers, x => x.IDCliente, 1000),
                ID_Azienda = company.IDAzienda,
                RagioneSociale = name,
                Cellulare = phone,
                Email = email,
                Nazione = "IT",
                PaymentMethods = company.PaymentMethods.ToList(),
            };
            c.Data.Customers.Add(customer);
            return Wire.Ok(customer.IDCliente);
        }

        private static IResult GetClienti(Call c)
        {
            int index = c.BInt("PageIndex") ?? 0;
            int size = c.BInt("PageSize") ?? 0;
            var all = c.Data.Customers.Where(x => x.ID_Azienda == c.User.IdAzienda && !x.Eliminato).OrderBy(x => x.IDCliente).Select(Cliente);
            if (size > 0)
            {
                all = all.Skip(index * size).Take(size);
            }
            return Wire.Json(new JArray(all));
        }

        private static IResult GetClientiDD(Call c)
        {
            string pattern = c.BStr("Pattern")?.Trim() ?? "";
            int count = c.BInt("nItems") ?? 0;
            var list = c.Data.Customers.Where(x => x.ID_Azienda == c.User.IdAzienda && !x.Eliminato)
                .Where(x => pattern == "" || (StandInData.CustomerName(x) ?? "").Contains(pattern, StringComparison.OrdinalIgnoreCase))
                .Select(x => new JObject { ["ID"] = x.IDCliente.ToString(), ["Desc"] = StandInData.CustomerName(x) });
            if (count > 0)
            {
                list = list.Take(count);
            }
            return Wire.Json(new JArray(list));
        }

        private static IResult CustomerCodes(Call c, Func<Customer, List<string>> codes)
        {
            Customer customer = c.Data.Customer(c.BInt("IDCliente"));
            if (customer == null)
            {
                return Wire.NotFound("Cliente non trovato");
            }
            Customer master = c.Data.Customer(customer.IdClienteMaster);
            var all = codes(customer).Concat(master == null ? new List<string>() : codes(master)).Distinct();
            return Wire.Json(new JArray(all.Select(x => new JObject { ["ID"] = x, ["Desc"] = x })));
        }

        #endregion

        #region Corporate accounts

        private static IResult SearchMasters(Call c)
        {
            string text = c.Q("ragsocorpiva")?.Trim() ?? "";
            int? company = c.QInt("idazienda") ?? c.User.IdAzienda;
            if (text.Length < 3)
            {
                return Wire.Ok(new JArray());
            }
            string digits = StandInData.Digits(text);
            var found = c.Data.Customers.Where(x => x.IsMaster && !x.Eliminato && x.ID_Azienda == company)
                .Where(x => (x.RagioneSociale ?? "").Contains(text, StringComparison.OrdinalIgnoreCase)
                    || (digits.Length >= 3 && StandInData.Digits(x.PartitaIva).Contains(digits)))
                .Select(x => MasterInfo(c.Server, x));
            return Wire.Ok(new JArray(found));
        }

        private static IResult AskAssociation(Call c, string kind)
        {
            // The app shows the answer to a user's request as it comes, and looks up the one to a payments' request.
            IResult Fail(string key, string sentence) => Wire.Fail(kind == "utente" ? sentence : key);
            Customer customer = c.UserCustomer;
            if (customer == null || (c.BInt("idcliente") != null && c.BInt("idcliente") != customer.IDCliente))
            {
                return Fail("Error_customer_not_found", "Customer not found");
            }
            Customer master = null;
            if (kind == "utente")
            {
                master = c.Data.Customer(Wire.Int((c.B("master") as JObject)?.GetValue("Id", StringComparison.OrdinalIgnoreCase)));
                if (master == null || !master.IsMaster || master.ID_Azienda != customer.ID_Azienda)
                {
                    return Wire.Fail("Company not found");
                }
                if (customer.IdClienteMaster == master.IDCliente)
                {
                    return Wire.Fail("You are already linked to this company");
                }
            }
            else
            {
                master = c.Data.Customer(customer.IdClienteMaster);
            }
            if (c.Data.AssociationRequests.Any(r => r.UserId == c.User.Id && r.Kind == kind && r.IdMaster == master?.IDCliente && r.Stato == "pending"))
            {
                return Fail("Error_request_already_sent", "The request has already been sent");
            }
            c.Data.AssociationRequests.Add(new AssociationRequest
            {
                Id = c.Data.NextId(c.Data.AssociationRequests, r => r.Id),
                UserId = c.User.Id,
                IdCliente = customer.IDCliente,
                IdMaster = master?.IDCliente,
                Kind = kind,
                Data = DateTime.Now,
            });
            return Wire.Ok("true");
        }

        private static IResult AutoAssociation(Call c)
        {
            Customer customer = c.UserCustomer;
            if (customer == null)
            {
                return Wire.Fail("Error_customer_not_found");
            }
            string code = c.BStr("codice")?.Trim();
            Customer master = c.Data.Customers.FirstOrDefault(x => x.IsMaster && !x.Eliminato && x.ID_Azienda == customer.ID_Azienda
                && string.Equals(x.CodiceMaster, code, StringComparison.OrdinalIgnoreCase));
            if (master == null)
            {
                return Wire.Fail("Error_company_code_not_valid");
            }
            customer.IdClienteMaster = master.IDCliente;
            customer.RagioneSociale = master.RagioneSociale;
            customer.PaymentMethods = customer.PaymentMethods.Union(master.PaymentMethods).ToList();
            c.User.IsCompany = true;
            c.User.CompanyEmail ??= c.User.Email;
            c.Data.AssociationRequests.Add(new AssociationRequest
            {
                Id = c.Data.NextId(c.Data.AssociationRequests, r => r.Id),
                UserId = c.User.Id,
                IdCliente = customer.IDCliente,
                IdMaster = master.IDCliente,
                Kind = "codice",
                Stato = "accepted",
                Data = DateTime.Now,
            });
            return Wire.Ok(MasterInfo(c.Server, master));
        }

        #endregion

        #region Devices

        private static IResult InstallDevice(Call c)
        {
            string handle = c.BStr("PlatformHandle");
            if (string.IsNullOrWhiteSpace(handle))
            {
                return Wire.Json(new { res = "error", installationID = c.BStr("InstallationID") ?? "" });
            }
            string id = c.BStr("InstallationID");
            if (string.IsNullOrWhiteSpace(id))
            {
                id = Guid.NewGuid().ToString();
            }
            Device device = c.Data.Devices.FirstOrDefault(x => x.InstallationID == id);
            if (device == null)
            {
                device = new Device { InstallationID = id };
                c.Data.Devices.Add(device);
            }
            device.PlatformHandle = handle;
            device.Platform = c.BInt("Platform") ?? 0;
            device.UserId = c.User.Id;
            device.Registered = DateTime.Now;
            return Wire.Json(new { res = "ok", installationID = id });
        }

        private static IResult RemoveDevice(Call c)
        {
            string id = c.BStr("InstallationID");
            int removed = c.Data.Devices.RemoveAll(x => x.InstallationID == id && x.UserId == c.User.Id);
            return Wire.Json(new { res = removed > 0 ? "ok" : "error", installationID = id ?? "" });
        }

        #endregion
    }
}
