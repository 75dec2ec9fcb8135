// Stand-in for the pictures and videos the user would take or pick through Plugin.Media (assembly
// Plugin.Media): no part of the real library. The host (stubs/Phone) and the tests queue file paths
// here; each take or pick of CrossMedia.Current takes the next one.
using System;
using System.Collections.Concurrent;
using System.IO;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class MediaAnswers
    {
        private static readonly ConcurrentQueue<string> Paths = new ConcurrentQueue<string>();

        /// <summary>Queues an existing file as the next photo or video taken or picked.</summary>
        public static void Enqueue(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("No such file to give as a photo or video.", path);
            Paths.Enqueue(Path.GetFullPath(path));
        }

        /// <summary>Forgets the queued files.</summary>
        public static void Clear()
        {
            while (Paths.TryDequeue(out _))
            {
            }
        }

        internal static MediaFile Next(string what)
        {
            if (!Paths.TryDequeue(out var path))
            {
                Console.Out.WriteLine("[camera] " + what + ": cancelled");
                return null;
            }
            Console.Out.WriteLine("[camera] " + what + ": " + path);
            return new MediaFile(path);
        }
    }
}
