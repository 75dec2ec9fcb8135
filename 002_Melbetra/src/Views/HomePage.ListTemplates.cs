/*
 * Builds the data templates for the home page's lists: one makes a HomePageCell per item, bound to
 * its icon, Titolo, Descrizione, IsEnabled and Command; the other makes a StoricoViaggioCell. The
 * cell style comes from a lookup that checks page resources before application ones.
 */
using System.Reactive.Linq;
using Melbetra.Components;
using Melbetra.Effects;
using Melbetra.ViewModels;
using Nostromo;
using Rg.Plugins.Popup.Extensions;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    public partial class HomePage : MasterDetailPage
    {
        private DataTemplate CreateHomeMenuItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new HomePageCell();
                // Dynamic resources follow later changes to these keys, while the style below is
                // read once per cell.
                cell.SetDynamicResource(Grid.ColumnSpacingProperty, "rcm_HomePageGridSpacing");
                cell.SetValue(Grid.RowSpacingProperty, 0d);
                cell.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");
                cell.SetDynamicResource(VisualElement.HeightRequestProperty, "rcm_HomePageGridImageHeight");
                cell.Style = FindStaticResource("homePageBox") as Style;
                cell.SetBinding(HomePageCell.IconSourceProperty, "Icon");
                cell.SetBinding(HomePageCell.TitleTextProperty, "Titolo");
                cell.SetBinding(HomePageCell.ContentTextProperty, "Descrizione");

                // Bindings resolve against each item, so a tap anywhere on the cell runs that
                // item's Command.
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, "Command");
                cell.GestureRecognizers.Add(tap);

                return new ViewCell { View = cell };
            });
        }

        private DataTemplate CreateStoricoViaggioTemplate()
        {
            return new DataTemplate(() => new StoricoViaggioCell());
        }

        private object FindStaticResource(string key)
        {
            // Page resources take precedence over application resources with the same key; a key
            // found in neither returns null, so the cell gets no style.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
