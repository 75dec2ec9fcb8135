// Stand-in for ZXing.Net.Mobile's scanner (assembly ZXing.Net.Mobile.Forms; namespaces ZXing.Mobile
// and ZXing), written from this app's callers: new MobileBarcodeScanner().Scan(new
// MobileBarcodeScanningOptions { DisableAutofocus, TryHarder, UseNativeScanning }) and the result's
// Text (ScanQRInfoViewModel, RichiestaUtenteAziendaleViewModel). Each scan reads the next code queued
// in ScanAnswers, or gives null (the user cancelled) when none is queued, and prints a [scanner] line.
using System;
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            if (!ScanAnswers.TryNext(out var text))
            {
                Console.Out.WriteLine("[scanner] cancelled");
                return Task.FromResult<Result>(null);
            }
            Console.Out.WriteLine("[scanner] read: " + text);
            return Task.FromResult(new Result(text));
        }
    }

    /// <summary>How the camera looks for a code; a code given from outside needs none of it.</summary>
    public class MobileBarcodeScanningOptions
    {
        public bool DisableAutofocus { get; set; }
        public bool TryHarder { get; set; }
        public bool UseNativeScanning { get; set; }
    }
}

namespace ZXing
{
    /// <summary>A code read by the scanner.</summary>
    public class Result
    {
        internal Result(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
