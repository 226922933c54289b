namespace ELREVEX.Views.Error
{
    /// <summary>
    /// Base interface for the main widget
    /// and it's low attention counterpart.
    /// </summary>
    public interface IErrorNotificationView
    {
        /// <summary>
        /// Both variants share the same error model.
        /// </summary>
        IErrorMonitorPresentationModel Model { get; set; }

    }
}
