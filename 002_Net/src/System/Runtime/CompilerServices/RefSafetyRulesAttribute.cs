/*
 * Module-level attribute, single and not inherited, whose constructor stores its integer argument
 * in Version.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    {
        public RefSafetyRulesAttribute(int d)
        {
            this.Version = d;
        }
    }
}
