/*
 * Marks a class with its collection name, caching and versioning flags. ResolveAttribute returns a
 * fresh copy of the class's declared attribute with PrimaryKey set to a given id. The id comes
 * either from the object's Id property or from the caller. Only the copy holds the key, so the
 * declared instance stays shared and unchanged. A type without the attribute throws
 * InvalidOperationException.
 */
using System;
using System.Globalization;

namespace Sollavo.Core.Data.Accessor
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DataAccessAttribute : Attribute
    {
        public DataAccessAttribute(string collectionName)
        {
            CollectionName = collectionName;
        }

        public string CollectionName { get; private set; }

        /// <summary>
        /// PrimaryKey can be set only here, and only on the copies that Resolve returns. The
        /// declared attribute never has one.
        /// </summary>
        public string PrimaryKey { get; private set; }

        public bool PreferCache { get; set; }

        public bool UseVersioning { get; set; }

        public static DataAccessAttribute ResolveAttribute(object obj)
        {
            // The object needs a public Id property. Its value is converted with the invariant
            // culture, so a numeric id of 1234 becomes "1234" with no group separators.
            var id = obj.GetType().GetProperty("Id").GetValue(obj);
            return Resolve(obj.GetType(), Convert.ToString(id, CultureInfo.InvariantCulture));
        }

        public static DataAccessAttribute ResolveAttribute<T>(string id)
        {
            return Resolve(typeof(T), id);
        }

        private static DataAccessAttribute Resolve(Type type, string id)
        {
            var declared = (DataAccessAttribute)GetCustomAttribute(type, typeof(DataAccessAttribute));
            if (declared == null)
            {
                throw new InvalidOperationException("No DataAccess attribute found on type '{0}'".FormatWith(type.Name));
            }

            return new DataAccessAttribute(declared.CollectionName)
            {
                PrimaryKey = id,
                PreferCache = declared.PreferCache,
                UseVersioning = declared.UseVersioning
            };
        }
    }
}
