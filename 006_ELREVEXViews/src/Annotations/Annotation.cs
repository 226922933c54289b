using System;

namespace ELREVEX.Views.Annotations
{
    /// <summary>
    /// Defines conditions type used in the <see cref="AssertionRequiredAttribute"/> attribute,
    /// </summary>
    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        /// <summary>
        /// A null parameter (Nullable type attribute is supposed to be specified).
        /// </summary>
        IS_NULL = 2,
        /// <summary>
        /// A non-null parameter.
        /// </summary>
        IS_NOT_NULL = 3,
    }

    /// <summary>
    /// Indicates the type of parameter usage supported by the framework
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>Indicates that the parameter is not applicable for collection (can be used with non-collection types).</summary>
        None = 0,
        /// <summary>Enumerable methods reads the colleciton items.</summary>
        Read = 1,
        /// <summary>
        /// Method may change items that are already in the collection.
        /// </summary>
        ModifyExistingContent = 2,
        /// <summary>Method can add, remove items in the collection</summary>
        UpdatedContent = 6,  // includes ModifyExistingContent flag
    }

    /// <summary>
    /// Specifies the details on implicitly used symbol when marked 
    /// with <see cref="ImplicitUseKindFlags.InstantiatedWithFixedConstructorSignature"/> or <see cref="ImplicitUseKindFlags.InstantiatedNoFixedConstructorSignature"/>.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>Default value.</summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Usage of a field or a property when an object is implicitly instantiated (Prism).</summary>
        Access = 1,
        /// <summary>Specify when an attribute value is assigned (Prism, ASP.NET).</summary>
        Assign = 2,
        /// <summary>Specify when an object is instantiated via runtime-provided metadata with a fixed constructor signature.</summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>Specify when an object is instantiated via runtime-provided metadata with an undefined (i.e. Unity) constructor signature.</summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// Specify what is considered used implicitly when marked
    /// with <see cref="ImplicitUseKindFlags.InstantiatedWithFixedConstructorSignature"/> or <see cref="ImplicitUseKindFlags.InstantiatedNoFixedConstructorSignature"/>.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>Specify itself as a target.</summary>
        Default = Itself,
        /// <summary>
        /// Applies to the marked symbol only.
        /// </summary>
        Itself = 1,
        /// <summary>Includes the symbol members in the target (Prism).</summary>
        Members = 2,
        /// <summary>
        /// Value 3: the symbol together with its members.
        /// </summary>
        WithMembers = Itself | Members
    }
}
