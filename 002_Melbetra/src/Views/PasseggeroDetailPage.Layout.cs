/*
 * Builds the page's controls in code as a scrolling vertical stack of name, surname, phone, email,
 * note editor, error text and confirm button, each bound by property name to the page's binding
 * context.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Melbetra.Behaviour;
using Syncfusion.SfPicker.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    public partial class PasseggeroDetailPage : ViewPage {
        private Grid customGrid;
        private SfPicker picker;
        private SfTextInputLayout inputEmail;

        private void InitializeComponent()
        {
            this.Title = Translate("PasseggeroDetailTitle");
            this.BackgroundColor = Color.White;

            var contentview = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            contentview.SetDynamicResource(Xamarin.Forms.Layout.PaddingProperty, "rcm_th_DatiFatturazionePageStackPadding");

            var title = new Label
            {
                FontFamily = "MontserratBold",
                FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                Text = Translate("PasseggeroDetailFirstLine"),
                TextColor = Color.Black
            };
            contentview.Children.Add(title);

            var inputName = new SfTextInputLayout
            {
                Hint = Translate("UserRegistrationHintTextName"),
                Style = GetStyle("userRegistrationInpuLayout")
            };
            inputName.SetDynamicResource(View.MarginProperty, "rcm_th_UserRegistrationPageTopInputMargin");
            var nameEntry = new Entry
            {
                ReturnType = ReturnType.Next,
                Style = GetStyle("userRegistrationEntry")
            };
            nameEntry.SetBinding(Entry.TextProperty, "Name");
            inputName.InputView = nameEntry;
            contentview.Children.Add(inputName);

            var inputSurname = new SfTextInputLayout
            {
                Hint = Translate("UserRegistrationHintTextSurname"),
                Style = GetStyle("userRegistrationInpuLayout")
            };
            inputSurname.SetDynamicResource(View.MarginProperty, "rcm_th_UserRegistrationPageInputMargin");
            var surnameEntry = new Entry
            {
                ReturnType = ReturnType.Next,
                Style = GetStyle("userRegistrationEntry")
            };
            surnameEntry.SetBinding(Entry.TextProperty, "Surname");
            inputSurname.InputView = surnameEntry;
            contentview.Children.Add(inputSurname);

            var phoneLabel = new Label
            {
                FontFamily = "Montserrat",
                Text = Translate("UserRegistrationHintTextCompanyPhone"),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            phoneLabel.SetDynamicResource(View.MarginProperty, "rcm_th_CompanyUserPageInputContainerPhoneMargin");
            phoneLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font12");
            phoneLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
            contentview.Children.Add(phoneLabel);

            customGrid = new Grid
            {
                Padding = new Thickness(0),
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            customGrid.SetDynamicResource(View.MarginProperty, "rcm_th_CompanyUserPageInput");
            customGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            customGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            customGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            customGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            customGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var selectedImage = new SvgCachedImage
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40
            };
            Grid.SetColumn(selectedImage, 0);
            selectedImage.SetBinding(CachedImage.SourceProperty, "SelectedCountry.svg");
            customGrid.Children.Add(selectedImage);

            var angolo = new SvgCachedImage
            {
                Margin = new Thickness(5, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 10
            };
            Grid.SetColumn(angolo, 1);
            angolo.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("angle_down.svg"));
            customGrid.Children.Add(angolo);

            var box = new BoxView
            {
                BackgroundColor = Color.Transparent
            };
            Grid.SetColumn(box, 0);
            Grid.SetColumnSpan(box, 3);
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += this.TapGestureRecognizer_Tapped;
            box.GestureRecognizers.Add(tapGesture);
            customGrid.Children.Add(box);

            var phonePrefixLabel = new Label
            {
                FontFamily = "Montserrat",
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(phonePrefixLabel, 3);
            phonePrefixLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font20");
            phonePrefixLabel.SetBinding(Label.TextProperty, "SelectedCountry.dial_code");
            customGrid.Children.Add(phonePrefixLabel);

            var phoneEntry = new Entry
            {
                FontFamily = "Montserrat",
                FontSize = 18,
                Keyboard = Keyboard.Telephone,
                Placeholder = "333 1234567",
                PlaceholderColor = Color.LightGray,
                ReturnType = ReturnType.Next,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(phoneEntry, 4);
            phoneEntry.SetBinding(Entry.TextProperty, "PhoneNumber");
            phoneEntry.Behaviors.Add(new MaskedBehavior { Mask = "XXX XXXXXXX" });
            customGrid.Children.Add(phoneEntry);

            picker = new SfPicker
            {
                CancelButtonTextColor = Color.FromRgb(58, 59, 137),
                HeaderBackgroundColor = Color.White,
                HeaderFontFamily = "Montserrat",
                HeaderText = Translate("HeaderCountryText"),
                ItemHeight = 45,
                OKButtonTextColor = Color.FromRgb(58, 59, 137),
                PickerHeight = 350,
                PickerMode = PickerMode.Dialog,
                PickerWidth = 350,
                SelectedItemTextColor = Color.White,
                ShowFooter = true,
                UnSelectedItemTextColor = Color.White
            };
            Grid.SetColumn(picker, 0);
            Grid.SetColumnSpan(picker, 5);
            picker.SetDynamicResource(SfPicker.HeaderTextColorProperty, "Primary");
            picker.SetBinding(SfPicker.ItemsSourceProperty, "Countries");
            picker.SetBinding(SfPicker.SelectedItemProperty, "SelectedCountry");
            customGrid.Children.Add(picker);
            contentview.Children.Add(customGrid);

            inputEmail = new SfTextInputLayout
            {
                ErrorText = Translate("UserRegistrationErrorTextEmail"),
                Hint = Translate("PasseggeroHintTextEmail"),
                Style = GetStyle("userRegistrationInpuLayout")
            };
            inputEmail.SetDynamicResource(View.MarginProperty, "rcm_th_UserRegistrationPageInputMargin");
            var emailEntry = new Entry
            {
                Keyboard = Keyboard.Email,
                ReturnType = ReturnType.Next,
                Style = GetStyle("userRegistrationEntry")
            };
            emailEntry.Focused += this.EntryEmail_Focused;
            emailEntry.SetBinding(Entry.TextProperty, "Email");
            emailEntry.Unfocused += this.EntryEmail_Unfocused;
            inputEmail.InputView = emailEntry;
            contentview.Children.Add(inputEmail);

            var gridFatturazione = new Grid();
            gridFatturazione.SetDynamicResource(View.MarginProperty, "rcm_th_UserRegistrationPageInputMargin");
            gridFatturazione.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) });
            gridFatturazione.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridFatturazione.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var labelHintTextNote = new Label
            {
                FontFamily = "Montserrat",
                Text = Translate("PasseggeroHintTextNote")
            };
            Grid.SetColumn(labelHintTextNote, 0);
            labelHintTextNote.SetDynamicResource(Label.FontSizeProperty, "rcm_Font12");
            labelHintTextNote.SetDynamicResource(Label.TextColorProperty, "Primary");
            gridFatturazione.Children.Add(labelHintTextNote);

            var noteFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                CornerRadius = 10,
                HasShadow = false
            };
            Grid.SetRow(noteFrame, 1);
            Grid.SetColumn(noteFrame, 0);
            noteFrame.SetDynamicResource(Xamarin.Forms.Layout.PaddingProperty, "rcm_th_BookingConfermaPageDettaglioViaggioFrameEditorPadding");
            noteFrame.SetDynamicResource(Frame.BorderColorProperty, "PrimaryDark");

            var editor = new Editor
            {
                BackgroundColor = Color.Transparent,
                FontFamily = "MontserratLight",
                HeightRequest = 150,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = Translate("PlaceholderEditorPasseggeroNote"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            editor.SetDynamicResource(Editor.FontSizeProperty, "rcm_Font20");
            editor.SetBinding(VisualElement.IsEnabledProperty, "EditMode");
            editor.SetBinding(Editor.TextProperty, "Note");
            noteFrame.Content = editor;
            gridFatturazione.Children.Add(noteFrame);
            contentview.Children.Add(gridFatturazione);

            var labelErrorTextNote = new Label
            {
                FontFamily = "Montserrat",
                TextColor = Color.Red
            };
            labelErrorTextNote.SetDynamicResource(View.MarginProperty, "rcm_th_DatiFatturazionePageErrorLabelMargin");
            labelErrorTextNote.SetDynamicResource(Label.FontSizeProperty, "rcm_Font14");
            labelErrorTextNote.SetBinding(VisualElement.IsVisibleProperty, "ErrorVisible");
            labelErrorTextNote.SetBinding(Label.TextProperty, "ErrorMessage");
            contentview.Children.Add(labelErrorTextNote);

            var buttonConfirm = new SfButton
            {
                Style = GetStyle("buttonFull"),
                VerticalOptions = LayoutOptions.End
            };
            buttonConfirm.SetDynamicResource(View.MarginProperty, "rcm_th_DatiFatturazionePageButtonMargin");
            buttonConfirm.SetBinding(SfButton.CommandProperty, "NavigateNextCommand");
            buttonConfirm.SetBinding(SfButton.TextProperty, "ButtonAvantiText");
            contentview.Children.Add(buttonConfirm);

            this.Content = new ScrollView()
            {
                Content = contentview
            };
        }

        /// <summary>
        /// Looks up a localized string by running the translate markup extension with no service
        /// provider.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static Style GetStyle(string key)
        {
            // Casts the application-level resource to a Style.
            return (Style)Application.Current.Resources[key];
        }
    }
}
