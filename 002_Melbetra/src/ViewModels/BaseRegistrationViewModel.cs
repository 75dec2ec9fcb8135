/*
 * Holds the bindable text and visibility state that registration screens share: two title lines, a
 * subtitle, an optional link label, an error message and a bottom button. Each setter goes through
 * ReactiveUI's RaiseAndSetIfChanged, so bound views are notified only when a value actually
 * differs. ErrorVisible is derived from the error message, so a view can bind the message and the
 * visibility separately without keeping them in sync itself. NavigateNextCommand and
 * OptionalLinkCommand are not assigned here; whoever uses the class sets them.
 */
using Melbetra.Authentication;
using Melbetra.Models;

using ReactiveUI;

using System;
using System.Windows.Input;

namespace Melbetra.ViewModels
{
    public class BaseRegistrationViewModel : BaseViewModel
    {
        private string titleFirstLine;
        private string titleSecondLine;
        private string subtitle;
        private string optionLink;

        private string errorMessage;
        /// <summary>
        /// Starts false to match the initial null error message.
        /// </summary>
        private bool errorVisible = false;

        private string buttonAvantiText;

        public ICommand NavigateNextCommand { get; set; }
        public ICommand OptionalLinkCommand { get; set; }

        public string TitleFirstLine
        {
            get { return titleFirstLine; }
            set { this.RaiseAndSetIfChanged(ref titleFirstLine, value); }
        }

        public string TitleSecondLine
        {
            get { return titleSecondLine; }
            set { this.RaiseAndSetIfChanged(ref titleSecondLine, value); }
        }

        public string Subtitle
        {
            get { return subtitle; }
            set { this.RaiseAndSetIfChanged(ref subtitle, value); }
        }

        public string OptionLink
        {
            get { return optionLink; }
            set { this.RaiseAndSetIfChanged(ref optionLink, value); }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            // ErrorVisible is recomputed after the message is stored: "Email required" shows the
            // error, while null or "" hides it.
            set { this.RaiseAndSetIfChanged(ref errorMessage, value);  ErrorVisible = !String.IsNullOrEmpty(value); }
        }

        public bool ErrorVisible
        {
            get { return errorVisible; }
            set { this.RaiseAndSetIfChanged(ref errorVisible, value);}
        }

        /// <summary>
        /// Changing the button text also refreshes ErrorVisible from the current error message, so
        /// the error stays visible only while a message is set.
        /// </summary>
        public string ButtonAvantiText
        {
            get { return buttonAvantiText; }
            set { ErrorVisible = !String.IsNullOrEmpty(errorMessage); this.RaiseAndSetIfChanged(ref buttonAvantiText, value); }
        }

        /// <summary>
        /// Starts true, so the bottom button is shown until something sets this to false.
        /// </summary>
        bool bottomButtonVisible = true;
        public bool BottomButtonVisible
        {
            get { return bottomButtonVisible; }
            set { this.RaiseAndSetIfChanged(ref bottomButtonVisible, value); }
        }


    }
}
