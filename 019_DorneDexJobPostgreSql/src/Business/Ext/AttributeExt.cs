/*
 * Maps enum values to and from the strings held in their StringValue attributes. When a value has
 * no such attribute, its own member name is used instead.
 */
using System;
using System.Linq;
using System.Reflection;
using EnumStringValueAttribute = DorneDex.Data.Common.Meta.StringValueAttribute;

namespace DorneDex.Job.PostgreSql.Business.Ext {
    internal static class AttributeExt {

        /// <summary>
        /// Gets string value of the enum to build the keys
        /// </summary>
        public static string GetStringValue(this Enum value) {
            // Looks up the value's declared member by name. A value that is not a single named
            // member makes GetMember return an empty array, and indexing it then throws.
            var attr = value.GetType().GetMember(value.ToString())[0].GetCustomAttributes(typeof(EnumStringValueAttribute), false);
            var attribute = attr.Length > 0 ? attr[0] as EnumStringValueAttribute : null;

            if (attribute == null) {
                return value.ToString();
            }

            return attribute.Value;
        }

        /// <summary>
        /// Gets enum value when provided with it string representation
        /// </summary>
        public static object GetEnumValue(Type type, string value) {
            // An enum's public fields include its members, and each is matched by an exact,
            // case-sensitive comparison on the attribute Value. If two members share a string, the
            // first field returned wins; no match yields null.
            var field = type.GetFields()
                .Where(x => x.GetCustomAttributes(typeof(EnumStringValueAttribute), false).Cast<EnumStringValueAttribute>().Any(x1 => x1.Value == value))
                .FirstOrDefault();

            if (field == null) {
                return null;
            }

            // A static enum field ignores the target argument, so this returns the boxed enum
            // member.
            return field.GetValue(type);
        }
    }
}
