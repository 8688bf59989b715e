namespace DorneDex.Data.Common.Meta;

using System;
using System.Linq;

/// <summary>
/// Represents a generic enum method extension.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class StringValueAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="StringValueAttribute"/> class.
    /// </summary>
    /// <param name="value">Constant equivalent of an enum setting.</param>
    public StringValueAttribute(string value)
    {
        this.Value = value;
    }

    /// <summary>
    /// Gets constant equivalent of an enum setting.
    /// </summary>
    public string Value { get; }

    /// <summary>
    /// Gets a current enum value StringValue.
    /// </summary>
    /// <param name="eval">current enum value.</param>
    /// <param name="defValue"></param>
    /// <returns>Current enum StringValue.</returns>
    public static string GetStringValue(Enum eval, string defValue = null)
    {
        // The name returned by ToString is used to look up the field, so a value that matches no
        // named member, such as a combined flag value, gives a null field and throws here.
        var stringValueAttrs = eval.GetType().GetField(eval.ToString())
            .GetCustomAttributes(typeof(StringValueAttribute), false)
            .OfType<StringValueAttribute>().ToArray();
        if (stringValueAttrs.Length == 0)
        {
            return defValue;
        }
        else
        {
            // Several attributes are allowed per field; only the first is used when writing, while
            // all of them are accepted when reading, so extra values act as input aliases.
            return stringValueAttrs[0].Value;
        }
    }

    /// <summary>
    /// Get an enum value from an value
    /// </summary>
    /// <typeparam name="T">Type of enum</typeparam>
    /// <param name="value">An enum's StringValue</param>
    /// <param name="comparison">StringComparison</param>
    /// <param name="defValue">default value</param>
    /// <returns>An enum value</returns>
    public static T GetEnumValue<T>(string value, StringComparison comparison, T defValue)
        where T : struct, IConvertible
    {
        return (T)GetEnumValue(typeof(T), value, comparison, defValue);
    }

    /// <summary>
    /// Get an enum value from an value
    /// </summary>
    /// <param name="type">Type of enum</param>
    /// <param name="value">An enum's StringValue</param>
    /// <param name="comparison">StringComparison.CurrentCultureIgnoreCase</param>
    /// <param name="defValue">default value</param>
    /// <returns>An enum value</returns>
    public static object GetEnumValue(Type type, string value, StringComparison comparison, object defValue)
    {
        // The first field in declaration order whose attribute matches wins, so a string shared by
        // two members always resolves to the earlier one.
        var field = type.GetFields()
            .FirstOrDefault(x => x.GetCustomAttributes(typeof(StringValueAttribute), false)
            .OfType<StringValueAttribute>().Any(x1 => x1.Value.Equals(value, comparison)));

        if (field == null)
        {
            return defValue;
        }

        // Enum members are static fields, which is why null is passed as the instance; the result
        // is boxed as the enum type.
        return field.GetValue(null);
    }

    /// <summary>
    /// Get an enum value from an value
    /// </summary>
    /// <param name="value">An enum's StringValue</param>
    /// <param name="comparison">StringComparison.CurrentCultureIgnoreCase</param>
    /// <returns>An enum value</returns>
    public static T? GetEnumValue<T>(string value, StringComparison comparison)
        where T : struct, IConvertible
    {
        var field = typeof(T).GetFields().FirstOrDefault(
            x => x.GetCustomAttributes(typeof(StringValueAttribute), false)
                .OfType<StringValueAttribute>().Any(x1 => x1.Value.Equals(value, comparison)));

        if (field == null)
        {
            return null;
        }

        // Unlike the overload taking a default, this gives null when nothing matches, so callers
        // can tell a missing match from a real member.
        return (T)field.GetValue(null);
    }
}
