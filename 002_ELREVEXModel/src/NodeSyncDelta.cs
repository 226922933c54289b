/*
 * Pairs a node id with its latest measured clock offset.
 */
using System;

namespace ELREVEX.Model;

public class NodeSyncDelta
{
    public TimeSpan Delta { get; set; }

    public string NodeId { get; set; }

    public NodeSyncDelta()
    {
    }
}
