// Stand-in for Syncfusion's SfSwitch and SwitchStateChangedEventArgs (assembly Syncfusion.Buttons.XForms), written from this app's callers.
// A Xamarin.Forms Switch whose state is IsOn (two-way, kept equal to IsToggled); it raises StateChanged with the
// new value whenever IsOn changes.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum VisualType
    {
        Cupertino
    }

    public class SwitchStateChangedEventArgs : EventArgs
    {
        public SwitchStateChangedEventArgs(bool newValue)
        {
            NewValue = newValue;
        }

        public bool NewValue { get; }
    }

    public class SfSwitch : Switch
    {
        public static readonly BindableProperty IsOnProperty = BindableProperty.Create(
            nameof(IsOn), typeof(bool), typeof(SfSwitch), false, BindingMode.TwoWay, propertyChanged: OnIsOnChanged);

        public static readonly BindableProperty VisualTypeProperty = BindableProperty.Create(
            nameof(VisualType), typeof(VisualType), typeof(SfSwitch), VisualType.Cupertino);

        public SfSwitch()
        {
            Toggled += (sender, e) => IsOn = e.Value;
        }

        public bool IsOn
        {
            get => (bool)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }

        public VisualType VisualType
        {
            get => (VisualType)GetValue(VisualTypeProperty);
            set => SetValue(VisualTypeProperty, value);
        }

        public event EventHandler<SwitchStateChangedEventArgs> StateChanged;

        /// <summary>The user flips the switch: sets IsOn, which raises StateChanged when the value changes.</summary>
        public void RaiseStateChanged(bool isOn)
        {
            IsOn = isOn;
        }

        private static void OnIsOnChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var sfSwitch = (SfSwitch)bindable;
            var isOn = (bool)newValue;
            sfSwitch.IsToggled = isOn;
            sfSwitch.StateChanged?.Invoke(sfSwitch, new SwitchStateChangedEventArgs(isOn));
        }
    }
}
