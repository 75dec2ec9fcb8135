using System.Collections.Generic;
using Melbetra.Authentication;

namespace Melbetra.Models
{
    /// <summary>
    /// The signed-in user as the registration server returns it, kept as JSON by IUserPersistence.
    /// Member names are the server's own lower-case names.
    /// </summary>
    public class Registration
    {
        /// <summary>
        /// Bearer token sent on every request. An empty value in a new copy keeps the stored one.
        /// </summary>
        public string access_token { get; set; }
        public LrmInfo lrm { get; set; }
        public bool otp_validated { get; set; }
        public string name { get; set; }
        public string surname { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string username { get; set; }
        /// <summary>
        /// Company id as text, for example "1"; callers parse it with int.Parse.
        /// </summary>
        public string idazienda { get; set; }
        public bool iscompany { get; set; }
        public string company_email { get; set; }
        /// <summary>
        /// Last digits of the stored credit card; empty when no card is stored.
        /// </summary>
        public string ccnumbers { get; set; }
        public ClientiModel cliente { get; set; }
        public AutistiModel autista { get; set; }
        public UserInfo userInfo { get; set; }
    }

    /// <summary>
    /// The user's roles and the token that request bodies carry.
    /// </summary>
    public class LrmInfo
    {
        /// <summary>
        /// Role names, matched by exact lower-case text (see Roles): "admin", "autista",
        /// "area_manager", …
        /// </summary>
        public List<string> Grants { get; set; }
        public string access_token { get; set; }
        /// <summary>
        /// "True" or "False" as text; callers read it with bool.Parse.
        /// </summary>
        public string IsHotel { get; set; }
    }

    /// <summary>
    /// Association state of the user with company masters.
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// "pending" while the registration still has to be completed.
        /// </summary>
        public string Status { get; set; }
        public List<MasterInfo> Master { get; set; }
    }

    /// <summary>
    /// One entry of the app's countries.json: ISO code, phone prefix, name and flag image.
    /// </summary>
    public class Country
    {
        public string code { get; set; }
        public string dial_code { get; set; }
        public string name { get; set; }
        public string svg { get; set; }
    }

    public class Language
    {
        /// <summary>
        /// Two-letter code, for example "it".
        /// </summary>
        public string code { get; set; }
    }
}
