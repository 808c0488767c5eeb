using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns
{
    /// <summary>
    /// Represent a set of utility methods to deal with enum
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Get the <see cref="DescriptionAttribute"/> for a value of an enum.
        /// Returns <see cref="string.Empty"/> if no value is found
        /// </summary>
        /// <typeparam name="T">The type of enum</typeparam>
        /// <param name="enumTypeValue">The value of the enum</param>
        /// <returns>the <see cref="DescriptionAttribute.Description"/> for the value given or an empty string</returns>
        public static string GetDescription<T>(this T enumTypeValue) where T : Enum
        {
            // The value must be a named member of T. A combined or undefined numeric value has no
            // matching field, so GetField returns null and this line throws.
            DescriptionAttribute[] attributes = typeof(T)?.GetField(enumTypeValue.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];

            if (attributes == null || !attributes.Any())
            {
                return string.Empty;
            }

            // Only the first DescriptionAttribute is used.
            return attributes[0].Description;
        }

        /// <summary>
        /// Get the enum value for the given <paramref name="description"/>
        /// Returns the default value of the enum if no value is found
        /// </summary>
        /// <typeparam name="T">The type of enum</typeparam>
        /// <param name="description">The description attribute value</param>
        /// <returns>the enum value or the default value of the enum if it does not exit</returns>
        public static T GetEnumFromDescription<T>(this string description) where T : Enum
        {
            Type type = typeof(T);
            Dictionary<string, T> descriptionToEmum = new Dictionary<string, T>();
            foreach (var item in Enum.GetValues(type))
            {
                FieldInfo fieldInfo = type.GetField(item.ToString());
                DescriptionAttribute descriptionAttribute = fieldInfo.GetCustomAttribute<DescriptionAttribute>(false);

                if(descriptionAttribute != null)
                {
                    // When two members share a description, the later member wins.
                    descriptionToEmum[descriptionAttribute.Description] = (T)fieldInfo.GetValue(item);
                }
            }

            // Matching is exact and case-sensitive. A null description throws from ContainsKey.
            if (!descriptionToEmum.ContainsKey(description))
            {
                // An unknown text falls back to the member with value 0, for example
                // AddableColumnType.Assay, so it cannot be told apart from a real match on that
                // member.
                return default(T);
            }

            return descriptionToEmum[description];
        }

        /// <summary>
        /// Get a distinct set of values for the enum given
        /// </summary>
        /// <typeparam name="T">The type of the enum</typeparam>
        /// <returns>The value of the enum without any duplicate values</returns>
        public static HashSet<T> GetDistinctValues<T>() where T : Enum
        {
            HashSet<T> values = new HashSet<T>();
            // Enum.GetValues also returns aliases that share a numeric value; the HashSet keeps
            // only one of them.
            foreach (var item in Enum.GetValues(typeof(T)))
            {
                if(item is T)
                {
                    T itemTyped = (T)item;
                    values.Add(itemTyped);
                }   
            }

            return values;
        }
    }
}
