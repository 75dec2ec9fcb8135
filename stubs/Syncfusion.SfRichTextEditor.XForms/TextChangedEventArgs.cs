// Stand-in for Syncfusion's rich text editor TextChangedEventArgs (assembly Syncfusion.SfRichTextEditor.XForms),
// written from this app's callers: the argument type of the app's TextChanged handlers, which read nothing from it.
using System;

namespace Syncfusion.XForms.RichTextEditor
{
    public class TextChangedEventArgs : EventArgs
    {
    }
}
