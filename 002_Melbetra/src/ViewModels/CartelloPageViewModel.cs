/*
 * Builds the address of a sign view from the trip API base URL and a sign path passed in at
 * construction. Both values are exposed as bindable properties, and the URL is fixed once in the
 * constructor.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;
using Nostromo;
using Nostromo.Interfaces;
using Nostromo.Navigation;
using Nostromo.Services;
using Nostromo.Factories;
using Melbetra.Models;
using Melbetra.Services;

namespace Melbetra.ViewModels
{
	public class CartelloPageViewModel : BaseRegistrationViewModel
	{
		public ClientiModel Cliente { get; set; }

        string urlCartello;
		public string UrlCartello
		{
			get { return urlCartello; }
			set { this.RaiseAndSetIfChanged(ref urlCartello, value); }
		}

        public string cartelloPath;
        public string CartelloPath
        {
            get
            {
                return cartelloPath;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref cartelloPath, value);
            }
        }

        public CartelloPageViewModel(string cartellopath)
		{
            CartelloPath = cartellopath;
            // The path is concatenated as-is. For example, a path of "a.pdf" gives the base URL
            // followed by "/Cartello?cartello=a.pdf". Changing CartelloPath later does not rebuild
            // UrlCartello.
            var url = Globals.MelbetraViaggiAPIUrl + "/Cartello?cartello=" + CartelloPath;
            UrlCartello = url;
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
