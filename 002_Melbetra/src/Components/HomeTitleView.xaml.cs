/*
 * Grid-based title view that exposes a bindable command and runs it when its tap gesture fires,
 * provided the command allows it. Each child added to the grid gets the view itself as binding
 * context, so child bindings resolve against its properties; removed children have that context
 * cleared.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    public partial class HomeTitleView : Grid
    {
        public static readonly BindableProperty IconTapCommandProperty =
            BindableProperty.Create(nameof(IconTapCommand), typeof(ICommand), typeof(HomeTitleView));

        public HomeTitleView()
        {
            InitializeComponent();
        }

        public ICommand IconTapCommand
        {
            set => SetValue(IconTapCommandProperty, value);
            get => (ICommand)GetValue(IconTapCommandProperty);
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // A null command, or one whose CanExecute returns false, makes the tap do nothing.
            if (IconTapCommand?.CanExecute(null) ?? false)
            {
                IconTapCommand.Execute(null);
            }
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            child.BindingContext = this;
        }

        protected override void OnChildRemoved(Element child, int index)
        {
            base.OnChildRemoved(child, index);
            child.BindingContext = null;
        }
    }
}
