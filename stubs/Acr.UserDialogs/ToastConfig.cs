// Stand-in for Acr.UserDialogs' ToastConfig and ToastPosition (assembly Acr.UserDialogs), written
// from this app's callers: new ToastConfig(message) { BackgroundColor, MessageTextColor } in the
// view-models, and the defaults DefaultActionTextColor, DefaultBackgroundColor, DefaultDuration and
// DefaultPosition = ToastPosition.Bottom set by SyncPageViewModel. A new toast takes the defaults
// that are not set on it; the text screen prints only its message.
using System;
using System.Drawing;

namespace Acr.UserDialogs
{
    public enum ToastPosition
    {
        Bottom
    }

    public class ToastConfig
    {
        public static Color? DefaultActionTextColor { get; set; }
        public static Color? DefaultBackgroundColor { get; set; }
        public static TimeSpan DefaultDuration { get; set; }
        public static ToastPosition DefaultPosition { get; set; }

        public ToastConfig(string message)
        {
            Message = message;
            BackgroundColor = DefaultBackgroundColor;
            ActionTextColor = DefaultActionTextColor;
            Duration = DefaultDuration;
            Position = DefaultPosition;
        }

        public Color? BackgroundColor { get; set; }
        public Color? MessageTextColor { get; set; }

        internal string Message { get; }
        internal Color? ActionTextColor { get; }
        internal TimeSpan Duration { get; set; }
        internal ToastPosition Position { get; }
    }
}
