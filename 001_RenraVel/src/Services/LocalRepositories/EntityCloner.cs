using System.Reflection;

namespace RenraVel.Services
{
    /// <summary>
    /// Copies the values of one entity onto another instance of the same type.
    /// </summary>
    public static class EntityCloner
    {
        /// <summary>
        /// Copies every public read/write scalar property (value types and strings) from source to
        /// target. Navigation and collection properties of the target are left as they are.
        /// </summary>
        public static void ApplyChanges<T>(T source, T target) where T : class
        {
            foreach (var p in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!p.CanRead || !p.CanWrite || p.GetIndexParameters().Length > 0)
                    continue;

                var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                if (!type.IsValueType && type != typeof(string))
                    continue;

                p.SetValue(target, p.GetValue(source));
            }
        }
    }
}
