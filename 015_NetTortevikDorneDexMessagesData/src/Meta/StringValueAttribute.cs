/*
 * Maps enum values to text held in an attribute on each enum field, and back again. GetStringValue
 * finds the field named by the value and reads its attribute. GetEnumValue scans the type's public
 * fields for attribute text matching under the given comparison. Both return the caller's default
 * when nothing matches.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Net.Tortevik.DorneDex.Messages.Data.Meta
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        public static string GetStringValue(Enum eval, string defValue = null)
        {
            var type = eval.GetType();
            // ToString names a single field only for a defined, uncombined value; otherwise
            // GetField finds nothing and the default is returned.
            FieldInfo fieldInfo = type.GetField(eval.ToString());
            if (fieldInfo == null)
                return defValue;
            StringValueAttribute[] attribs = fieldInfo.GetCustomAttributes(typeof (StringValueAttribute), false).OfType<StringValueAttribute>().ToArray();
            string result = attribs.Length > 0 ? attribs[0].Value : defValue;
            return result;
        }

        public static T GetEnumValue<T>(string value, StringComparison comparison, T defValue)
            where T: struct, IConvertible
        {
            var type = typeof(T);

            // When several fields carry matching text, the first field in reflection order wins.
            FieldInfo match = type.GetFields().FirstOrDefault(x => x.GetCustomAttributes(typeof(StringValueAttribute), false).OfType<StringValueAttribute>().Any(x1 => x1.Value.Equals(value, comparison)));
            var result = (T)(match != null ? match.GetValue(null) : defValue);
            return result;
        }
    }
}
