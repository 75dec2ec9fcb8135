/*
 * Declares pricing, passenger, price-list, currency and discount enums whose members carry
 * explicit numbers, mostly from 1, so the default 0 matches a member only in TipoSconto.
 */
namespace Melbetra.Models
{
    public enum TipoTariffa
    {
        Persona=1,
        Fascia=2,
        Forfait=3
    }

    public enum TipoTariffaServizioGenerico
    {
        Km=1,
        Oraria=2,
        /// <summary>
        /// The values run 1, 2, 4, and no member has 3.
        /// </summary>
        OrariaKm=4
    }

    public enum TipoCalcoloFascia
    {
        Unita = 1,
        Gruppo = 2,
        Forfait = 3
    }

    public enum TipoPasseggero
    {
        Senior=1,
        Adult = 2,
        Young = 3,
        Child = 4,
        Baby = 5
    }

    public enum TipoListino
    {
        Servizio = 1,
        Albergo = 2,
        Ristorante = 3,
        Guida = 4,
        Monumento = 5,
        Autista = 6,
        Assistente = 7,
        Passivo=8
    }

    public enum ValuteListini
    {
        EUR=1,
        GBP=2,
        CHF=3,
        USD=4
    }

    public enum TipoSconto
    {
        /// <summary>
        /// None is 0, so an unassigned TipoSconto reads as None.
        /// </summary>
        None = 0,
        Percentage = 1,
        Value = 2
    }

}
