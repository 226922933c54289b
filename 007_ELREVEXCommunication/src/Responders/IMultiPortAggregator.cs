namespace ELREVEX.Communication.Responders;

#pragma warning disable
using System;
using System.Collections.Generic;

using ELREVEX.Infrastructure.VO;
using ELREVEX.Parsing.Responses.Syn;

/// <summary>
/// Combines input from several device proxies. It takes node-list and time responses per proxy,
/// merges a mag reading into a list of readings, and handles a device disconnect by id.
/// </summary>
public interface IMultiPortAggregator
{
    bool HandleNodeListResponse(SynNodeListRO rsp, IDeviceProxy proxy);
    void HandleSynTimeResponse(Syn2TimeRO stro, IDeviceProxy proxy);

    List<MagReadingVO> MergeReading(MagReadingVO mr, IDeviceProxy proxy);
    void DisconnectHandler(Guid deviceId);
}
