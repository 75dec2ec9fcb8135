/*
 * A reusable view that shows a list of MarketplaceCellModel items and exposes, as bindable
 * properties, the list, a refresh flag and several commands, so a hosting page can drive it
 * through bindings. Each child added to the view gets the view itself as its binding context,
 * which lets the XAML markup bind directly to these properties. A tap on a list item passes that
 * item's Id to TapItemCommand.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using System.Windows.Input;

namespace Melbetra.Components
{
	public partial class MarketplaceViaggiListView : ContentView
	{
		#region Proprietà

		/// <summary>
		/// Runs when an item is tapped and receives the model's Id, not the model itself; when left
		/// null, taps do nothing.
		/// </summary>
		public static readonly BindableProperty TapItemCommandProperty = BindableProperty.Create(
			 propertyName: "TapItemCommand",
			 returnType: typeof(ICommand),
			 declaringType: typeof(MarketplaceViaggiListView),
			 defaultValue: default(ICommand),
			 defaultBindingMode: BindingMode.OneWay);
		public ICommand TapItemCommand
		{
			get { return (ICommand)GetValue(TapItemCommandProperty); }
			set { SetValue(TapItemCommandProperty, value); }
		}

		/// <summary>
		/// A OneWay property that defaults to false, so the parent sets it and the view does not
		/// report changes back.
		/// </summary>
		public static readonly BindableProperty IsViaggiRefreshingProperty = BindableProperty.Create(
			 propertyName: "IsViaggiRefreshing",
			 returnType: typeof(bool),
			 declaringType: typeof(MarketplaceViaggiListView),
			 defaultValue: default(bool),
			 defaultBindingMode: BindingMode.OneWay);
		public bool IsViaggiRefreshing
		{
			get { return (bool)GetValue(IsViaggiRefreshingProperty); }
			set { SetValue(IsViaggiRefreshingProperty, value); }
		}

		public static readonly BindableProperty RefreshViaggiCommandProperty = BindableProperty.Create(
			 propertyName: "RefreshViaggiCommand",
			 returnType: typeof(ICommand),
			 declaringType: typeof(MarketplaceViaggiListView),
			 defaultValue: default(ICommand),
			 defaultBindingMode: BindingMode.OneWay);
		public ICommand RefreshViaggiCommand
		{
			get { return (ICommand)GetValue(RefreshViaggiCommandProperty); }
			set { SetValue(RefreshViaggiCommandProperty, value); }
		}

		public static readonly BindableProperty TornaAllaHomeCommandProperty = BindableProperty.Create(
			 propertyName: "TornaAllaHomeCommand",
			 returnType: typeof(ICommand),
			 declaringType: typeof(MarketplaceViaggiListView),
			 defaultValue: default(ICommand),
			 defaultBindingMode: BindingMode.OneWay);
		public ICommand TornaAllaHomeCommand
		{
			get { return (ICommand)GetValue(TornaAllaHomeCommandProperty); }
			set { SetValue(TornaAllaHomeCommandProperty, value); }
		}

		public static readonly BindableProperty ManageNotificheCommandProperty = BindableProperty.Create(
			 propertyName: "ManageNotificheCommand",
			 returnType: typeof(ICommand),
			 declaringType: typeof(MarketplaceViaggiListView),
			 defaultValue: default(ICommand),
			 defaultBindingMode: BindingMode.OneWay);
		public ICommand ManageNotificheCommand
		{
			get { return (ICommand)GetValue(ManageNotificheCommandProperty); }
			set { SetValue(ManageNotificheCommandProperty, value); }
		}

		/// <summary>
		/// The items to display; the property-changed callback currently does no work, so updates
		/// reach the list only through bindings in the markup.
		/// </summary>
		public static readonly BindableProperty ViaggiProperty = BindableProperty.Create(
			 propertyName: "Viaggi",
			 returnType: typeof(IList<Models.MarketplaceCellModel>),
			 declaringType: typeof(MarketplaceViaggiListView),
			 defaultValue: default(IList<Models.MarketplaceCellModel>),
			 defaultBindingMode: BindingMode.OneWay,
			 propertyChanged: viaggiChanged);
		public IList<Models.MarketplaceCellModel> Viaggi
		{
			get { return (IList<Models.MarketplaceCellModel>)GetValue(ViaggiProperty); }
			set { SetValue(ViaggiProperty, value); }
		}

		private static void viaggiChanged(BindableObject bindable, object oldValue, object newValue)
		{

		}

		/// <summary>
		/// Has no change notification, so its value must exist before bindings are evaluated.
		/// </summary>
		public Dictionary<string, string> IconColor { get; set; }
		#endregion

		public MarketplaceViaggiListView()
		{
			// Built before InitializeComponent so that bindings created while the markup loads
			// find the key "color_fill" already set.
			IconColor = new Dictionary<string, string>()
			{
				{"color_fill", ( (App)Application.Current).GetColorIcon().ToHex() }
			};
			InitializeComponent();
		}

		protected override void OnChildAdded(Element child)
		{
			base.OnChildAdded(child);
			// Makes child bindings resolve against this view's properties rather than against the
			// parent page's binding context.
			child.BindingContext = this;
		}

		protected override void OnChildRemoved(Element child, int i)
		{
			base.OnChildRemoved(child, i);
			// Clears the context that was set when the child was added.
			child.BindingContext = null;
		}

		private void adminList_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
		{
			// Taps on any other kind of item data are ignored.
			if (e.ItemData is Models.MarketplaceCellModel)
			{
				var model = e.ItemData as Models.MarketplaceCellModel;
				// When the command is null, the ?? false yields false, so Execute is never called
				// on a null command.
				if (TapItemCommand?.CanExecute(model.Id) ?? false)
					TapItemCommand.Execute(model.Id);
			}
		}
	}
}
