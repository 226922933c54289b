namespace ELREVEX.Infrastructure.Annotations
{
    using System;

    /// <summary>
    /// Specify how method content affects on access to an entity collection content.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>
        /// Nothing happens with collection inside method.
        /// </summary>
        None = 0,

        /// <summary>
        /// Collection is enumerated inside method or collection Count property is used.
        /// </summary>
        Read = 1,

        /// <summary>
        /// Collection item is modified inside method (e.g. Add, Remove, etc).
        /// </summary>
        ModifyExistingContent = 2,

        /// <summary>
        /// Collection item is updated inside method (e.g. Add, Remove, etc).
        /// </summary>
        UpdatedContent = 6
    }
}
