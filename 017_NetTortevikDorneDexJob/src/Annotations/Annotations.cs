/*
 * Flag sets that say how a type or member is used without a direct reference, and which targets
 * that use covers.
 */
using System;

namespace Net.Tortevik.DorneDex.Job.Annotations
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default joins the first three flags, 1 | 2 | 4 = 7.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        /// <summary>
        /// WithMembers is 1 | 2 = 3.
        /// </summary>
        WithMembers = Itself | Members
    }
}
