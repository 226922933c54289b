namespace ELREVEX.Communication;

using System;
using ELREVEX.Parsing.Responses;

/// <summary>
/// Tracks mag and transceiver protocol detection separately, with request and detection times,
/// elapsed time since each request, and unknown flags. RequestProtocol starts a request, and
/// DetectProtocol receives each response.
/// </summary>
public interface IProtocolDetector
{
    DateTime LastTimeMagProtocolRequested { get; }
    DateTime LastTimeMagProtocolDetected { get; set; }
    DateTime LastTimeTxcvrProtocolRequested { get; }
    DateTime LastTimeTxcvrProtocolDetected { get; set; }
    DateTime LastTimeConnectionOpened { get; }
    bool IsMagProtocolUnknown { get; }
    bool IsTxcvrProtocolUnknown { get; }
    TimeSpan ElapsedSinceMagRequest { get; }
    TimeSpan ElapsedSinceTxcvrRequest { get; }

    void RequestProtocol();
    void DetectProtocol(IDeviceRO response);
}
