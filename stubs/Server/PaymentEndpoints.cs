// Part of the back-end stand-in (stubs/Server): payments, credit and receipts. It serves the
// payment methods (payment/checkdirect, GetModPagamentoDD, GetModPagamentoClienteDD), the card the
// customer stores (payment/insertpayment, payment/clearpayment), the Nexi calls (payment/nexi/list,
// payment/nexi/delete, payment/checknexipayment, payment/allowdrivertransaction,
// payment/shownexibutton, payment/nexi/dofromviaggio, payment/nextprogressivo), the customer's credit
// and vouchers (v2/credito, v2/credito/add, v2/voucher/burn) and the electronic receipts of Billy
// (v2/viaggi/invoice-exists, v2/cicloattivo/scontrini/...). The Nexi stand-in answers unpaid: a trip's
// Nexi payment counts as done only after a test's own StandIn.SetNexiPaid.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class PaymentEndpoints
    {
        public static void Map(WebApplication app, StandIn s)
        {
            Api.Map(app, s, "GET", "payment/checkdirect", c => CheckDirect(c));
            Api.MapWs(app, s, "GET", "GetModPagamentoDD", c => Methods(c, c.UserCompany?.PaymentMethods.ToArray() ?? Array.Empty<string>()));
            Api.MapWs(app, s, "GET", "GetModPagamentoClienteDD", c => CustomerMethods(c));
            Api.Map(app, s, "POST", "payment/insertpayment", c => StoreCard(c));
            Api.Map(app, s, "POST", "payment/clearpayment", c => ClearCard(c));

            Api.Map(app, s, "GET", "payment/nexi/list", c => NexiCards(c));
            Api.Map(app, s, "GET", "payment/nexi/delete", c => DeleteNexiCard(c));
            Api.Map(app, s, "GET", "payment/checknexipayment", c => CheckNexi(c));
            Api.Map(app, s, "POST", "payment/allowdrivertransaction", c => AllowDriver(c));
            Api.Map(app, s, "GET", "payment/shownexibutton", c => ShowNexiButton(c));
            Api.Map(app, s, "GET", "payment/nexi/dofromviaggio", c => NexiFromTrip(c));
            Api.Map(app, s, "GET", "payment/nextprogressivo", c => NextNumber(c));

            Api.Map(app, s, "GET", "v2/credito", c => Credit(c));
            Api.Map(app, s, "POST", "v2/credito/add", c => AddCredit(c));
            Api.Map(app, s, "POST", "v2/voucher/burn", c => BurnVoucher(c));

            Api.Map(app, s, "GET", "v2/viaggi/invoice-exists", c => ReceiptExists(c));
            Api.Map(app, s, "POST", "v2/cicloattivo/scontrini/scontrina-invia", c => EmitReceipt(c));
            Api.Map(app, s, "POST", "v2/cicloattivo/scontrini/invia-scontrino", c => SendReceipt(c));
        }

        #region Payment methods and cards

        private static IResult CheckDirect(Call c)
        {
            PaymentMethod method = c.Data.PaymentMethod(c.Q("metododipagamento"));
            return Wire.Ok(method?.Direct == true);
        }

        private static IResult Methods(Call c, string[] names) =>
            Wire.Json(new JArray(names.Select(c.Data.PaymentMethod).Where(m => m != null).Select(m => new JObject { ["ID"] = m.Id, ["Desc"] = m.Name })));

        private static IResult CustomerMethods(Call c)
        {
            Customer customer = c.Data.Customer(c.QInt("idCliente"));
            if (customer == null)
            {
                return Wire.NotFound("Cliente non trovato");
            }
            Company company = c.Data.Company(customer.ID_Azienda);
            var names = customer.PaymentMethods.Where(n => company?.PaymentMethods.Contains(n, StringComparer.OrdinalIgnoreCase) != false).ToArray();
            return Methods(c, names);
        }

        private static bool Luhn(string digits)
        {
            int sum = 0;
            bool twice = false;
            for (int i = digits.Length - 1; i >= 0; i--)
            {
                int n = digits[i] - '0';
                if (twice)
                {
                    n *= 2;
                    if (n > 9) n -= 9;
                }
                sum += n;
                twice = !twice;
            }
            return sum % 10 == 0;
        }

        private static IResult StoreCard(Call c)
        {
            Customer customer = c.Data.Customer(c.BInt("clienteid")) ?? c.UserCustomer;
            if (!SignInEndpoints.MayActFor(c, customer))
            {
                return Wire.Fail("Error_customer_not_found");
            }
            JObject card = c.B("ccdata") as JObject;
            string holder = Wire.Str(card?.GetValue("intestatario", StringComparison.OrdinalIgnoreCase))?.Trim();
            string number = StandInData.Digits(Wire.Str(card?.GetValue("numero", StringComparison.OrdinalIgnoreCase)));
            string expiry = Wire.Str(card?.GetValue("scadenza", StringComparison.OrdinalIgnoreCase))?.Replace(" ", "") ?? "";
            string ccv = Wire.Str(card?.GetValue("ccv", StringComparison.OrdinalIgnoreCase))?.Trim() ?? "";
            if (string.IsNullOrEmpty(holder))
            {
                return Wire.Fail("Enter the card holder");
            }
            if (number.Length < 13 || number.Length > 19 || !Luhn(number))
            {
                return Wire.Fail("The card number is not valid");
            }
            var m = Regex.Match(expiry, @"^(\d{2})/(\d{2})$");
            if (!m.Success || int.Parse(m.Groups[1].Value) is < 1 or > 12)
            {
                return Wire.Fail("The expiry date is not valid");
            }
            var lastDay = new DateTime(2000 + int.Parse(m.Groups[2].Value), int.Parse(m.Groups[1].Value), 1).AddMonths(1);
            if (lastDay <= DateTime.Today)
            {
                return Wire.Fail("The card has expired");
            }
            if (!Regex.IsMatch(ccv, @"^\d{3,4}$"))
            {
                return Wire.Fail("The security code is not valid");
            }
            customer.CcNumbers = number.Substring(number.Length - 4);
            return Wire.Ok(customer.CcNumbers);
        }

        private static IResult ClearCard(Call c)
        {
            Customer customer = c.Data.Customer(c.BInt("clienteid")) ?? c.UserCustomer;
            if (!SignInEndpoints.MayActFor(c, customer) || string.IsNullOrEmpty(customer.CcNumbers))
            {
                return Wire.Fail("Error_card_not_found");
            }
            customer.CcNumbers = null;
            return Wire.Ok("");
        }

        #endregion

        #region Nexi

        private static IResult NexiCards(Call c)
        {
            Customer customer = c.Data.Customer(c.QInt("idCliente"));
            if (!SignInEndpoints.MayActFor(c, customer))
            {
                return Wire.Fail("Error_customer_not_found");
            }
            var cards = c.Data.NexiCards.Where(x => x.IdCliente == customer.IDCliente && x.IdAzienda == (c.QInt("idAzienda") ?? customer.ID_Azienda))
                .Select(x => new JObject { ["ID"] = x.ID, ["NumeriCartaDiCredito"] = x.NumeriCartaDiCredito, ["Scadenza"] = x.Scadenza, ["Circuito"] = x.Circuito });
            return Wire.Ok(new JArray(cards));
        }

        private static IResult DeleteNexiCard(Call c)
        {
            NexiCard card = c.Data.NexiCards.FirstOrDefault(x => x.ID == c.QInt("idPagamento"));
            if (card == null || !SignInEndpoints.MayActFor(c, c.Data.Customer(card.IdCliente)))
            {
                return Wire.Fail("Error_card_not_found");
            }
            c.Data.NexiCards.Remove(card);
            return Wire.Ok("true");
        }

        private static NexiTripPayment Record(Call c, int? idViaggio, int? idAzienda)
        {
            Trip trip = c.Data.Trip(idViaggio);
            if (trip == null || (idAzienda != null && trip.ID_Azienda != idAzienda) || !TripEndpoints.MaySee(c, trip))
            {
                return null;
            }
            return c.Data.EnsureNexiRecord(trip);
        }

        private static IResult CheckNexi(Call c)
        {
            NexiTripPayment record = Record(c, c.QInt("idviaggio"), c.QInt("idazienda"));
            if (record == null)
            {
                return Wire.Fail("Error_nexi_payment_not_found");
            }
            return Wire.Ok(new JObject { ["ID"] = record.ID, ["AllowDriverTransaction"] = record.AllowDriverTransaction });
        }

        private static IResult AllowDriver(Call c)
        {
            NexiTripPayment record = c.Data.NexiPayments.FirstOrDefault(n => n.ID == c.BInt("idnexiviaggio"));
            bool? allow = Wire.Bool(c.B("allowdrivertransaction"));
            if (record == null || allow == null || !c.User.IsAdmin || c.User.IdAzienda != record.IdAzienda)
            {
                return Wire.Fail("Error_nexi_payment_not_found");
            }
            record.AllowDriverTransaction = allow;
            return Wire.Ok(allow.Value);
        }

        /// <summary>The driver may take the payment by Nexi when the admin allowed it and it is not done.</summary>
        private static IResult ShowNexiButton(Call c)
        {
            NexiTripPayment record = Record(c, c.QInt("idViaggio"), c.QInt("idAzienda"));
            if (record == null)
            {
                return Wire.Ok(false);
            }
            bool paid = c.Data.NexiPaidTrips.Contains(record.IdViaggio);
            return Wire.Ok(record.AllowDriverTransaction == true && !paid);
        }

        /// <summary>Asks Nexi to take the trip's payment from the stored card. The stand-in cannot
        /// take a payment: it answers whether the payment is done, which only a test can set.</summary>
        private static IResult NexiFromTrip(Call c)
        {
            NexiTripPayment record = Record(c, c.QInt("idViaggio"), c.QInt("idAzienda"));
            if (record == null)
            {
                return Wire.Fail("Error_nexi_payment_not_found");
            }
            if (record.AllowDriverTransaction != true && !c.User.IsAdmin)
            {
                return Wire.Ok(false);
            }
            return Wire.Ok(c.Data.NexiPaidTrips.Contains(record.IdViaggio));
        }

        private static IResult NextNumber(Call c)
        {
            Customer customer = c.Data.Customer(c.QInt("idCliente"));
            if (customer == null || customer.ID_Azienda != (c.QInt("idAzienda") ?? customer.ID_Azienda))
            {
                return Wire.Fail("Error_customer_not_found");
            }
            int count = c.Data.Trips.Count(t => t.ID_Cliente == customer.IDCliente && !t.Ricevuto);
            return Wire.Ok(count + 1);
        }

        #endregion

        #region Credit and vouchers

        private static Customer CreditCustomer(Call c, int? idCliente, int? idAzienda)
        {
            Customer customer = c.Data.Customer(idCliente);
            if (customer == null || (idAzienda != null && customer.ID_Azienda != idAzienda) || !SignInEndpoints.MayActFor(c, customer))
            {
                return null;
            }
            return customer;
        }

        private static IResult Credit(Call c)
        {
            Customer customer = CreditCustomer(c, c.QInt("idcliente"), c.QInt("idazienda"));
            return customer == null ? Wire.Fail("Error_customer_not_found") : Wire.Ok(new JObject { ["Importo"] = customer.Credito });
        }

        private static IResult AddCredit(Call c)
        {
            Customer customer = CreditCustomer(c, c.BInt("idcliente"), c.BInt("idazienda"));
            decimal? amount = Wire.Dec(c.B("importo"));
            if (customer == null)
            {
                return Wire.Fail("Error_customer_not_found");
            }
            if (amount == null || amount <= 0)
            {
                return Wire.Fail("Error_credit_amount");
            }
            customer.Credito += amount.Value;
            c.Data.CreditMovements.Add(new CreditMovement { IdCliente = customer.IDCliente, IdAzienda = customer.ID_Azienda, Importo = amount.Value, Note = c.BStr("note"), Data = DateTime.Now });
            return Wire.Ok(new JObject { ["Importo"] = customer.Credito });
        }

        private static IResult BurnVoucher(Call c)
        {
            Customer customer = CreditCustomer(c, c.BInt("idcliente"), c.BInt("idazienda"));
            if (customer == null)
            {
                return Wire.Fail("Error_customer_not_found");
            }
            string code = c.BStr("codice")?.Trim();
            Voucher voucher = c.Data.Vouchers.FirstOrDefault(v => v.IdAzienda == customer.ID_Azienda && string.Equals(v.Codice, code, StringComparison.OrdinalIgnoreCase));
            if (voucher == null)
            {
                return Wire.Fail("Error_voucher_not_found");
            }
            if (voucher.UsedBy != null)
            {
                return Wire.Fail("Error_voucher_already_used");
            }
            voucher.UsedBy = customer.IDCliente;
            voucher.UsedAt = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
            return Wire.Ok(new JObject { ["Importo"] = voucher.Importo, ["Codice"] = voucher.Codice });
        }

        #endregion

        #region Receipts (Billy)

        /// <summary>The trip a receipt is for, when the signed-in user is its company's admin or its driver.</summary>
        private static Trip ReceiptTrip(Call c, int? idAzienda, int? idViaggio)
        {
            Trip trip = c.Data.Trip(idViaggio);
            if (trip == null || trip.ID_Azienda != idAzienda)
            {
                return null;
            }
            bool allowed = (c.User.IsAdmin && c.User.IdAzienda == trip.ID_Azienda) || (c.User.IdAutista != null && trip.ID_Autista == c.User.IdAutista);
            return allowed ? trip : null;
        }

        private static IResult ReceiptExists(Call c)
        {
            Trip trip = ReceiptTrip(c, c.QInt("idazienda"), c.QInt("idviaggio"));
            if (trip == null)
            {
                return Wire.Fail("Viaggio non trovato");
            }
            Receipt receipt = c.Data.Receipts.FirstOrDefault(r => r.IdViaggio == trip.IDViaggio);
            return Wire.Ok(new JObject { ["idFattura"] = receipt?.Numero ?? "" });
        }

        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private static IResult EmitReceipt(Call c)
        {
            Company company = c.Data.Company(c.QInt("idazienda"));
            Trip trip = ReceiptTrip(c, company?.IDAzienda, c.BInt("viaggioId"));
            string email = c.BStr("email")?.Trim();
            string lottery = c.BStr("codiceLotteria")?.Trim();
            if (trip == null)
            {
                return Wire.Fail("Viaggio non trovato");
            }
            if (!company.Billy || company.Ade == null)
            {
                return Wire.Fail("ActivateBillyErrorMessageText");
            }
            if (!trip.Concluso)
            {
                return Wire.Fail("Error_trip_not_ended");
            }
            if (c.Data.PaymentMethod(trip.ModalitaPagamento)?.Direct != true)
            {
                return Wire.Fail("Error_payment_not_direct");
            }
            if (string.IsNullOrEmpty(email) || !EmailPattern.IsMatch(email))
            {
                return Wire.Fail("UserRegistrationErrorTextEmail");
            }
            if (!string.IsNullOrEmpty(lottery) && !Regex.IsMatch(lottery, "^[A-Za-z0-9]{8}$"))
            {
                return Wire.Fail("Error_lottery_code");
            }
            if (c.Data.Receipts.Any(r => r.IdViaggio == trip.IDViaggio))
            {
                return Wire.Fail("Error_receipt_already_emitted");
            }
            int number = c.Data.Receipts.Count(r => r.IdAzienda == company.IDAzienda) + 1;
            decimal net = trip.Importo ?? 0;
            var receipt = new Receipt
            {
                Id = c.Data.NextId(c.Data.Receipts, r => r.Id),
                IdAzienda = company.IDAzienda,
                IdViaggio = trip.IDViaggio,
                Numero = $"{company.Codice}-{DateTime.Today:yyyy}-{number:00000}",
                Emesso = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified),
                Importo = Math.Round(net + net * (trip.AliquotaIva ?? company.AliquotaIva) / 100, 2),
                CodiceLotteria = string.IsNullOrEmpty(lottery) ? null : lottery.ToUpperInvariant(),
            };
            receipt.InviatoA.Add(email.ToLowerInvariant());
            c.Data.Receipts.Add(receipt);
            trip.RicevutaFiscale = true;
            return Wire.Ok(new JObject { ["idFattura"] = receipt.Numero, ["importo"] = receipt.Importo.ToString("0.00", CultureInfo.InvariantCulture) });
        }

        private static IResult SendReceipt(Call c)
        {
            Trip trip = ReceiptTrip(c, c.QInt("idazienda"), c.BInt("viaggioId"));
            string email = c.BStr("email")?.Trim();
            Receipt receipt = trip == null ? null : c.Data.Receipts.FirstOrDefault(r => r.IdViaggio == trip.IDViaggio);
            if (receipt == null)
            {
                return Wire.Fail("Error_receipt_not_found");
            }
            if (string.IsNullOrEmpty(email) || !EmailPattern.IsMatch(email))
            {
                return Wire.Fail("UserRegistrationErrorTextEmail");
            }
            receipt.InviatoA.Add(email.ToLowerInvariant());
            return Wire.Ok(new JObject { ["idFattura"] = receipt.Numero });
        }

        #endregion
    }
}
