/*
 * A static registry maps each type to one instance, so code can find services such as the backend
 * and the timer service.
 */
using System;
using System.Collections.Generic;

namespace LanvoRa.Framework
{
    /// <summary>
    /// A very trivial IoC (inversion of control) container.
    /// </summary>
    public static class IoC
    {
        private static Dictionary<Type, object> instanceDictionary = new Dictionary<Type, object>();
 
        public static void RegisterInstance(Type key, object instance)
        {
            // Registering the same key again replaces the earlier instance.
            instanceDictionary[key] = instance;
        }

        public static T GetInstance<T>() where T : class
        {
            object instance;
            // Lookup is by exact type. A missing key returns null, and an instance that cannot be
            // cast to T throws InvalidCastException.
            return instanceDictionary.TryGetValue(typeof(T), out instance) ? (T) instance : default(T);
        }

        public static void ClearInstances()
        {
            instanceDictionary.Clear();
        }
    }
}
