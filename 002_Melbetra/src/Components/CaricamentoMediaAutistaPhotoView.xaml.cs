using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    /// <summary>
    /// One of the driver's documents: a title bar, the photo (a placeholder while it loads or
    /// when it is missing) and a link below that runs BottomButtonTapCommand to take or replace
    /// it; ShowProgressBar shows a bar while the upload runs.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CaricamentoMediaAutistaPhotoView : Frame
    {
        public static readonly BindableProperty TitleTextProperty = BindableProperty.Create(nameof(TitleText), typeof(string), typeof(CaricamentoMediaAutistaPhotoView));

        public static readonly BindableProperty FotoSourceProperty = BindableProperty.Create(nameof(FotoSource), typeof(ImageSource), typeof(CaricamentoMediaAutistaPhotoView));

        public static readonly BindableProperty BottomButtonTextProperty = BindableProperty.Create(nameof(BottomButtonText), typeof(string), typeof(CaricamentoMediaAutistaPhotoView));

        public static readonly BindableProperty BottomButtonTapCommandProperty = BindableProperty.Create(nameof(BottomButtonTapCommand), typeof(ICommand), typeof(CaricamentoMediaAutistaPhotoView));

        public static readonly BindableProperty ShowProgressBarProperty = BindableProperty.Create(nameof(ShowProgressBar), typeof(bool), typeof(CaricamentoMediaAutistaPhotoView), false);

        public string TitleText
        {
            get => (string)GetValue(TitleTextProperty);
            set => SetValue(TitleTextProperty, value);
        }

        public ImageSource FotoSource
        {
            get => (ImageSource)GetValue(FotoSourceProperty);
            set => SetValue(FotoSourceProperty, value);
        }

        public string BottomButtonText
        {
            get => (string)GetValue(BottomButtonTextProperty);
            set => SetValue(BottomButtonTextProperty, value);
        }

        public ICommand BottomButtonTapCommand
        {
            get => (ICommand)GetValue(BottomButtonTapCommandProperty);
            set => SetValue(BottomButtonTapCommandProperty, value);
        }

        public bool ShowProgressBar
        {
            get => (bool)GetValue(ShowProgressBarProperty);
            set => SetValue(ShowProgressBarProperty, value);
        }

        public CaricamentoMediaAutistaPhotoView()
        {
            InitializeComponent();
        }

        void BottomButton_Tapped(object sender, EventArgs e)
        {
            if (BottomButtonTapCommand?.CanExecute(null) == true)
            {
                BottomButtonTapCommand.Execute(null);
            }
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // The photo, texts and bar bind to this view's properties; the view keeps the page's
            // context for the bindings set on it.
            child.BindingContext = this;
        }

        protected override void OnChildRemoved(Element child, int i)
        {
            base.OnChildRemoved(child, i);
            child.BindingContext = null;
        }
    }
}
