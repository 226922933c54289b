namespace ELREVEX.Infrastructure.Mag
{
    using System;

    /// <summary>
    /// Protocol identity, made of an id, a version and a transceiver flag, all settable only during
    /// initialisation.
    /// </summary>
    public interface IProtocol
    {
        string Id { get; init; }
        Version Version { get; init; }
        bool IsForTxcvr { get; init; }
    }
}
