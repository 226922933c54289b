/*
 * Defines a Prism event announcing a new mag structure selection; its payload carries only the
 * sender object.
 */
using Prism.Events;

namespace ELREVEX.Views.Events;

public class NewMagStructureSelected : PubSubEvent<NewMagStructureSelectedArgs> { }

public class NewMagStructureSelectedArgs
{
    public NewMagStructureSelectedArgs(object sender)
    {
        Sender = sender;
    }

    public object Sender { get; set; }
}
