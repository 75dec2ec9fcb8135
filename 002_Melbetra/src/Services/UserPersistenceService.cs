/*
 * Stores the signed-in user, a payment method, a company record and two boolean flags in the
 * device's key/value preferences, each under its own fixed key. Objects are written as JSON
 * strings and read back by deserializing them, and an absent or empty entry reads back as null.
 * Every method catches its own exceptions, writes them to the console and reports failure as false
 * or null instead of throwing. SaveUser reads the stored user first, so a save that carries no
 * token keeps the previously stored one.
 */
using System;
using Melbetra.Authentication;
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;
namespace Melbetra.Services
{
    public class UserPersistenceService : IUserPersistence
    {

        /// <summary>
        /// These three keys are public mutable fields, so changing one at runtime sends later calls
        /// to a different entry and leaves the old entry in place.
        /// </summary>
        public string key = "user";
        public string tokenkey = "token";
        public string paymentkey = "payment";

        /// <summary>
        /// Clears the user and payment entries but not the token entry. Each removal is guarded by
        /// ContainsKey, so a missing key still returns true.
        /// </summary>
        public bool DeleteUser()
        {
            try
            {
                if (Preferences.ContainsKey(key))
                {
                    Preferences.Remove(key);
                }

                if (Preferences.ContainsKey(paymentkey))
                {
                    Preferences.Remove(paymentkey);
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// The empty default from Preferences.Get means nothing is stored. Malformed JSON makes
        /// DeserializeObject throw, which is caught and returned as null, the same result as
        /// absence.
        /// </summary>
        public Registration GetStoredUser()
        {
            try
            {
                var value = Preferences.Get(key, "");

                if (!string.IsNullOrEmpty(value))
                {
                    return JsonConvert.DeserializeObject<Registration>(value);
                }

                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        public bool SaveUser(Registration user)
        {
            try
            {
                // The current entry is read before it is overwritten so that its token can be
                // carried over.
                var old = GetStoredUser();

                // Example: the stored user has access_token "abc" and the incoming user has "" or
                // null, so the incoming object is given "abc" and saved with it. If nothing was
                // stored, old is null and the token stays null. The caller's object is changed in
                // place. A null user throws here, and the catch returns false.
                if (string.IsNullOrEmpty(user.access_token))
                {
                    user.access_token = old?.access_token;
                }

                var json = JsonConvert.SerializeObject(user);

                Preferences.Set(key, json);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        public bool DeleteToken()
        {
            try
            {
                if (Preferences.ContainsKey(tokenkey))
                {
                    Preferences.Remove(tokenkey);
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// The token is stored as a raw string, not JSON. An empty value is turned into null, so
        /// callers only need to test for null.
        /// </summary>
        public string GetToken()
        {
            try
            {
                var value = Preferences.Get(tokenkey, "");

                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }

                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        public MetodoPagamentoModel GetPayment()
        {
            try
            {
                var value = Preferences.Get(paymentkey, "");

                if (!string.IsNullOrEmpty(value))
                {
                    return JsonConvert.DeserializeObject<MetodoPagamentoModel>(value);
                }

                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        public bool SavePayment(MetodoPagamentoModel payment)
        {
            try
            {
                // A null payment is stored as the empty string rather than removed. GetPayment
                // treats that as absent and returns null, so saving null acts as clearing.
                string json = payment == null ? "" : JsonConvert.SerializeObject(payment);
                Preferences.Set(paymentkey, json);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;

            }
        }


        /// <summary>
        /// Unlike the three keys above, these keys are private and readonly.
        /// </summary>
        private readonly string aziendaKey = "azienda_persistence_key";

        private readonly string hideFlyingBlue = "hide_flying_blue";

        private readonly string isStagingAmbient = "is_staging_ambient";


        public bool SaveAzienda(MasterInfo azienda)
        {
            try
            {
                string json = JsonConvert.SerializeObject(azienda);
                Preferences.Set(aziendaKey, json);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        public MasterInfo GetStoredAzienda()
        {
            try
            {
                var value = Preferences.Get(aziendaKey, "");
                if (!string.IsNullOrEmpty(value))
                {
                    return JsonConvert.DeserializeObject<MasterInfo>(value);
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        public bool DeleteAzienda()
        {
            try
            {
                if (Preferences.ContainsKey(aziendaKey))
                {
                    Preferences.Remove(aziendaKey);
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Stores true under hideFlyingBlue. The getter defaults to false, so before this call the
        /// request counts as not dismissed.
        /// </summary>
        public bool ForgetFlyingBlueInsertCodeRequest()
        {
            try
            {
                Preferences.Set(hideFlyingBlue, true);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        public bool GetForgetFlyingBlueInsertCodeRequest()
        {
            try
            {
                return Preferences.Get(hideFlyingBlue, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// This method only ever writes true. The flag goes back to false when
        /// DeleteIsStagingAmbient removes the entry, after which GetIsStagingAmbient falls back to
        /// its false default.
        /// </summary>
        public bool SaveIsStagingAmbient()
        {
            try
            {
                Preferences.Set(isStagingAmbient, true);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        public bool GetIsStagingAmbient()
        {
            try
            {
                return Preferences.Get(isStagingAmbient, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        public bool DeleteIsStagingAmbient()
        {
            try
            {
                if (Preferences.ContainsKey(isStagingAmbient))
                {
                    Preferences.Remove(isStagingAmbient);
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }



    }

}
