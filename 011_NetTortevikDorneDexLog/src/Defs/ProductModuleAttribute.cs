/*
 * Assembly-level attribute that names a product module. AllowMultiple false allows at most one per
 * assembly, and the name is read-only to callers.
 */
namespace Net.Tortevik.DorneDex.Log.Defs
{
    using System;

    [AttributeUsage(
        AttributeTargets.Assembly, 
        AllowMultiple = false)]
    public class ProductModuleAttribute : Attribute
    {
        public ProductModuleAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }
}
