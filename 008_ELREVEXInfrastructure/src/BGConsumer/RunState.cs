namespace ELREVEX.Infrastructure.BGConsumer
{
    /// <summary>
    /// Indicates the state of the queue consumer.
    /// </summary>
    public enum RunState
    {
        /// <summary>
        /// Normal running state.
        /// </summary>
        Running,
        /// <summary>
        /// In stopping phase. Triggered by downstream logic.
        /// </summary>
        Stopping,
        /// <summary>
        /// Stopped. Need start()
        /// </summary>
        Stopped,
        /// <summary>
        /// Initial state after allocation.
        /// </summary>
        Init
    }
}
