// ReSharper disable CheckNamespace

using System;

namespace Net.Tortevik.DorneDex.Destination.Annotations {
    /// <summary>
    /// Indicates that marked element should be localized or not
    /// </summary>
    /// <example>
    /// [LocalizationRequiredAttribute(true)]
    /// public class Foo {
    ///   private string str = "my string"; // Warning: Localizable string
    /// }
    /// </example>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : Attribute {
        /// <summary>
        /// Without an argument, the element is marked as requiring localization.
        /// </summary>
        public LocalizationRequiredAttribute()
            : this(true) {
        }

        public LocalizationRequiredAttribute(bool required) {
            Required = required;
        }

        [UsedImplicitly]
        public Boolean Required { get; private set; }

        /// <summary>
        /// Equal only to another LocalizationRequiredAttribute with the same Required flag. Null
        /// and other types are unequal.
        /// </summary>
        public override Boolean Equals(Object obj) {
            LocalizationRequiredAttribute attribute = obj as LocalizationRequiredAttribute;
            return attribute != null && attribute.Required == Required;
        }

        public override Int32 GetHashCode() {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Indicates that the marked method builds string by a format pattern
    /// and formats it with the given parameters
    /// </summary>
    /// <param name="formatParameterName">Specifies which parameter is a format string</param>
    /// <example>
    /// [StringFormatMethod("format")]
    /// void Invoke(String format, params Object[] p) { }
    /// void Test() { Invoke("{0}_{1}_{2}_{3}", null, null, null, null); } // Warning: Non-existing arguments in format string
    /// </example>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class StringFormatMethodAttribute : Attribute {
        /// <summary>
        /// formatParameterName must match the name of the format parameter on the marked method, as
        /// in the example above.
        /// </summary>
        public StringFormatMethodAttribute(String formatParameterName) {
            FormatParameterName = formatParameterName;
        }

        [UsedImplicitly]
        public String FormatParameterName { get; private set; }
    }

    /// <summary>
    /// This marker and the ones below carry no data. Their meaning lies only in the analysis
    /// tooling that reads them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class InvokerParameterNameAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// Each use names one base type. AllowMultiple lets a class require several.
        /// </summary>
        public BaseTypeRequiredAttribute(Type baseType) {
            BaseTypes = new[] { baseType };
        }

        public Type[] BaseTypes { get; private set; }
    }

    [MeansImplicitUse]
    public sealed class PublicAPIAttribute : Attribute
    {
        public PublicAPIAttribute() { }
        /// <summary>
        /// The comment text is accepted but not stored.
        /// </summary>
        public PublicAPIAttribute(String comment) { }
    }

    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    public sealed class InstantHandleAttribute : Attribute { }

    /// <summary>
    /// Indicates that a method does not make any observable state changes.
    /// The same as <c>System.Diagnostics.Contracts.PureAttribute</c>.
    /// </summary>
    /// <example>
    /// [Pure] int Multiply(int x, int y) => x * y;
    /// void TestMultiplies() {
    ///   Multiply(42, 86); // Warning: Return value of pure method remains unused.
    /// }
    /// </example>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class PureAttribute : Attribute { }

    /// <summary>
    /// The AspMvc and Razor markers below differ only in where AttributeUsage lets each be placed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute { }
    
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class AspMvcSupressViewErrorAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcViewAttribute : PathReferenceAttribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class AspMvcActionSelectorAttribute : Attribute { }
    
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
    public sealed class RazorSectionAttribute : Attribute { }
}
