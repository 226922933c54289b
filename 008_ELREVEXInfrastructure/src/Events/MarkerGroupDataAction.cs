namespace ELREVEX.Infrastructure.Events
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Indicates the nature of the change to the marker group list.
    /// </summary>
    public enum MarkerGroupDataAction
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
        /// The complete list has been reloaded.
        /// </summary>
        Load,

        /// <summary>
        /// User selected a MarkerGroup.
        /// </summary>
        Select,
    }
}
