namespace ELREVEX.Infrastructure.Events
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Indicates the nature of the change to the secondary list.
    /// </summary>
    public enum DataAction
    {
        /// <summary>
        /// Something has been added.
        /// </summary>
        Add,

        /// <summary>
        /// Something has been edited.
        /// </summary>
        Edit,

        /// <summary>
        /// Something has been deleted.
        /// </summary>
        Delete,

        /// <summary>
        /// Multiple depending upon something list list is being deleted.
        /// </summary>
        MultipleDeletes,

        /// <summary>
        /// The primary list has been reloaded in the background.
        /// </summary>
        Load,

        /// <summary>
        /// Data action to cancel editing.
        /// </summary>
        CancelEdit,

        /// <summary>
        /// Data action to cancel deletes.
        /// </summary>
        CancelDelete,

        /// <summary>
        /// The target has been selected.
        /// </summary>
        Select,
    }
}
