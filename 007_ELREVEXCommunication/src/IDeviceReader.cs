/*
 * Describes how a device reader is wired. It holds the serial port, a parser, a general and a
 * transceiver responder, the proxy id and device descriptor, and a Dispatcher. EnqueueResponses
 * accepts parsed response objects.
 */
namespace ELREVEX.Communication;

#pragma warning disable
using System;
using System.Collections.Generic;
using System.Windows.Threading;

using ELREVEX.Communication.Responders;
using ELREVEX.Infrastructure;
using ELREVEX.SerialCom;
using ELREVEX.Parsing;
using ELREVEX.Parsing.Responses;

public interface IDeviceReader
{
    public IParser Parser { get; set; }
    public ISerialPort SerialPort { get; set; }
    public IDeviceResponder Responder { get; set; }
    public Guid ProxyId { get; set; }
    IDeviceDescriptor DeviceDescriptor { get; set; }

    public void EnqueueResponses(IEnumerable<IDeviceRO> responses);
    Dispatcher Dispatcher { get; set; }
    IDeviceResponder TxcvrResponder { get; set; }
}
