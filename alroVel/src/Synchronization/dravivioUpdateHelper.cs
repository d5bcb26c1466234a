/*
 * Copies property values between two objects of one type by reflection.
 */
using System.Reflection;

namespace alroVel.Synchronization
{
    public static class dravivioUpdateHelper
    {
        /// <summary>
        /// Copies the public read-write properties of source onto target, except the ones marked
        /// [dravivioSynchronizationMark(false)].
        /// </summary>
        public static void UpdateFromObject<T>(T target, T source)
        {
            // Reads typeof(T), not the runtime type, so properties that only a subclass declares
            // are left alone.
            foreach (var property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexers are skipped, since GetValue without index arguments throws for them.
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0)
                    continue;

                var mark = property.GetCustomAttribute<dravivioSynchronizationMarkAttribute>();
                if (mark != null && !mark.Synchronized)
                    continue;

                // A shallow copy: reference-type values end up shared by target and source.
                property.SetValue(target, property.GetValue(source));
            }
        }
    }
}
