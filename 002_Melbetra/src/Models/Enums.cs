/*
 * Declares enums and a class of role-name constants, split across Melbetra.Models and
 * Melbetra.Interfaces, so the last three enums need the Interfaces namespace. No enum here sets
 * explicit values, so members count up from zero in declaration order.
 */
using System;

namespace Melbetra.Models
{
    public enum HomeType
    {
        /// <summary>
        /// As member 0, Default is also the value of any HomeType field that is never assigned.
        /// </summary>
        Default,
        HomeAdmin,
        HomeAutista
    }

    /// <summary>
    /// Values run from CreaViaggio at 0 to TerminiCondizioni at 19, so inserting or reordering
    /// members shifts every later number wherever these are stored as integers.
    /// </summary>
    public enum MenuItem
    {
        CreaViaggio,
        StoricoViaggi,
        Pagamento,
        Fatturazione,
        Profilo,
        Rifornimenti,
        StoricoViaggiMezzo,
        UtenteAzienda,
        Contattaci,
        Credito,
        SwitchAutistaAdmin,
        Marketplace,
        ViaggiPending,
        MappaDriver,
        HomePage,
        Partnerships,
        ProfiloAzienda,
        ServiziScambiati,
        Media,
        TerminiCondizioni
    }

    public enum SelectionMode
    {
        Single,
        Multi
    }

    public enum ViaggiAdminStatus
    {
        All,
        Ongoing,
        Finished
    }

    public enum VoucherOpenMode
    {
        Home,
        Menu,
        Registration
    }

    public static class Roles
    {
        /// <summary>
        /// These are const, so each referencing assembly compiles in their strings; changing one
        /// means rebuilding those callers.
        /// </summary>
        public const string Cliente = "cliente";
        public const string SuperAdmin = "super_admin";
        public const string Admin = "admin";
        public const string Autista = "autista";
        public const string Operatore = "operatore";
        public const string AreaManager = "area_manager";
    }

    public enum TravelMode
    {
        Driving
    }
}

namespace Melbetra.Interfaces
{
    public enum LoginMode
    {
        Login,
        Registrazione,
        Autista
    }

    /// <summary>
    /// Covers registration and login by SMS or email, plus login of a company user, as a
    /// customer or as a driver.
    /// </summary>
    public enum OTPMode
    {
        UserRegistration,
        UserLogin,
        UserLoginEmail,
        UserRegistrationEmail,
        CompanyUserLoginAutista,
        CompanyUserLogin
    }

    public enum RiepilogoViaggioMode
    {
        RiepilogoEConferma,
        RiepilogoAutista,
        RiepilogoCliente,
        RiepilogoAdmin,
        RiepilogoEConfermaAdmin
    }
}
