/*
 * A StackLayout header that exposes an icon name, a string-to-string icon color map and a tour
 * title as bindable properties. It makes itself the binding context of each child added to it, so
 * the children's bindings read those properties.
 */
using System.Collections.Generic;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
	public partial class MapTitleHeaderView : global::Xamarin.Forms.StackLayout
	{
		public static readonly BindableProperty IconProperty = BindableProperty.Create("Icon", typeof(string),
	typeof(MapTitleHeaderView));

		public string TitoloTour
		{
			get => (string)GetValue(TitoloTourProperty);
			set => SetValue(TitoloTourProperty, value);
		}
		public static readonly BindableProperty IconColorProperty = BindableProperty.Create("IconColor", typeof(Dictionary<string, string>),
typeof(MapTitleHeaderView));

		public static readonly BindableProperty TitoloTourProperty = BindableProperty.Create("TitoloTour", typeof(string),
	typeof(MapTitleHeaderView));


		public string Icon
		{
			get => (string)GetValue(IconProperty);
			set => SetValue(IconProperty, value);
		}


		public Dictionary<string, string> IconColor
		{
			get => (Dictionary<string, string>)GetValue(IconColorProperty);
			set => SetValue(IconColorProperty, value);
		}


		public MapTitleHeaderView()
		{
			InitializeComponent();
		}

		protected override void OnChildAdded(Element child)
		{
			base.OnChildAdded(child);
			// Setting the context explicitly overrides the context children would inherit from the
			// page, so their bindings target Icon, IconColor and TitoloTour.
			child.BindingContext = this;
		}

		protected override void OnChildRemoved(Element child, int oldIndex)
		{
			base.OnChildRemoved(child, oldIndex);
			// Cleared so a removed child stops reading this view's properties.
			child.BindingContext = null;
		}
	}
}
