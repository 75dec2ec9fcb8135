/*
 * Synchronous contract in which list, delete and insert each take a PasseggeriRequest and return a
 * PasseggeriResponse.
 */
using Melbetra.Models;

namespace Melbetra.Interfaces
{
    public interface IMelbetraPasseggeriAPI
    {
        PasseggeriResponse GetListaPasseggeri(PasseggeriRequest request);
        PasseggeriResponse DeletePasseggero(PasseggeriRequest request);
        PasseggeriResponse InsertNewPasseggero(PasseggeriRequest request);
    }
}
