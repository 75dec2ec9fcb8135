// Stand-in's own record (no Xamarin.Essentials counterpart) of what a user would see happen on the
// device: each browser, file, share sheet, map, mail and call that Browser, Launcher, Share, Map,
// Email and PhoneDialer open is kept here and printed to Console.Out as one "[device] ..." line.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class DeviceLog
    {
        static readonly List<DeviceLogEntry> entries = new List<DeviceLogEntry>();

        /// <summary>What the device has shown since the start or the last Clear, oldest first (a copy).</summary>
        public static IReadOnlyList<DeviceLogEntry> Entries
        {
            get
            {
                lock (entries)
                    return entries.ToArray();
            }
        }

        public static void Clear()
        {
            lock (entries)
                entries.Clear();
        }

        internal static void Record(DeviceLogEntry entry)
        {
            lock (entries)
                entries.Add(entry);
            Console.Out.WriteLine("[device] " + entry);
        }
    }

    public sealed class DeviceLogEntry
    {
        internal DeviceLogEntry(string action, string target, string option = null, string subject = null, string body = null)
        {
            Action = action;
            Target = target;
            Option = option;
            Subject = subject;
            Body = body;
            Time = DateTimeOffset.Now;
        }

        /// <summary>"Browser.Open", "Launcher.OpenFile", "Share.Text", "Map.Open", "Email.Compose" or "PhoneDialer.Open".</summary>
        public string Action { get; }

        /// <summary>The address, file path, "lat,lng", recipients (comma separated) or number; null for a share.</summary>
        public string Target { get; }

        /// <summary>The browser launch mode or the map navigation mode.</summary>
        public string Option { get; }

        /// <summary>The share title or the mail subject.</summary>
        public string Subject { get; }

        /// <summary>The shared text or the mail body.</summary>
        public string Body { get; }

        public DateTimeOffset Time { get; }

        /// <summary>The entry on one line, e.g. "Browser.Open https://example.com (SystemPreferred)".</summary>
        public override string ToString()
        {
            var line = Action;
            if (Target != null)
                line += " " + Target;
            if (Option != null)
                line += " (" + Option + ")";
            if (Subject != null)
                line += " subject \"" + OneLine(Subject) + "\"";
            if (Body != null)
                line += " text \"" + OneLine(Body) + "\"";
            return line;
        }

        static string OneLine(string text) => text.Replace("\r\n", " / ").Replace('\n', ' ').Replace('\r', ' ');
    }
}
