namespace Microsoft.CodeAnalysis
{
    using System;

    /// <summary>
    /// This is a copy of the C# / VB compiler's embedded attribute.
    /// 
    /// When the C#/VB compiler sees usage of a type declared within the assembly under compilation
    /// it will mark the target with 'Microsoft.CodeAnalysis.Embedded'
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
