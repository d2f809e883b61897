using System;
using System.ComponentModel;
using System.Reflection;

namespace Gaffeine.Data.Enums
{
    /// <summary>
    /// Helpers for enums whose members carry a [Description].
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// The member of T whose [Description] equals description, else default(T).
        /// </summary>
        public static T GetValueFromDescription<T>(this string description) where T : struct
        {
            foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (attribute != null && string.Equals(attribute.Description, description, StringComparison.Ordinal))
                {
                    return (T)field.GetValue(null);
                }
            }

            return default(T);
        }
    }
}
