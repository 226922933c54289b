namespace ELREVEX.Communication;

#pragma warning disable
using System;
using System.Collections.Generic;

using ELREVEX.Communication.Commanders;
using ELREVEX.Communication.Responders;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Model;
using ELREVEX.SerialCom;
using ELREVEX.Parsing;

/// <summary>
/// Owns one device's serial link, its commanders, its readers and its parsing setup; the main
/// device and the transceiver each have their own commander, responder and templates.
/// </summary>
public interface IDeviceProxy
{
    public Guid Id { get; }
    public IDeviceDescriptor DeviceDescriptor { get; }
    public IDeviceConnection DeviceConnection { get; }
    public ISerialPort SerialPort { get; set; }
    public ICommander Commander { get; }
    public ICommander TxcvrCommander { get; }
    public IDeviceReader DeviceReader { get; set; }
    /// <summary>
    /// When set, prompts from the device are not waited on.
    /// </summary>
    public bool IgnoreDevicePrompts { get; set; }
    public DeviceProxyAccessMode AccessMode { get; set; }
    /// <summary>
    /// The longest expected gap between messages; it is used together with
    /// TimeLastCommunicationReceived.
    /// </summary>
    public TimeSpan MaxCommunicationDelay { get; set; }
    public bool IsWaitingForPrompt { get; set; }

    public void Disable();
    public bool CanSetSerialPortFromSettings(object param);
    public void SetSerialPort(object param);
    public void SendText(SendTextArgs args);
    /// <summary>
    /// Sends the message and blocks the caller for the timeout given, so a series of these calls
    /// spaces commands on the wire.
    /// </summary>
    public void SendBlocking(string msg, TimeSpan blockTimeout);
    /// <summary>
    /// Sends the message so that it goes out by the given UTC deadline, which is how clock setting
    /// is aligned to a second boundary.
    /// </summary>
    public void SendByDeadline(string msg, DateTime deadline);
    public bool Send(string s);
    public bool SendNow(string msg);
    /// <summary>
    /// Times the final character of the message to arrive by the deadline.
    /// </summary>
    public bool SendLastCharBy(DateTime deadline, string msg);
    public bool SendParameter(string param);
    public void ClearQueue();
    public void Connect(object param);
    public void Disconnect(object param);
    public void WaitForResponse(TimeSpan waitInterval);
    public void WaitForPrompt(TimeSpan waitInterval);
    public void TestConnection(object param);

    DateTime TimeLastCommunicationReceived { get; set; }
    bool IsWaitingForResponse { get; set; }

    #region DeviceProxy building
    /// <summary>
    /// The setters below assemble a proxy step by step, and are used by the factory.
    /// </summary>
    void SetDeviceConnection(IDeviceConnection devCon);
    string GetRegistrationName();
    void SetCommander(ICommander commander);
    void SetTxcvrCommander(ICommander txCommander);
    void SetDeviceDescriptor(IDeviceDescriptor devDesc);
    void SetTxcvrApi(Api txcvrApi);
    void SetTxcvrResponder(IDeviceResponder responder);
    void SetTxcvrTemplates(List<Template> templates);
    void SetTemplates(List<Template> newTemplates);
    void SetResponder(IDeviceResponder responder);
    void SetApi(Api api);
    #endregion DeviceProxy building
}

/// <summary>
/// Sets which directions of traffic the proxy allows.
/// </summary>
public enum DeviceProxyAccessMode
{
    ReadWrite,
    ReadOnly,
    WriteOnly
}

internal interface IDeviceProxyFactory
{
    IDeviceProxy CreateDeviceProxy(DeviceType deviceType);
    void UnregisterAllProxyCommands();
    /// <summary>
    /// Builds a complete proxy from a descriptor, while CreateDeviceProxy works from a device type
    /// only.
    /// </summary>
    IDeviceProxy BuildDeviceProxy(IDeviceDescriptor devDescriptor);
}
