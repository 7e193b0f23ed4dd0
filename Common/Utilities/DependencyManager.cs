/*
 * The program's registry: a factory or an instance per type. Resolve gives the last registration
 * of a type, or the type's default when there is none; ResolveAll gives every registration of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilities
{
    public static class DependencyManager
    {
        private static readonly Dictionary<Type, List<Func<object>>> Registrations = new Dictionary<Type, List<Func<object>>>();

        public static void Register<T>(T instance)
        {
            Add(typeof(T), () => instance);
        }

        /// <summary>
        /// A shared factory runs once, on the first Resolve, and its object is kept; otherwise
        /// every Resolve makes a new one.
        /// </summary>
        public static void Register<T>(Func<T> factory, bool shared = true)
        {
            var single = new Lazy<T>(factory);
            Add(typeof(T), shared ? () => single.Value : () => factory());
        }

        public static T Resolve<T>()
        {
            var last = Get(typeof(T)).LastOrDefault();
            return last == null ? default : (T)last();
        }

        public static IEnumerable<T> ResolveAll<T>()
        {
            return Get(typeof(T)).Select(factory => (T)factory()).ToList();
        }

        public static void Clear()
        {
            lock (Registrations)
                Registrations.Clear();
        }

        private static void Add(Type type, Func<object> factory)
        {
            lock (Registrations)
            {
                if (!Registrations.TryGetValue(type, out var list))
                    Registrations[type] = list = new List<Func<object>>();
                list.Add(factory);
            }
        }

        private static List<Func<object>> Get(Type type)
        {
            lock (Registrations)
                return Registrations.TryGetValue(type, out var list) ? list.ToList() : new List<Func<object>>();
        }
    }
}
