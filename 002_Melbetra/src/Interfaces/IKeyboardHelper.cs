/*
 * Single-method contract that platform code implements to dismiss the soft keyboard.
 */
namespace Melbetra.Interfaces
{
    public interface IKeyboardHelper
    {
        void DismissKeyboard();
    }
}
