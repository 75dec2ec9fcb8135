// Stand-in for the codes a camera would read through ZXing.Net.Mobile (assembly
// ZXing.Net.Mobile.Forms): no part of the real library. The host (stubs/Phone) and the tests queue
// codes here; each MobileBarcodeScanner.Scan takes the next one.
using System.Collections.Concurrent;

namespace ZXing.Mobile
{
    public static class ScanAnswers
    {
        private static readonly ConcurrentQueue<string> Codes = new ConcurrentQueue<string>();

        /// <summary>Queues the text of the next code scanned.</summary>
        public static void Enqueue(string text)
        {
            Codes.Enqueue(text);
        }

        /// <summary>Forgets the queued codes.</summary>
        public static void Clear()
        {
            while (Codes.TryDequeue(out _))
            {
            }
        }

        internal static bool TryNext(out string text)
        {
            return Codes.TryDequeue(out text);
        }
    }
}
