/*
 * Keeps the stored user, payment method, company info and a few flags, each through save or get
 * calls, most with a delete as well, returning bool.
 */
using Melbetra;
using Melbetra.Authentication;
using Melbetra.Models;

namespace Melbetra.Interfaces
{
    public interface IUserPersistence
    {
        Registration GetStoredUser();
        bool SaveUser(Registration user);
        bool DeleteUser();
        bool DeleteToken();
        MetodoPagamentoModel GetPayment();
        bool SavePayment(MetodoPagamentoModel payment);
        bool SaveAzienda(MasterInfo azienda);
        MasterInfo GetStoredAzienda();
        bool DeleteAzienda();
        bool ForgetFlyingBlueInsertCodeRequest();
        bool GetForgetFlyingBlueInsertCodeRequest();
        /// <summary>
        /// Takes no value; the flag is read back with GetIsStagingAmbient and removed with
        /// DeleteIsStagingAmbient.
        /// </summary>
        bool SaveIsStagingAmbient();
        bool GetIsStagingAmbient();
        bool DeleteIsStagingAmbient();
    }
}
