using System;

namespace MobileClient.Annotations
{
    /// <summary>
    /// Specify the additional context to determine that the program element will be used (read, written) by application code.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default implicit use of the program element: read, assigned, instantiated and explicit use of all constructors except copy constructor (if any).
        /// This single option can be used instead of combination of Assign, (InstantiatedWithFixedConstructorSignature || InstantiatedNoFixedConstructorSignature) and Access.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        /// Only entity marked with attribute considered used.
        /// </summary>
        Access = 1,

        /// <summary>
        /// Indicates implicit assignment to a member.
        /// </summary>
        Assign = 2,

        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature. That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// Indicates implicit instantiation of a type.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }
}
