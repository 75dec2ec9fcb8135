using System;
using System.Linq;
using Xamarin.Forms;

namespace Melbetra.Effects
{
    /// <summary>
    /// Attached properties that give a view a background, an outline and rounded corners drawn by
    /// the platform. Setting HasRoundedBorders to true attaches the routing effect
    /// "Melbetra.BorderRadiusEffect"; the platform effect exported under that id reads the other
    /// values from the view and draws them (on Android through Droid/Renderers/BorderRenderer). With
    /// no platform effect registered the values are only held on the view.
    /// </summary>
    public static class BorderRadiusEffect
    {
        /// <summary>The resolution group the platform effect is exported in.</summary>
        public const string ResolutionGroupName = "Melbetra";

        /// <summary>The name the platform effect is exported with.</summary>
        public const string EffectName = "BorderRadiusEffect";

        /// <summary>The corners that get the radius; BorderRenderer rounds all of them only when every bit of All is set.</summary>
        [Flags]
        public enum CornerFlags
        {
            TopLeft = 1,
            TopRight = 2,
            BottomLeft = 4,
            BottomRight = 8,
            All = TopLeft | TopRight | BottomLeft | BottomRight
        }

        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(BorderRadiusEffect), Color.Default);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.CreateAttached("BorderColor", typeof(Color), typeof(BorderRadiusEffect), Color.Default);

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.CreateAttached("BorderWidth", typeof(double), typeof(BorderRadiusEffect), 0d);

        public static readonly BindableProperty HasRoundedBordersProperty =
            BindableProperty.CreateAttached("HasRoundedBorders", typeof(bool), typeof(BorderRadiusEffect), false, propertyChanged: OnHasRoundedBordersChanged);

        public static readonly BindableProperty RadiusProperty =
            BindableProperty.CreateAttached("Radius", typeof(double), typeof(BorderRadiusEffect), 0d);

        public static readonly BindableProperty CornersProperty =
            BindableProperty.CreateAttached("Corners", typeof(CornerFlags), typeof(BorderRadiusEffect), CornerFlags.All);

        public static Color GetBackgroundColor(BindableObject view) => (Color)view.GetValue(BackgroundColorProperty);

        public static void SetBackgroundColor(BindableObject view, Color value) => view.SetValue(BackgroundColorProperty, value);

        public static Color GetBorderColor(BindableObject view) => (Color)view.GetValue(BorderColorProperty);

        public static void SetBorderColor(BindableObject view, Color value) => view.SetValue(BorderColorProperty, value);

        public static double GetBorderWidth(BindableObject view) => (double)view.GetValue(BorderWidthProperty);

        public static void SetBorderWidth(BindableObject view, double value) => view.SetValue(BorderWidthProperty, value);

        public static bool GetHasRoundedBorders(BindableObject view) => (bool)view.GetValue(HasRoundedBordersProperty);

        public static void SetHasRoundedBorders(BindableObject view, bool value) => view.SetValue(HasRoundedBordersProperty, value);

        public static double GetRadius(BindableObject view) => (double)view.GetValue(RadiusProperty);

        public static void SetRadius(BindableObject view, double value) => view.SetValue(RadiusProperty, value);

        public static CornerFlags GetCorners(BindableObject view) => (CornerFlags)view.GetValue(CornersProperty);

        public static void SetCorners(BindableObject view, CornerFlags value) => view.SetValue(CornersProperty, value);

        /// <summary>
        /// Adds the routing effect once when the borders are switched on and removes it when they
        /// are switched off. The platform effect follows later changes of the other properties
        /// through the view's PropertyChanged.
        /// </summary>
        static void OnHasRoundedBordersChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Element element))
            {
                return;
            }
            var effect = element.Effects.OfType<BorderRoutingEffect>().FirstOrDefault();
            if ((bool)newValue && effect == null)
            {
                element.Effects.Add(new BorderRoutingEffect());
            }
            else if (!(bool)newValue && effect != null)
            {
                element.Effects.Remove(effect);
            }
        }

        /// <summary>
        /// Resolves to the platform effect registered as "Melbetra.BorderRadiusEffect", or to
        /// Xamarin.Forms' empty effect where none is registered.
        /// </summary>
        public class BorderRoutingEffect : RoutingEffect
        {
            public BorderRoutingEffect() : base(ResolutionGroupName + "." + EffectName)
            {
            }
        }
    }
}
