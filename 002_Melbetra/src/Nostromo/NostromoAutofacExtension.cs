/*
 * Points Nostromo settings at an Autofac-backed container and returns the same settings, so calls
 * can chain.
 */
using Nostromo.Autofac;

namespace Nostromo
{
    public static class NostromoAutofacExtension
    {
        public static NostromoSettings UseAutofacContainer(this NostromoSettings settings)
        {
            settings.IOCImplementation = new AutofacContainerImplementation();
            return settings;
        }
    }

}
