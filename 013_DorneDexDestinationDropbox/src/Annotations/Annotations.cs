using System;
using Net.Tortevik.DorneDex.Destination.Annotations;
// ReSharper disable MemberCanBeProtected.Global
// ReSharper disable UnusedMember.Global
// ReSharper disable UnusedTypeParameter
// ReSharper disable UnusedParameter.Global

#pragma warning disable 1591

namespace DorneDex.Destination.Dropbox.Annotations {

    /// <summary>
    /// Indicates that the result of a method call is not used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field)]
    public sealed class UsedImplicitlyAttribute : Attribute {
    }

    /// <summary>
    /// Marks elements whose text is, or is not, expected to be localized; a single instance may be
    /// applied to an element.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : Attribute {
        /// <summary>
        /// If you do not set <see cref="Required"/>, then "Required" set to <c>true</c> by default.
        /// </summary>
        public LocalizationRequiredAttribute()
            : this(true) {
        }

        /// <summary>
        /// The parameter name is escaped with @ so it can match the property name used by the
        /// annotation tooling.
        /// </summary>
        public LocalizationRequiredAttribute(bool @required) {
            Required = required;
        }

        [UsedImplicitly]
        public bool Required { get; private set; }

        /// <summary>
        /// Two instances are equal only when both are of this type and carry the same Required
        /// flag.
        /// </summary>
        public override bool Equals(object obj) {
            LocalizationRequiredAttribute annotation = obj as LocalizationRequiredAttribute;
            return annotation != null
                   && annotation.Required == Required;
        }

        /// <summary>
        /// The hash comes from the base attribute, so instances that are equal here keep consistent
        /// hashes only as far as the base implementation guarantees.
        /// </summary>
        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Indicates that this method is a custom format string method.
    /// For example, a method Foo(string format, params object[] args)
    /// has the attribute in the following usage: [StringFormatMethod("format")]
    /// then the compiler will check that the format string is consistent
    /// with the parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class StringFormatMethodAttribute : Attribute {
        /// <summary>
        /// The argument names the parameter of the marked method that holds the format string, e.g.
        /// "format" for Foo(string format, params object[] args).
        /// </summary>
        public StringFormatMethodAttribute(string formatParameterName) {
            FormatParameterName = formatParameterName;
        }

        [UsedImplicitly]
        public string FormatParameterName { get; private set; }
    }

    /// <summary>
    /// It indicates that some method parameters acceptable values can be found thought invocation of the some method specified.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class InvokerParameterNameAttribute : Attribute { }

    /// <summary>
    /// Indicates that the attributed type or its descendant is required base type for the all inheritors.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute {
        /// <summary>
        /// One type per attribute instance; AllowMultiple on the class lets several base types be
        /// declared by repeating it.
        /// </summary>
        public BaseTypeRequiredAttribute(Type baseType) {
            BaseTypes = new[] { baseType };
        }

        /// <summary>
        /// Always a one-element array holding the type given to the constructor.
        /// </summary>
        public Type[] BaseTypes { get; private set; }
    }

    /// <summary>
    /// Indicates that the marked method implicitly used as public API.
    /// </summary>
    [MeansImplicitUse]
    public sealed class PublicAPIAttribute : Attribute
    {
      /// <summary>
      /// Both constructors ignore their input, so the comment overload only documents intent in
      /// source.
      /// </summary>
      public PublicAPIAttribute()
      {
      }

      public PublicAPIAttribute(string comment)
      {
      }
    }

    /// <summary>
    /// Indicates that parameter value passed to method handler on evaluation stage.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    public sealed class InstantHandleAttribute : Attribute { }

    /// <summary>
    /// Indicates that the marked method must be treated as pure. This means that calling this method should be removed
    /// if the returned value is not used or the call input parameters evaluation has no side effects.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class PureAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the single string parameter of the attributed enumeration is the text path pointing to the ASP.NET MVC master view.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : Attribute
    {
      public AspMvcMasterAttribute() { }
    }

    /// <summary>
    /// Indicates that the single type parameter of the attributed enumeration is the ASP.NET MVC model type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : Attribute
    {
      public AspMvcModelTypeAttribute() { }
    }

    /// <summary>
    /// Indicates that the single type parameter of the attributed method is the ASP.NET MVC model type
    /// and the action method is the ASP.NET MVC partial view.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute {
      /// <summary>
      /// Inherits path-reference semantics so the string argument is treated as a view path.
      /// </summary>
      public AspMvcPartialViewAttribute() : base() { }
    }

    /// <summary>
    /// ASP.NET MVC attribute. Allows disabling inspections for MVC views within a class or a method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class AspMvcSupressViewErrorAttribute : Attribute { }

    /// <summary>
    /// ASP.NET MVC attribute. Indicates that parameter is an MVC display template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : Attribute
    {
      public AspMvcDisplayTemplateAttribute() { }
    }

    /// <summary>
    /// ASP.NET MVC attribute. Indicates that parameter is an MVC editor template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute
    {
      public AspMvcEditorTemplateAttribute() { }
    }

    /// <summary>
    /// ASP.NET MVC attribute. Indicates that the single string parameter of the attributed enumeration is a Razor view path.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcViewAttribute : PathReferenceAttribute {
      /// <summary>
      /// Same as the partial view marker, but for full Razor views.
      /// </summary>
      public AspMvcViewAttribute() : base() { }
    }

    /// <summary>
    /// ASP.NET MVC attribute. Indicates that the attributed element(string parameter or some enumeration) is the action name selector.
    /// </summary>  
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class AspMvcActionSelectorAttribute : Attribute
    {
      public AspMvcActionSelectorAttribute() { }
    }

    /// <summary>
    /// RazorSectionAttribute marks a MVC Razor helpers a section parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
    public sealed class RazorSectionAttribute : Attribute
    {
    }
}
