// Device stand-in for Xamarin.Essentials' Share and ShareTextRequest, written from this app's
// caller (BookingConfermaViewModel: Share.RequestAsync(new ShareTextRequest { Title, Text })).
// The share sheet is recorded in DeviceLog and printed.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            if (string.IsNullOrEmpty(request.Text))
                throw new ArgumentException("There is no text to share.", nameof(request));

            DeviceLog.Record(new DeviceLogEntry("Share.Text", null, subject: request.Title ?? string.Empty, body: request.Text));
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }

        public string Text { get; set; }
    }
}
