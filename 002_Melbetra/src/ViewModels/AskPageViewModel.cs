/*
 * Backs a modal prompt that shows a question and a list of possible answers. When an answer is
 * chosen, the modal is closed first and only then is the caller's async callback run with that
 * answer string.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using ReactiveUI;
using Nostromo;
using Nostromo.Interfaces;
using Nostromo.Navigation;
using Nostromo.Services;
using Nostromo.Factories;
using Melbetra.Models;

namespace Melbetra.ViewModels
{
	public class AskPageViewModel : BaseViewModel
	{
		public ICommand ButtonCommand { get; set; }

        private List<string> responses { get; set; }
		public List<string> Responses
		{
			get => responses;
			set
			{
				responses = value;
                this.RaisePropertyChanged(nameof(Responses));
			}
		}

        private string question { get; set; }
		public string Question
		{
			get => question;
			set
			{
				question = value;
                this.RaisePropertyChanged(nameof(Question));
			}
		}

        public AskPageViewModel(string question, List<string> responses, Func<string, Task> buttonAction)

		{
			Responses = responses;
			Question = question;
            // The command parameter is the chosen response text. Because the pop is awaited first,
            // the callback runs after the prompt is gone, and if the pop throws, the callback is
            // never invoked.
            ButtonCommand = ReactiveUI.ReactiveCommand.CreateFromTask(async (string res) => {
                await Navigator.PopModalAsync();
                await buttonAction.Invoke(res);
            });
		}

		public override void Load()
		{
			base.Load();
		}

		public override async Task Appearing()
		{
			await base.Appearing();
		}
	}
}
