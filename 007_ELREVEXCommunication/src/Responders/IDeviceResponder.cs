namespace ELREVEX.Communication.Responders;

using System;
using System.Collections.ObjectModel;

using ELREVEX.Parsing.Responses;

/// <summary>
/// Handles parsed device responses one at a time or as a collection for its proxy. An OnDisconnect
/// action is attached.
/// </summary>
public interface IDeviceResponder
{
    IDeviceProxy Proxy { get; set; }
    void HandleResponses(Collection<IDeviceRO> responses);
    bool HandleResponse(IDeviceRO responses);
    Action OnDisconnect { get; set; }
}
