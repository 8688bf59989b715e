/*
 * Defines an attribute that can be placed once per module and stores the integer version passed to
 * its constructor.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage( AttributeTargets.Module, AllowMultiple = false, Inherited = false )]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute( int e )
        {
            this.Version = e;
        }
    }
}
