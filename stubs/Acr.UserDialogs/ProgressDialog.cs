// Stand-in for Acr.UserDialogs' IProgressDialog (assembly Acr.UserDialogs), written from this app's
// callers: the dialog returned by UserDialogs.Instance.Loading(...) is disposed by using blocks, or
// hidden with Hide() / disposed with Dispose() (BookingConferma, DettagliFatturazioneAdmin and other
// view-models). Shown and hidden states are printed as [loading] lines.
using System;

namespace Acr.UserDialogs
{
    public interface IProgressDialog : IDisposable
    {
        void Hide();
    }

    internal sealed class ProgressDialog : IProgressDialog
    {
        private readonly string title;
        private bool shown;

        public ProgressDialog(string title)
        {
            this.title = title;
        }

        public void Show()
        {
            if (shown)
                return;
            shown = true;
            DialogAnswers.Show(string.IsNullOrEmpty(title) ? "[loading]" : "[loading] " + title);
        }

        public void Hide()
        {
            if (!shown)
                return;
            shown = false;
            DialogAnswers.Show("[loading] done");
        }

        public void Dispose()
        {
            Hide();
        }
    }
}
