using System.Reflection;

namespace ElraLia.Platform.Models.Extensions
{
    /// <summary>
    /// Reflection-based copy helpers shared by model types.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Performs a shallow copy of public writable properties and non-readonly fields.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T Clone<T>(this T obj)
        {
            // The members and the instance both come from the runtime type, which must have a
            // public parameterless constructor. A null obj throws here before anything is
            // created.
            var type = obj.GetType();
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            // Only the top-level members are copied. Reference-typed members end up shared between
            // the source and the copy.
            var result = (T)System.Activator.CreateInstance(type);

            foreach (var property in properties)
            {
                // Get-only properties are skipped, so whatever the constructor set for them stays
                // in the result.
                if (property.CanWrite)
                    property.SetValue(result, property.GetValue(obj));
            }
            foreach (var field in fields)
            {
                // Readonly fields are skipped because SetValue on them is not permitted once the
                // instance has been constructed.
                if (!field.IsInitOnly)
                    field.SetValue(result, field.GetValue(obj));
            }
            return result;
        }
    }
}
