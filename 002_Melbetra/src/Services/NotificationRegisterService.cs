/*
 * Registers the device for push notifications with the server, then stores the identifiers it
 * returns through INotificationPersistence. Both dependencies are resolved from Container.Default
 * in the constructor, so they must be registered before this service is created. The public
 * properties can replace them afterwards.
 */
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using Nostromo;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Melbetra.Services
{
    public class NotificationRegisterService : INotificationRegister
    {
        public IMelbetraWS MelbetraWS { get; set; }
        public INotificationPersistence NotificationPersistence { get; set; }
        public NotificationRegisterService()
        {
            MelbetraWS = (IMelbetraWS)Container.Default.Resolve(typeof(IMelbetraWS));
            NotificationPersistence = (INotificationPersistence)Container.Default.Resolve(typeof(INotificationPersistence));
        }

        public async Task RegisterDeviceOnServer(string regId, NotificationPlatform np, string installationID)
        {
            try
            {
                SendNotificationHandleModel model = new SendNotificationHandleModel(regId,np,installationID);
                var response = await MelbetraWS.InstallDevice(model);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var res = JsonConvert.DeserializeObject<Dictionary<string, object>>(content);
                    // The registration id is saved only when "res" is not "error". The
                    // installation id from the response is saved in either case; a missing key
                    // throws and ends in the catch below.
                    if (res["res"].ToString() != "error")
                        NotificationPersistence.SaveRegistrationId(regId);

                    NotificationPersistence.SaveInstallationId(res["installationID"].ToString());             
                }
            }
            catch (Exception)
            {
            }
           
        }
    }
}
