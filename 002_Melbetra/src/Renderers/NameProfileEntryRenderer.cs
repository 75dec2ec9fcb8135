/*
 * A plain Xamarin.Forms Entry subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace Melbetra.Renderers
{
    public class NameProfileEntryRenderer: Entry
    {
        public NameProfileEntryRenderer()
        { }
    }
}
