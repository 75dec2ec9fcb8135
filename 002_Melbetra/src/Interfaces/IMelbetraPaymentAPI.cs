/*
 * Synchronous payment contract in which three calls return PaymentResponse for sending, clearing
 * or direct-checking payment data. The remaining methods query or change stored payments by
 * viaggio, cliente and azienda ids. No method returns a Task, so callers wait for each result.
 */
using Melbetra.Models;
using System.Collections.Generic;

namespace Melbetra.Interfaces
{
    public interface IMelbetraPaymentAPI
    {
        void UpdateBaseUrlClient();
        PaymentResponse SendPaymentData(PaymentRequest request);
        PaymentResponse ClearPaymentData(PaymentRequest request);
        PaymentResponse CheckDirect(string metododipagamento);

        /// <summary>
        /// This check takes its ids as strings, while the methods after it take ints.
        /// </summary>
        NexiPagamentiViaggio CheckNexiPayment(string idviaggio, string idazienda);
        bool AllowNexiDriverTransaction(string idnexi, bool allow);
        IEnumerable<NexiPagamentiModel> GetNexiPayments(int idCliente, int idAzienda);
        PaymentResponse DeleteNexiCard(int idPagamento);
        int GetNextProgressivoCliente(int idCliente, int idAzienda);
        bool GetShowNexiButton(int idViaggio, int idAzienda);
        bool NexiDoFromViaggio(int idViaggio, int idAzienda);
    }
}
