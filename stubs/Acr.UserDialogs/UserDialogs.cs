// Stand-in for Acr.UserDialogs (assembly Acr.UserDialogs), written from this app's callers:
// UserDialogs.Instance.Loading(...) (using blocks, Hide, Dispose), AlertAsync(message[, title]),
// ConfirmAsync(message, title, okText, cancelText, token), ActionSheetAsync(title, cancel,
// destructive, token, params buttons), Toast(ToastConfig) and Toast(message, duration) in the
// view-models. Each dialog is printed as one line; confirm and action-sheet answers come from
// DialogAnswers.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>The one dialog service of the app.</summary>
    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new TextDialogs();
    }

    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);

        Task AlertAsync(string message, string title = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);

        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);

        void Toast(ToastConfig cfg);

        void Toast(string message, TimeSpan? dismissTimer = null);
    }

    /// <summary>Only passed as null by the app: the loading overlay has no mask here.</summary>
    public enum MaskType
    {
    }

    /// <summary>Dialogs on the text screen: each shown dialog is one line in DialogAnswers' log.</summary>
    internal sealed class TextDialogs : IUserDialogs
    {
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new ProgressDialog(title);
            if (show)
                dialog.Show();
            return dialog;
        }

        public Task AlertAsync(string message, string title = null)
        {
            DialogAnswers.Show("[alert] " + Titled(title, message));
            return Task.CompletedTask;
        }

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            okText = okText ?? "OK";
            cancelText = cancelText ?? "Cancel";
            var line = $"[confirm] {Titled(title, message)} ({okText}/{cancelText})";
            DialogAnswers.Show(line);

            var answer = (await DialogAnswers.Ask(line, cancelToken))?.Trim();
            var ok = answer != null
                     && (Same(answer, okText) || Same(answer, "ok") || Same(answer, "yes") || Same(answer, "true"));
            DialogAnswers.Show("[confirm] answered: " + (ok ? okText : cancelText));
            return ok;
        }

        public async Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            buttons = buttons ?? new string[0];
            var line = "[action sheet] " + (string.IsNullOrEmpty(title) ? "" : title + ":");
            for (var i = 0; i < buttons.Length; i++)
                line += (i == 0 ? " " : ", ") + (i + 1) + ") " + buttons[i];
            if (destructive != null)
                line += "; destructive: " + destructive;
            if (cancel != null)
                line += "; cancel: " + cancel;
            DialogAnswers.Show(line);

            var answer = (await DialogAnswers.Ask(line, cancelToken))?.Trim();
            var choice = Choose(answer, cancel, destructive, buttons);
            DialogAnswers.Show("[action sheet] chose: " + (choice ?? "(nothing)"));
            return choice;
        }

        public void Toast(ToastConfig cfg)
        {
            DialogAnswers.Show("[toast] " + cfg.Message);
        }

        public void Toast(string message, TimeSpan? dismissTimer = null)
        {
            var cfg = new ToastConfig(message);
            if (dismissTimer.HasValue)
                cfg.Duration = dismissTimer.Value;
            Toast(cfg);
        }

        /// <summary>An option's text or 1-based number gives that option; the cancel or destructive
        /// text gives itself; anything else (or no answer) is a dismissal and gives the cancel text.</summary>
        private static string Choose(string answer, string cancel, string destructive, string[] buttons)
        {
            if (answer == null)
                return cancel;
            if (int.TryParse(answer, out var number) && number >= 1 && number <= buttons.Length)
                return buttons[number - 1];
            foreach (var button in buttons)
                if (Same(answer, button))
                    return button;
            if (destructive != null && Same(answer, destructive))
                return destructive;
            return cancel;
        }

        private static string Titled(string title, string message)
        {
            return string.IsNullOrEmpty(title) ? message : title + ": " + message;
        }

        private static bool Same(string a, string b)
        {
            return b != null && string.Equals(a, b.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
