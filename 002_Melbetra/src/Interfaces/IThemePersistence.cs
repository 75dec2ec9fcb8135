/*
 * Keeps one Theme through get, save and delete, with save and delete returning bool.
 */
using Melbetra.Models;

namespace Melbetra.Interfaces
{
    public interface IThemePersistence
    {
        Theme GetStoredTheme();
        bool SaveTheme(Theme theme);
        bool DeleteStoredTheme();
    }
}
