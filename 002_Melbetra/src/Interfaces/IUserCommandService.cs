/*
 * Its two parameters match the tuple that GetInvoicePdfAsync returns, a stream and a file name.
 */
using System.IO;
using System.Threading.Tasks;

namespace Melbetra.Interfaces
{
    public interface IUserCommandService
    {
         Task SaveAndOpenFileAsync(Stream fileStream, string fileName);
    }
}
