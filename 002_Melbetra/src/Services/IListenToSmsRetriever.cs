/*
 * Declares a single parameterless void method, so it returns nothing to its caller.
 */
namespace Melbetra.Services
{
    public interface IListenToSmsRetriever
    {
        void ListenToSmsRetriever();
    }
}
