using System;
using Melbetra.Helpers;
using Melbetra.Models;
using Newtonsoft.Json;
using Xunit;

namespace Melbetra.Tests
{
    /// <summary>The rules of the app's core that the booking, history and admin jobs rest on.</summary>
    public class CoreRulesTests
    {
        [Fact]
        public void TheTripStatusIsTheMostAdvancedFlag()
        {
            // Concluso outranks InCorso and Prenotato when all three are set, so a finished trip
            // never reads as running or booked.
            Assert.Equal(ViaggiStatus.Terminato, ViaggiStatusHelper.GetStatusViaggio(new ViaggiModel { Concluso = true, InCorso = true, Prenotato = true }));
            // InCorso outranks the driver's confirmation.
            Assert.Equal(ViaggiStatus.InCorso, ViaggiStatusHelper.GetStatusViaggio(new ViaggiModel { InCorso = true, ViaggioConfermatoAutista = true }));
            // Assigned needs both a driver and a vehicle.
            Assert.Equal(ViaggiStatus.Prenotato, ViaggiStatusHelper.GetStatusViaggio(new ViaggiModel { ID_Autista = 11, Prenotato = true }));
            Assert.Equal(ViaggiStatus.Assegnato, ViaggiStatusHelper.GetStatusViaggio(new ViaggiModel { ID_Autista = 11, Mezzo = "AB123CD" }));
            // An ID_Autista of 0 counts as no driver, so a vehicle alone leaves the trip Inserito.
            Assert.Equal(ViaggiStatus.Inserito, ViaggiStatusHelper.GetStatusViaggio(new ViaggiModel { ID_Autista = 0, Mezzo = "AB123CD" }));
        }

        [Fact]
        public void ForTheAdminAReceivedTripWaitingForAcceptanceIsToAccept()
        {
            // A shared trip that was sent and received waits for the admin, even though it is
            // already concluded.
            var received = new ViaggiModel { StatoCondiviso = (int)StatoConDiviso.Inviato, Ricevuto = true, Concluso = true };
            Assert.Equal(ViaggiStatus.DaAccettare, ViaggiStatusHelper.GetStatusViaggioAdmin(received));
            // The same trip reads as Terminato outside the admin view.
            Assert.Equal(ViaggiStatus.Terminato, ViaggiStatusHelper.GetStatusViaggio(received));
            // Without Ricevuto, the admin sees the concluded trip as Terminato.
            Assert.Equal(ViaggiStatus.Terminato, ViaggiStatusHelper.GetStatusViaggioAdmin(new ViaggiModel { StatoCondiviso = (int)StatoConDiviso.Inviato, Concluso = true }));
        }

        [Fact]
        public void ATripsDateAndTimeChangeApart()
        {
            var viaggio = new ViaggiModel { Data = new DateTime(2026, 3, 10, 9, 45, 30) };
            viaggio.Dt = new DateTime(2026, 4, 2, 18, 0, 0);
            // Only the date of Data changes here; the time 09:45:30 stays.
            Assert.Equal(new DateTime(2026, 4, 2, 9, 45, 30), viaggio.Data);
            // The day part of this TimeSpan is dropped: Data stays on 2 April, at 07:15.
            viaggio.Ora = new TimeSpan(1, 7, 15, 0);
            Assert.Equal(new DateTime(2026, 4, 2, 7, 15, 0), viaggio.Data);

            viaggio.Durata = new TimeSpan(2, 30, 0);
            // Tot_H is the duration in decimal hours: 2 h 30 min gives 2.5.
            Assert.Equal(2.5m, viaggio.Tot_H);
            viaggio.DataFine = null;
            // A null DataFine reads back as DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, viaggio.DataFine);
        }

        [Fact]
        public void TheInvoiceFileNameIsReadFromItsHeaderQuotedOrNot()
        {
            Assert.Equal("FT-0001.pdf", new ContentDisposition("attachment; filename=\"FT-0001.pdf\"").FileName);
            Assert.Equal("FT-0001.pdf", new ContentDisposition("attachment; filename=FT-0001.pdf").FileName);
            // With no parameters, the whole value is the disposition type.
            Assert.Equal("inline", new ContentDisposition("inline").Type);
        }

        [Fact]
        public void UnknownCurrenciesFallBackToTheEuro()
        {
            // The lookup ignores case.
            Assert.Equal("£", CurrencyHelper.GetCurrencySymbol("gbp"));
            // Any code not known falls back to the euro sign.
            Assert.Equal("€", CurrencyHelper.GetCurrencySymbol("JPY"));
            Assert.Equal(ValuteListini.EUR, CurrencyHelper.GetValutaFromString("JPY"));
            Assert.Equal(ValuteListini.USD, CurrencyHelper.GetValutaFromString("usd"));
        }

        [Fact]
        public void ARouteTakesTheLegsDistanceAndTheSumOfItsSteps()
        {
            var route = JsonConvert.DeserializeObject<JsRoute>(
                "{\"routes\":[{\"legs\":[{\"distance\":{\"value\":12500},\"steps\":[{\"duration\":{\"value\":600}},{\"duration\":{\"value\":300}}]}]}]}");
            // The distance is the leg's own value, 12500, not a sum over the steps.
            Assert.Equal(12500m, MapRouteHelper.GetTotalDistanceFromResponse(route));
            // The steps' durations add up: 600 + 300 s = 900 s = 15 minutes.
            Assert.Equal(TimeSpan.FromMinutes(15), MapRouteHelper.GetTotalDurationFromResponse(route));
            // A null response gives a zero duration rather than an exception.
            Assert.Equal(TimeSpan.Zero, MapRouteHelper.GetTotalDurationFromResponse(null));
        }
    }
}
