/*
 * A horizontal-stack-style strip that shows an optional icon and one or two header/content text
 * pairs, with the content text in bold or light weight. Values arrive through bindable properties.
 * When a child is added, the strip sets itself as that child's binding context and starts
 * ReactiveUI subscriptions. These hide the icon or the second pair when their text is null or
 * empty, and switch the content fonts with IsBold. Removing a child clears its binding context and
 * disposes the subscriptions.
 */
using System;
using System.Collections.Generic;
using ReactiveUI;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class InformationStripe : StackLayout
{
    /// <summary>
    /// Defaults to null, so the icon starts hidden once the subscription below has run.
    /// </summary>
    public static readonly BindableProperty IconProperty =
        BindableProperty.Create("Icon", typeof(string), typeof(InformationStripe), null);

    public static readonly BindableProperty InfoHeader1Property =
        BindableProperty.Create("InfoHeader1", typeof(string), typeof(InformationStripe), null);

    public static readonly BindableProperty InfoHeader2Property =
        BindableProperty.Create("InfoHeader2", typeof(string), typeof(InformationStripe), null);

    public static readonly BindableProperty InfoContent1Property =
        BindableProperty.Create("InfoContent1", typeof(string), typeof(InformationStripe), null);

    public static readonly BindableProperty InfoContent2Property =
        BindableProperty.Create("InfoContent2", typeof(string), typeof(InformationStripe), null);

    /// <summary>
    /// Defaults to false, which gives the light content font.
    /// </summary>
    public static readonly BindableProperty IsBoldProperty =
        BindableProperty.Create("IsBold", typeof(bool), typeof(InformationStripe), false);

    /// <summary>
    /// Subscription handles created in OnChildAdded, then disposed and nulled in OnChildRemoved.
    /// </summary>
    IDisposable tokenIcon;
    IDisposable tokenFont;
    IDisposable tokenSecondContent;

    public string Icon
    {
        get => (string)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public string InfoHeader1
    {
        get => (string)GetValue(InfoHeader1Property);
        set => SetValue(InfoHeader1Property, value);
    }
    
    public string InfoHeader2
    {
        get => (string)GetValue(InfoHeader2Property);
        set => SetValue(InfoHeader2Property, value);
    }

    public string InfoContent1
    {
        get => (string)GetValue(InfoContent1Property);
        set => SetValue(InfoContent1Property, value);
    }

    public string InfoContent2
    {
        get => (string)GetValue(InfoContent2Property);
        set => SetValue(InfoContent2Property, value);
    }

    public bool IsBold
    {
        get => (bool)GetValue(IsBoldProperty);
        set => SetValue(IsBoldProperty, value);
    }

    public InformationStripe()
    {
        InitializeComponent();
        // Replaces the color_fill placeholder in the SVG source with the app's icon colour as hex,
        // so the icon is drawn in that colour.
        iconStripe.ReplaceStringMap = (new Dictionary<string, string> { { "color_fill", ((App)Application.Current).GetColorIcon().ToHex() } });
    }

    #region LifeCycle

    protected override void OnChildAdded(Element child)
    {
        base.OnChildAdded(child);
        // Makes the child's bindings resolve against this control's properties.
        child.BindingContext = this;

        // WhenAnyValue also emits the current value at once, so visibility and fonts are set
        // immediately rather than only on the next change.
        tokenIcon = this.WhenAnyValue(view => view.Icon)
            .Subscribe(icon =>
            {
                iconStripe.IsVisible = !string.IsNullOrEmpty(icon);
            });

        tokenFont = this.WhenAnyValue(view => view.IsBold)
            .Subscribe(b =>
            {
                infoContent1.FontFamily = b ? "MontserratBold" : "MontserratLight";
                infoContent2.FontFamily = b ? "MontserratBold" : "MontserratLight";
            });

        // The second content line follows InfoHeader2, not InfoContent2, so content without a
        // header stays hidden.
        tokenSecondContent = this.WhenAnyValue(view => view.InfoHeader2)
            .Subscribe(t =>
            {
                infoHeader2.IsVisible = !string.IsNullOrEmpty(t);
                infoContent2.IsVisible = !string.IsNullOrEmpty(t);
            });
    }

    protected override void OnChildRemoved(Element child, int i)
    {
        base.OnChildRemoved(child, i);
        child.BindingContext = null;

        // The null checks cover a removal when no subscriptions exist, such as a second removal
        // after these fields were nulled.
        tokenIcon?.Dispose();
        tokenFont?.Dispose();
        tokenSecondContent?.Dispose();

        tokenIcon = null;
        tokenFont = null;
        tokenSecondContent = null;
    }

    #endregion
}
