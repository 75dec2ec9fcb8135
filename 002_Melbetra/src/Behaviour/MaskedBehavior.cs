using System.Text;
using Xamarin.Forms;

namespace Melbetra.Behaviour
{
    /// <summary>
    /// Formats an Entry's text as the user types. In Mask each X stands for one typed character;
    /// every other character is put in by the mask, so "XXX XXXXXXX" turns "3331234567" into
    /// "333 1234567" and "XX / XX" turns "1225" into "12 / 25". Text longer than the mask is cut.
    /// </summary>
    public class MaskedBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty MaskProperty =
            BindableProperty.Create(nameof(Mask), typeof(string), typeof(MaskedBehavior), null);

        public string Mask
        {
            get => (string)GetValue(MaskProperty);
            set => SetValue(MaskProperty, value);
        }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            string text = e.NewTextValue;
            if (string.IsNullOrEmpty(Mask) || string.IsNullOrEmpty(text))
            {
                return;
            }
            string masked = ApplyMask(text, Mask);
            // Setting the text raises TextChanged again; the second pass finds it already masked
            // and stops.
            if (masked != text)
            {
                entry.Text = masked;
            }
        }

        /// <summary>
        /// Walks the mask and the text together. A mask literal is written when the text goes on
        /// after it, and a typed character equal to that literal is taken as the literal itself, so
        /// text that is already masked comes out unchanged. A trailing literal is never added, so
        /// deleting back over it works.
        /// </summary>
        static string ApplyMask(string text, string mask)
        {
            var result = new StringBuilder(mask.Length);
            int t = 0;
            for (int m = 0; m < mask.Length && t < text.Length; m++)
            {
                if (mask[m] == 'X')
                {
                    result.Append(text[t]);
                    t++;
                }
                else
                {
                    result.Append(mask[m]);
                    if (text[t] == mask[m])
                    {
                        t++;
                    }
                }
            }
            return result.ToString();
        }
    }
}
