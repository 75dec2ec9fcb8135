// Stand-in for Nostromo's Autofac container (assembly Nostromo, namespace Nostromo.Autofac), written
// from this app's callers: registrations may come after the first resolve, so each batch of late
// registrations opens a new Autofac lifetime scope over the previous one.
using System;
using System.Collections.Generic;
using global::Autofac;
using Nostromo.Interfaces;

namespace Nostromo.Autofac
{
    public class AutofacContainerImplementation : IContainerImplementation
    {
        private readonly List<Action<ContainerBuilder>> pending = new List<Action<ContainerBuilder>>();
        private ILifetimeScope scope;

        public void Register(Type contract, Type implementation, bool singleInstance)
        {
            lock (pending)
            {
                pending.Add(builder =>
                {
                    var registration = builder.RegisterType(implementation).As(contract);
                    if (singleInstance)
                    {
                        registration.SingleInstance();
                    }
                });
            }
        }

        public void RegisterInstance(Type contract, object instance)
        {
            lock (pending)
            {
                pending.Add(builder => builder.RegisterInstance(instance).As(contract).ExternallyOwned());
            }
        }

        public object Resolve(Type type)
        {
            lock (pending)
            {
                if (scope == null || pending.Count > 0)
                {
                    Action<ContainerBuilder>[] batch = pending.ToArray();
                    pending.Clear();
                    if (scope == null)
                    {
                        var builder = new ContainerBuilder();
                        foreach (Action<ContainerBuilder> add in batch)
                        {
                            add(builder);
                        }
                        scope = builder.Build();
                    }
                    else
                    {
                        scope = scope.BeginLifetimeScope(builder =>
                        {
                            foreach (Action<ContainerBuilder> add in batch)
                            {
                                add(builder);
                            }
                        });
                    }
                }
                return scope.Resolve(type);
            }
        }
    }
}
