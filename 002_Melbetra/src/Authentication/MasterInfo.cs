namespace Melbetra.Authentication
{
    /// <summary>
    /// A company as the registration server returns it: from a company-code search (the company
    /// the app works for, kept by IUserPersistence.SaveAzienda), from a name or VAT-number search,
    /// and as the master companies of a user (Registration.userInfo.Master).
    /// </summary>
    public class MasterInfo
    {
        public int Id { get; set; }
        public string RagioneSociale { get; set; }
        public string PartitaIva { get; set; }
        /// <summary>
        /// Logo URL. A value containing "placeholder" counts as no logo.
        /// </summary>
        public string Logo { get; set; }
        /// <summary>
        /// When false, a user of this master is a company user and is shown prices without VAT.
        /// </summary>
        public bool PrezzoTotaleSlaves { get; set; }
    }
}
