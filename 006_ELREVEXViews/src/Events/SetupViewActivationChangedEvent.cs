/*
 * Defines a Prism event reporting whether the setup view was activated or deactivated, with the
 * publishing object passed as Sender.
 */
using Prism.Events;

namespace ELREVEX.Views.Events;

public class SetupViewActivationChangedEvent : PubSubEvent<SetupViewActivationChangedEventArgs> { }

public class SetupViewActivationChangedEventArgs
{
    public SetupViewActivationChangedEventArgs(object sender, bool isActivated)
    {
        Sender = sender;
        IsActivated = isActivated;
    }

    public object Sender { get; set; }

    public bool IsActivated { get; set; }
}
