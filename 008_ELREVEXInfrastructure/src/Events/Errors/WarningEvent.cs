using Prism.Events;

namespace ELREVEX.Infrastructure.Events.Errors
{
    /// <summary>
    /// Strictly for showing a message box
    /// </summary>
    public class UserReadWarningEvent : PubSubEvent<WarningEventArgs> { }

    /// <summary>
    /// Mostly for updating text displays
    /// </summary>
    public class WarningEvent : PubSubEvent<WarningEventArgs> { }
}
