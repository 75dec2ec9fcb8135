// Device stand-in for Xamarin.Essentials' Email, written from this app's caller
// (RichiestaUtenteAziendaleViewModel: Email.ComposeAsync(subject, body, "address")). The mail
// composer opening is recorded in DeviceLog and printed.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Email
    {
        public static Task ComposeAsync(string subject, string body, params string[] to)
        {
            var recipients = string.Join(", ", to ?? Array.Empty<string>());
            DeviceLog.Record(new DeviceLogEntry("Email.Compose", recipients, subject: subject ?? string.Empty, body: body ?? string.Empty));
            return Task.CompletedTask;
        }
    }
}
