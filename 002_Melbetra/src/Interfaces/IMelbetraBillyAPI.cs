/*
 * Async receipt calls for one idAzienda and idViaggio pair: check emission, emit and send, or send
 * to an email.
 */
using System.Threading.Tasks;

namespace Melbetra.Interfaces
{
    public interface IMelbetraBillyAPI
    {
        Task<bool> CheckReceiptEmit(int idAzienda, int idViaggio);
        Task<bool> EmitAndSendReceipt(int idAzienda, int idViaggio, string sendEmail, string codiceLotteria);
        Task<bool> SendReceipt(int idAzienda, int idViaggio, string sendEmail);
    }
}
