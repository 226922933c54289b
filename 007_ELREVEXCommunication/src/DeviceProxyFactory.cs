/*
 * Builds and configures device proxies for the Mag, Gps and Repeater device types and keeps them
 * in the Unity container, so the same descriptor gives back the same proxy later. BuildDeviceProxy
 * reuses a proxy already registered under the descriptor's registration name, or resolves a new
 * one. A per-type setup method then attaches a connection, a commander, and a reader with its
 * responders and parse templates, and adds the proxy's methods to the shared ProxyCommands. The
 * finished proxy and its descriptor are stored as container-controlled instances only when nothing
 * is registered under their key yet.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using Unity;
using Unity.Lifetime;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Model;
using ELREVEX.Parsing;
using ELREVEX.Communication.Commanders;
using ELREVEX.Communication.Responders;
using ELREVEX.Parsing.Templates;

namespace ELREVEX.Communication
{
    internal partial class DeviceProxyFactory : IDeviceProxyFactory
    {
        protected IUnityContainer Container { get; private set; }
        public ITransceiver Txcvr { get; }
        public IMag Mag { get; }
        public DeviceProxyFactory(IUnityContainer container, ITransceiver txcvr, IMag mag)
        {
            Container = container;
            Txcvr = txcvr;
            Mag = mag;
        }

        /// <summary>
        /// Resolves a fresh descriptor from the container, sets the requested type on it and passes
        /// it to BuildDeviceProxy. The result is null for any type other than Mag, Gps and
        /// Repeater.
        /// </summary>
        public IDeviceProxy CreateDeviceProxy(DeviceType deviceType)
        {
            var descriptor = Container.Resolve<IDeviceDescriptor>();
            descriptor.DeviceType = deviceType;
            return BuildDeviceProxy(descriptor);
        }

        public IDeviceProxy BuildDeviceProxy(IDeviceDescriptor devDescriptor)
        {
            // A proxy already registered under this descriptor's registration name is reused, so
            // building the same device again reconfigures that instance rather than creating
            // another.
            var proxy = GetRegisteredProxy(devDescriptor) ?? Container.Resolve<IDeviceProxy>();
            proxy.SetDeviceDescriptor(devDescriptor);

            switch (devDescriptor.DeviceType)
            {
                case DeviceType.Mag:
                    proxy = SetupMagProxy(proxy);
                    break;
                case DeviceType.Gps:
                    proxy = SetupGpsProxy(proxy);
                    break;
                case DeviceType.Repeater:
                    proxy = SetupRepeaterProxy(proxy);
                    break;
                // Unsupported types yield null; RegisterProxy and RegisterDeviceDescriptor both
                // return early on a null proxy, so nothing is stored.
                default:
                    proxy = null;
                    break;
            }
            // Registration is skipped when a proxy already sits under the key, so the first
            // instance stays the one the container hands out.
            RegisterProxy(proxy);
            RegisterDeviceDescriptor(proxy, proxy?.DeviceDescriptor);

            return proxy;
        }

        private IDeviceProxy SetupMagProxy(IDeviceProxy proxy)
        {
            // Get the right API for the Mag and Transceiver
            var api = Api.GetApi(Mag.Structure.Protocol, Mag.Structure.IsMultiport);
            // The Mag protocol and multiport flag choose the device Api, and the transceiver
            // protocol chooses a separate Api. Both are fed into the three-argument SetupProxy.
            var txApi = Api.GetTxcvrApi(Mag.Structure.TxcvrProtocol);
            
            // Setup the DeviceReader
            proxy = SetupProxy(proxy, api, txApi);

            return proxy;
        }

        /// <summary>
        /// Strips the ELREVEX.Communication. prefix from each commander and responder type name, so
        /// ELREVEX.Communication.Commanders.X becomes Commanders.X. The null-conditional chains
        /// tolerate a proxy with no commander, reader or responder.
        /// </summary>
        private static void TraceApi(IDeviceProxy proxy)
        {
            const string nameSpace = "ELREVEX.Communication.";

            // Get the implementation for the device and transceiver commanders and responders
            var devCommander = proxy.Commander?.GetType().ToString().Replace(nameSpace, "");
            var devResponder = proxy.DeviceReader?.Responder?.GetType().ToString().Replace(nameSpace, "");

            var txCommander = proxy.TxcvrCommander?.GetType().ToString().Replace(nameSpace, "");
            var txResponder = proxy.DeviceReader?.TxcvrResponder?.GetType().ToString().Replace(nameSpace, "");
        }

        /// <summary>
        /// Returns null when nothing is registered under the descriptor's registration name. A null
        /// descriptor passes a null name, which Unity treats as the default unnamed registration.
        /// </summary>
        private IDeviceProxy GetRegisteredProxy(IDeviceDescriptor? devDescriptor)
        {
            return !Container.IsRegistered<IDeviceProxy>(devDescriptor?.GetRegistrationName()) 
                ? null 
                : Container.Resolve<IDeviceProxy>(devDescriptor?.GetRegistrationName());
        }

        protected IDeviceProxy SetupRepeaterProxy(IDeviceProxy proxy)
        {
            // Repeater proxies get a connection resolved from the container and no commander,
            // responder or templates. Because the responder is null, ConfigureReader leaves the
            // new reader without a Dispatcher or responder.
            var connection = Container.Resolve<IDeviceConnection>(); // Create the connection
            SetupProxy(proxy, connection, null, null, null);

            return proxy;
        }


        protected IDeviceConnection CreateConnection(IDeviceDescriptor descriptor)
        {
            // New connections start disconnected and offer the None, COM and USB serial port
            // types.
            return new DeviceConnection
            {
                DeviceDescriptor = descriptor,
                ConnectionStatus = DeviceConnectionStatus.Disconnected,
                AvailableSerialPortTypes = new List<SerialPortType>
                {
                    SerialPortType.None,
                    SerialPortType.COM,
                    SerialPortType.USB
                }
            };
        }

        protected IDeviceProxy SetupGpsProxy(IDeviceProxy devProxy)
        {
            // A reused proxy keeps its existing connection and responder. Gps proxies always get
            // the fixed GPS template list and a null commander.
            var connection = devProxy.DeviceConnection ?? CreateConnection(devProxy.DeviceDescriptor);

            var responder = devProxy.DeviceReader?.Responder 
                            ?? Container.Resolve<IGpsResponder>();
            var templates = GPSTemplateList.GetTemplateList();
            const ICommander commander = null;

            SetupProxy(devProxy, connection, commander,  responder, templates);
            return devProxy;
        }

        /// <summary>
        /// Uses the provided <see cref="Api"/> to configure the DeviceProxy
        /// Both magnetometer and transceiver, no corresponding MODEL needed
        /// </summary>
        protected IDeviceProxy SetupProxy(IDeviceProxy proxy, Api api, Api txApi)
        {
            // Create the connection if we don't have one
            var connection = proxy.DeviceConnection ?? CreateConnection(proxy.DeviceDescriptor);
            // The connection is kept if the proxy already has one; otherwise a new disconnected
            // one is created.
            proxy.SetDeviceConnection(connection);

            // Instantiate Device DeviceConnection, commander and responders
            var responder = Container.Resolve<IDeviceResponder>(api.ResponderName);
            var commander = Container.Resolve<ICommander>(api.CommanderName);
            var templates = api.Templates;

            // The transceiver side resolves its own responder and commander by the names its Api
            // carries, separate from the device pair above.
            var txResponder = Container.Resolve<IDeviceResponder>(txApi.ResponderName);
            var txCommander = Container.Resolve<ICommander>(txApi.CommanderName);
            var txTemplates = txApi.Templates;

            proxy.SetCommander(commander);
            proxy.SetTxcvrCommander(txCommander);
            // A new reader is resolved on every setup, which replaces any reader on a reused
            // proxy. ConfigureReader then wires both the device and transceiver responders into
            // it.
            proxy.DeviceReader = Container.Resolve<IDeviceReader>();

            ConfigureReader(proxy, responder, templates, txResponder, txTemplates);
            RegisterProxyCommands(proxy);

            return proxy;
        }

        protected IDeviceProxy SetupProxy(IDeviceProxy proxy, IDeviceConnection connection, ICommander commander, IDeviceResponder responder, List<Template> templateList)
        {
            // Unlike the Api overload, this overload never creates a connection; a null one throws
            // ArgumentNullException.
            if (connection == null) throw new ArgumentNullException(nameof(connection), @"Connection cannot be null when configuring a proxy.");
            proxy.SetDeviceConnection(connection);

            // The reader must be assigned before ConfigureReader runs, because ConfigureReader
            // sets its Dispatcher through proxy.DeviceReader.
            proxy.DeviceReader = Container.Resolve<IDeviceReader>();
            ConfigureReader(proxy, responder, templateList);

            proxy.SetCommander(commander);
            RegisterProxyCommands(proxy);

            return proxy;
        }

        /// <summary>
        /// With no responder the reader is returned untouched. Otherwise it gets the WPF
        /// application Dispatcher, which DeviceReader uses to schedule response processing. The
        /// transceiver responder and templates are set only when txResponder is given.
        /// </summary>
        private IDeviceReader ConfigureReader(IDeviceProxy proxy, IDeviceResponder responder, List<Template> devTemplates, IDeviceResponder? txResponder = null, List<Template>? txTemplates = null)
        {
            if (responder == null) return proxy.DeviceReader;

            proxy.DeviceReader.Dispatcher = System.Windows.Application.Current.Dispatcher;
            proxy.SetResponder(responder);
            proxy.SetTemplates(devTemplates);

            if (txResponder != null)
            {
                proxy.SetTxcvrResponder(txResponder);
                proxy.SetTxcvrTemplates(txTemplates);
            }

            return proxy.DeviceReader;
        }

        private void RegisterProxy(IDeviceProxy proxy)
        {
            if (proxy == null) return;
            var key = proxy.GetRegistrationName();
            if (!Container.IsRegistered<IDeviceProxy>(key))
                Container.RegisterInstance(key, proxy, new ContainerControlledLifetimeManager());
        }

        private void RegisterDeviceDescriptor(IDeviceProxy proxy, IDeviceDescriptor devDescriptor)
        {
            if (proxy == null) return;
            // The key comes from proxy.DeviceDescriptor, which BuildDeviceProxy also passes in as
            // devDescriptor, so the key and the stored instance describe the same device.
            var key = proxy.DeviceDescriptor.GetRegistrationName();
            if (!Container.IsRegistered<IDeviceDescriptor>(key))
                Container.RegisterInstance(key, devDescriptor, new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Each call adds a further set of handlers to the shared ProxyCommands, so a rebuilt proxy
        /// registers again. DisconnectAll is bound to this proxy's own descriptor.
        /// </summary>
        private static void RegisterProxyCommands(IDeviceProxy proxy)
        {
            ProxyCommands.Connect.RegisterCommand(new DelegateCommand<object>(proxy.Connect));
            ProxyCommands.DisconnectAll.RegisterCommand(new DelegateCommand(() => proxy.Disconnect(proxy.DeviceDescriptor)));
            ProxyCommands.Disconnect.RegisterCommand(new DelegateCommand<object>(proxy.Disconnect));
            ProxyCommands.Ping.RegisterCommand(new DelegateCommand<object>(proxy.TestConnection));
            ProxyCommands.SetSerialPort.RegisterCommand(new DelegateCommand<object>(proxy.SetSerialPort));
            ProxyCommands.SendText.RegisterCommand(new DelegateCommand<SendTextArgs>(proxy.SendText));
        }

        /// <summary>
        /// Clears every handler on the six shared commands, whichever proxy registered it.
        /// </summary>
        public void UnregisterAllProxyCommands()
        {
            ProxyCommands.Connect.UnregisterAll();
            ProxyCommands.DisconnectAll.UnregisterAll();
            ProxyCommands.Disconnect.UnregisterAll();
            ProxyCommands.Ping.UnregisterAll();
            ProxyCommands.SetSerialPort.UnregisterAll();
            ProxyCommands.SendText.UnregisterAll();
        }
    }
}
