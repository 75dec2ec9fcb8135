using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    /// <summary>
    /// The title bar of a trip that can be deleted: the back arrow on the left runs
    /// IconTapCommand, the bin on the right runs DeleteViaggioCommand.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteViaggioTitleView : Grid
    {
        public static readonly BindableProperty IconTapCommandProperty =
            BindableProperty.Create(nameof(IconTapCommand), typeof(ICommand), typeof(DeleteViaggioTitleView));

        public static readonly BindableProperty DeleteViaggioCommandProperty =
            BindableProperty.Create(nameof(DeleteViaggioCommand), typeof(ICommand), typeof(DeleteViaggioTitleView));

        public DeleteViaggioTitleView()
        {
            InitializeComponent();
        }

        public ICommand IconTapCommand
        {
            set => SetValue(IconTapCommandProperty, value);
            get => (ICommand)GetValue(IconTapCommandProperty);
        }

        public ICommand DeleteViaggioCommand
        {
            set => SetValue(DeleteViaggioCommandProperty, value);
            get => (ICommand)GetValue(DeleteViaggioCommandProperty);
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // A null command, or one whose CanExecute is false, means the tap is ignored.
            if (IconTapCommand?.CanExecute(null) ?? false)
            {
                IconTapCommand.Execute(null);
            }
        }

        void Delete_Tapped(object sender, EventArgs e)
        {
            if (DeleteViaggioCommand?.CanExecute(null) ?? false)
            {
                DeleteViaggioCommand.Execute(null);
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
