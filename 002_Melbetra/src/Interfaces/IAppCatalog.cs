/*
 * Looks up values by key and gets, sets or resets a language; SetLanguage defaults to null.
 */
namespace Melbetra.Interfaces
{
    public interface IAppCatalog
    {
        string GetValue(string value);
        void SetLanguage(string language = null);
        void ResetLanguage();
        string GetLanguage();
    }
}
