/*
 * A responder that does nothing with responses: every handler is empty and HandleResponse returns
 * false, so callers see each response as unhandled. OnDisconnect defaults to an empty action, so
 * it can be invoked without a null check.
 */
using System.Collections.ObjectModel;
using System.Windows.Threading;
using ELREVEX.Model;
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Communication.Responders;

public class NullResponder : IDeviceResponder
{
    public Action OnDisconnect { get; set; } = () => { };
        
    public IDeviceProxy Proxy { get; set; }

    public void ResetResponder()
    {
    }

    public void HandleResponses(Collection<IDeviceRO> responses)
    {
    }

    public bool HandleResponse(IDeviceRO responses)
    {
        return false;
    }

    public void EnqueueResponses(IEnumerable<IDeviceRO> responses)
    {
    }

    public Dispatcher Dispatcher { get; set; }
}
