using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DiContainer;

namespace Dalrotia.VPN
{
    /// <summary>
    /// Hands out the instance registered for a contract, else one of the class exported for it.
    /// The first lookup is kept, found or not, so a missing contract is not searched for again.
    /// </summary>
    public static class DiContainer
    {
        private static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void Register<T>(T instance)
        {
            lock (instances)
            {
                instances[typeof(T)] = instance;
            }
        }

        public static T Resolve<T>() where T : class
        {
            lock (instances)
            {
                if (!instances.TryGetValue(typeof(T), out var instance))
                {
                    var exported = AppDomain.CurrentDomain.GetAssemblies()
                        .Where(assembly => !assembly.IsDynamic)
                        .SelectMany(assembly => assembly.GetTypes())
                        .FirstOrDefault(type => type.GetCustomAttribute<ExportAttribute>()?.ContractType == typeof(T));
                    instance = exported == null ? null : Activator.CreateInstance(exported);
                    instances[typeof(T)] = instance;
                }
                return (T) instance;
            }
        }
    }
}
