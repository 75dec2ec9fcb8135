/*
 * Keeps two push-notification identifiers, the installation id and the registration id, in
 * Preferences as plain strings. Each has its own Save, Get and Delete methods under its own key,
 * independent of the other. Failures are written to the console and reported as false or null.
 */
using Melbetra.Interfaces;
using Xamarin.Essentials;
using System;

namespace Melbetra.Services
{
    public class NotificationPersistenceService : INotificationPersistence
    {
        /// <summary>
        /// Public and writable: changing a key at runtime redirects this instance's reads and
        /// writes to another preference and leaves the old value stored.
        /// </summary>
        public string InstallationIdKey = "installation_id";
        public string RegistrationIdKey = "registration_id";
        public bool SaveInstallationId(string installationId)
        {
            try
            {
                Preferences.Set(InstallationIdKey, installationId);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// A missing value and an empty one both give null, so saving "" reads back as null.
        /// </summary>
        public string GetInstallationId()
        {
            try
            {
                string saved_regId = Preferences.Get(InstallationIdKey, "");
                if (!string.IsNullOrEmpty(saved_regId))
                {
                    return saved_regId;

                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns true whether or not the key existed; false only when Preferences throws.
        /// </summary>
        public bool DeleteInstallationId()
        {
            try
            {
                if (Preferences.ContainsKey(InstallationIdKey))
                    Preferences.Remove(InstallationIdKey);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        public bool SaveRegistrationId(string registrationId)
        {
            try
            {
                Preferences.Set(RegistrationIdKey, registrationId);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Same rules as GetInstallationId: empty or missing gives null.
        /// </summary>
        public string GetRegistrationId()
        {
            try
            {
                string saved_regId = Preferences.Get(RegistrationIdKey, "");
                if (!string.IsNullOrEmpty(saved_regId))
                {
                    return saved_regId;

                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// True when the key was absent as well as when it was removed.
        /// </summary>
        public bool DeleteRegistrationId()
        {
            try
            {
                if (Preferences.ContainsKey(RegistrationIdKey))
                    Preferences.Remove(RegistrationIdKey);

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
