/*
 * Prism pub/sub event whose payload is the shared ProgressEventArgs.
 */
namespace ELREVEX.Infrastructure.Events
{
    public class ExportProgressEvent : Prism.Events.PubSubEvent<ProgressEventArgs>
    {
    }
}
