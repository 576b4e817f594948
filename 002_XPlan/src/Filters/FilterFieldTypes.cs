/*
 * Keeps a single registry of filter field types, built once in the static constructor. It reflects
 * over the executing assembly for every class whose direct base class is named FilterFieldType,
 * instantiates each one and stores it under its Field; the lookups read only from that dictionary.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace XPlan.Filters
{
    public static class FilterFieldTypes
    {
        #region Attributes
        private static Dictionary<FilterField, FilterFieldType> types;
        #endregion

        #region Constructor
        static FilterFieldTypes()
        {
            types = new Dictionary<FilterField, FilterFieldType>();

            foreach (var type in GetFilterFieldTypes())
            {
                var instance = (FilterFieldType)Activator.CreateInstance(type);
                // Dictionary.Add throws on a repeated Field, which would fail the static
                // constructor and leave the whole class unusable.
                types.Add(instance.Field, instance);
            }
        }
        #endregion

        #region Operations
        public static FilterFieldType[] GetTypes()
        {
            return types.Values.ToArray();
        }

        /// <summary>
        /// Throws KeyNotFoundException for a field with no registered type.
        /// </summary>
        public static FilterFieldType GetType(FilterField id)
        {
            return types[id];
        }

        public static bool TryGetTypeBySyntaxName(string name, out FilterFieldType type)
        {
            // Returns the first type, in dictionary enumeration order, whose syntax names contain
            // the name under a case-insensitive current-culture comparison; a miss yields null and
            // false.
            foreach (var currType in types.Values)
            {
                if (Common.Common.IndexOf(name, currType.SyntaxNames, StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    type = currType;
                    return true;
                }
            }

            type = null;
            return false;
        }
        #endregion

        #region Helpers
        private static IEnumerable<Type> GetFilterFieldTypes()
        {
            return Assembly.GetExecutingAssembly().GetTypes().Where(type => type.BaseType != null && type.BaseType.Name == typeof(FilterFieldType).Name);
        }
        #endregion
    }
}
