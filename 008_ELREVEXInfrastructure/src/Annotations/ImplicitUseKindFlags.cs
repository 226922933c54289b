namespace ELREVEX.Infrastructure.Annotations
{
    using System;

    /// <summary>
    /// Specify which usage of a member or type is retained.
    /// </summary>
    /// <seealso cref="ImplicitUseTargetFlags"/>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Used here before it is declared, which is allowed for enum members; it combines to 7.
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

    /// <summary>
    /// Specify what is considered to be used implicitly when marked with <see cref="ImplicitUseKindFlags"/> or <see cref="ImplicitUseTargetFlags"/>.
    /// </summary>
    /// <seealso cref="ImplicitUseKindFlags"/>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Same as Itself.
        /// </summary>
        Default = Itself,
        /// <summary>
        /// Entity marked with attribute is considered used.
        /// </summary>
        Itself = 1,
        /// <summary>
        /// Members of entity marked with attribute are considered used.
        /// </summary>
        Members = 2,
        /// <summary>
        /// Value 3: the entity and its members.
        /// </summary>
        WithMembers = Itself | Members
    }
}
