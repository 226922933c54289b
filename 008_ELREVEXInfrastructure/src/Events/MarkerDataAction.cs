namespace ELREVEX.Infrastructure.Events
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Indicates the nature of the change to the marker list.
    /// </summary>
    public enum MarkerDataAction
    {
        /// <summary>
        /// New target to add to cache list.
        /// </summary>
        Add,

        /// <summary>
        /// Target needs editing.
        /// </summary>
        Edit,

        /// <summary>
        /// Target needs deleting.
        /// </summary>
        Delete,

        /// <summary>
        /// Target should be removed from database AND deleteList.
        /// </summary>
        MultipleDeletes,

        /// <summary>
        /// The primary target list (cache, or minimised list) has been updated.
        /// </summary>
        BackgroundUpdates,

        /// <summary>
        /// The complete list has been reloaded.
        /// </summary>
        Load,

        /// <summary>
        /// The target has been selected.
        /// </summary>
        Select,
    }
}
