/*
 * A grid that exposes a bindable suggestion list and tap command, and makes itself the binding
 * context of each child so child bindings resolve against those properties. A tapped item is
 * passed to the command.
 */
using System.Windows.Input;
using Xamarin.Forms;
using System.Collections.Generic;
using Melbetra.Models;
namespace Melbetra.Components;

public partial class ListSuggestions : Grid
{
	/// <summary>
	/// Two-way by default, so a value set on this control flows back to the bound source.
	/// </summary>
	public static readonly BindableProperty SuggestionsListProperty =
		BindableProperty.Create("SuggestionsList",
			typeof(IEnumerable<MelbetraSuggestion>), typeof(ListSuggestions),
			null, propertyChanged: null, defaultBindingMode: BindingMode.TwoWay);

	public static readonly BindableProperty ItemTappedCommandProperty =
		BindableProperty.Create("ItemTappedCommand", typeof(ICommand), typeof(ListSuggestions),
			null, propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

	public IEnumerable<MelbetraSuggestion> SuggestionsList
	{
		get => (IEnumerable<MelbetraSuggestion>)GetValue(SuggestionsListProperty);
		set => SetValue(SuggestionsListProperty, value);
	}

	public ICommand ItemTappedCommand
	{
		get => (ICommand)GetValue(ItemTappedCommandProperty);
		set => SetValue(ItemTappedCommandProperty, value);
	}

	public ListSuggestions()
	{
		InitializeComponent();
	}

	protected override void OnChildAdded(Element child)
	{
		base.OnChildAdded(child);
		// Overrides any inherited context, letting child bindings reach this control's properties.
		child.BindingContext = this;
	}
	protected override void OnChildRemoved(Element child, int i)
	{
		base.OnChildRemoved(child, i);
		// Clearing it detaches a removed child from this control.
		child.BindingContext = null;
	}
	void itemTapped(object sender, ItemTappedEventArgs e)
	{
		ItemTappedCommand.Execute(e.Item);
	}
}
