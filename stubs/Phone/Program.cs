// Phone stand-in (stubs/Phone): the program. It starts the back-end stand-in (unless MELBETRA_SERVER
// names a server already running), points the app at it, starts the app as the phone does, and runs
// the text screen on the standard input and output.
using System;
using System.IO;
using System.Threading;

namespace Phone
{
    public static class Program
    {
        public const string Usage =
            "dotnet run --project stubs/Phone -- [--appdata <folder>] [--notify <type> [trip id] [url]]";

        public static int Main(string[] args)
        {
            string notification = null;
            string viaggioId = null;
            string url = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--appdata" when i + 1 < args.Length:
                        Environment.SetEnvironmentVariable("PHONE_APPDATA", Path.GetFullPath(args[++i]));
                        break;
                    case "--notify" when i + 1 < args.Length:
                        notification = args[++i];
                        viaggioId = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : null;
                        url = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : null;
                        break;
                    default:
                        Console.WriteLine(Usage);
                        return 2;
                }
            }

            using (Backend.Start())
            using (Phone phone = Phone.Start())
            {
                var screen = new Screen(phone);
                var shown = new AutoResetEvent(false);
                string printed = null;
                phone.PageShown += page =>
                {
                    printed = Screen.Describe(page);
                    Console.WriteLine(printed);
                    shown.Set();
                };
                var printer = new Thread(() =>
                {
                    while (true)
                    {
                        shown.WaitOne();
                        phone.MainThread.WaitIdle(TimeSpan.FromSeconds(30));
                        string now = screen.Describe();
                        if (now != printed)
                        {
                            printed = now;
                            Console.WriteLine(now);
                        }
                        Console.WriteLine($"> {Screen.Help}");
                    }
                }) { IsBackground = true };
                printer.Start();

                // As MainActivity hands the tapped notification to the app right after loading it.
                if (notification != null)
                {
                    phone.Notify(notification == "none" ? null : notification, viaggioId, url);
                }

                string line;
                while ((line = Console.ReadLine()) != null && screen.Execute(line))
                {
                }
            }
            return 0;
        }
    }
}
