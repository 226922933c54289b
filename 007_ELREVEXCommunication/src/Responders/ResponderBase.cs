/*
 * Base for responders: HandleResponses passes each response in a collection, in order, to the
 * abstract HandleResponse, ignores the results and skips a null collection. OnDisconnect starts as
 * an empty action.
 */
using ELREVEX.Parsing.Responses;

namespace ELREVEX.Communication.Responders;

public abstract class ResponderBase
{
    public Action OnDisconnect { get; set; } = () => { };
  
    protected ResponderBase()
    {
    }

    public IDeviceProxy Proxy { get; set; }

    public virtual void HandleResponses(System.Collections.ObjectModel.Collection<IDeviceRO> responses)
    {
        if (responses == null)
        {
            return;
        }

        foreach (var response in responses)
        {
            HandleResponse(response);
        }
    }

    public abstract bool HandleResponse(IDeviceRO response);
}
