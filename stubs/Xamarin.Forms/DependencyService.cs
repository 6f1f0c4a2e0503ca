// Stand-in for Xamarin.Forms.DependencyService and DependencyAttribute: Get<T>() finds the class
// that an `[assembly: Dependency(typeof(X))]` line of a loaded assembly (or Register) names for T,
// and hands out one shared instance of it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    /// <summary>
    /// Maps each requested type to an implementor from Register calls and assemblies' Dependency
    /// attributes, and caches one instance per requested type unless NewInstance is asked for.
    /// </summary>
    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly object gate = new object();
        static readonly List<Type> implementors = new List<Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

        public static void Register<T>() where T : class => Register(typeof(T));

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (gate) { implementors.Insert(0, typeof(TImpl)); instances.Remove(typeof(T)); }
        }

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (gate) instances[typeof(T)] = instance;
        }

        static void Register(Type implementor)
        {
            lock (gate) if (!implementors.Contains(implementor)) implementors.Add(implementor);
        }

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (gate)
            {
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && instances.TryGetValue(typeof(T), out var existing))
                    return (T)existing;
                Scan();
                var type = implementors.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (type == null) return null;
                var made = (T)Activator.CreateInstance(type, true);
                if (fetchTarget == DependencyFetchTarget.GlobalInstance) instances[typeof(T)] = made;
                return made;
            }
        }

        static void Scan()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!scanned.Add(assembly) || assembly.IsDynamic) continue;
                foreach (var attribute in assembly.GetCustomAttributes<DependencyAttribute>())
                    Register(attribute.Implementor);
            }
        }
    }
}
