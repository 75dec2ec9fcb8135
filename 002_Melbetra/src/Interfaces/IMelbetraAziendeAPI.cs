/*
 * Async contract keyed on an int idAzienda. It has paired Check and Switch calls for two
 * notification flags, updates to the Azienda record and its logo, get and update pairs for
 * AdeCredentials and ConfigurazioneAddons, and date-ranged queries. Its models come from
 * RalneTra.Models.
 */
using RalneTra.Models;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Melbetra.Interfaces
{
    public interface IMelbetraAziendeAPI
    {
        void UpdateBaseUrlClient();
        Task<bool> CheckNotificheEmailAbilitate(int idAzienda);
        Task<bool> SwitchAbilitazioneNotificheEmail(int idAzienda);
        Task<bool> CheckNotifichePushAbilitate(int idAzienda);
        Task<bool> SwitchAbilitazioneNotifichePush(int idAzienda);
        Task<bool> UpdateAziendaInfo(Azienda azienda, int idAzienda);
        Task<bool> UploadAziendaLogo(MediaFile photo, int idAzienda, string accessToken);
        Task<AdeCredentials> GetAdeCredentials(int idAzienda);
        Task<bool> UpdateAdeCredentials(AdeCredentials credentials, int idAzienda);
        Task<ConfigurazioneAddons> GetConfigurazioneAddons(int idAzienda);
        Task<bool> UpdateConfigurazioneAddons(ConfigurazioneAddons addons, int idAzienda);
        Task<List<AziendaModel>> GetAziendeServiziScambiati(int idAzienda, DateTime dateFrom, DateTime dateTo);
        /// <summary>
        /// Returns a named tuple that pairs the content Stream with its MIME type, for the same
        /// date range plus an idLimo.
        /// </summary>
        Task<(Stream Content, string MimeType)> DownloadPdfServiziScambiati(int idAzienda, DateTime dateFrom, DateTime dateTo, int idLimo);
    }
}
