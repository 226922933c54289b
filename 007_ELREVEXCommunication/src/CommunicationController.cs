/*
 * Sets up the device-communication layer and routes application commands to it. Run registers the
 * command handlers, builds proxies for the main magnetometer, the GPS and the repeater, binds the
 * serial-port commands to those proxies, then registers the file-import commands and the
 * per-device loggers. The Unity container is the shared store: port settings, serial-port monitors
 * and proxies are looked up there by a descriptor's registration name or by proxy id. The
 * serial-port commands capture proxy instances, so the proxies must exist before
 * RegisterSerialPortCommands runs. InitDeviceProxies later rebuilds the proxies from their
 * existing descriptors, so their settings and monitors are found again.
 */
using ELREVEX.Model;
using Prism.Events;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace ELREVEX.Communication
{
    using DebugTools.SerialPortMonitor;
    using Import;
    using Infrastructure;
    using Infrastructure.Commands;
    using Infrastructure.Device;
    using Infrastructure.Events;
    using Infrastructure.Logging;
    using Infrastructure.Mag;
    using Infrastructure.VO;
    using Prism.Commands;
    using SerialCom;
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using Unity.Lifetime;

    public class CommunicationController
    {
        public IEventAggregator EventAggregator { get; set; }

        public CommunicationController(IUnityContainer container, IGuideLine guideLine,
                                       IMag mag, IGPS gps, IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
            Container = container;
            GuideLine = guideLine;
            Mag = mag;
            Gps = gps;

            // The factory is resolved here rather than injected, so IDeviceProxyFactory must
            // already be registered when this controller is constructed.
            ProxyFactory = Container.Resolve<IDeviceProxyFactory>();
        }

        protected IUnityContainer Container { get; set; }
        public IGuideLine GuideLine { get; }
        public IMag Mag { get; }
        public IGPS Gps { get; }

        private IDeviceProxyFactory ProxyFactory { get; }
        protected IDeviceProxy GPSProxy;
        protected IDeviceProxy MainMagProxy;
        protected IDeviceProxy RepeaterProxy { get; set; }

        /// <summary>
        /// Null until Run has called RegisterGpsSerialPortCommands; it is kept so the command's
        /// CanExecute source, GPSProxy.CanSetSerialPortFromSettings, stays reachable.
        /// </summary>
        public DelegateCommand<object> SetGPSSerialPortCommand;

        public DelegateCommand<object> SetRepeaterSerialPortCommand;


        /// <summary>
        /// The order matters: the proxies are created before the serial-port commands, which bind
        /// to the proxy objects, and the loggers are set up last so they cover every descriptor
        /// created above.
        /// </summary>
        public void Run()
        {
            RegisterCommands();

            CreateMainMagProxy();
            CreateGpsProxy();
            CreateRepeaterProxy();

            RegisterSerialPortCommands();

            RegisterImportCommands();

            SetupFileLoggers();
        }

        private void RegisterCommands()
        {
            // Each handler is added to a shared command, so one call on that command reaches this
            // controller along with any other registered handlers.
            CommunicationCommands.InitDeviceProxies.RegisterCommand(new DelegateCommand(InitDeviceProxies));
            CommunicationCommands.SetTxcvrApi.RegisterCommand(new DelegateCommand<object>(SetTxcvrApi));
            CommunicationCommands.SetApi.RegisterCommand(new DelegateCommand<object>(SetApi));
        }

        /// <summary>
        /// Any parameter that is null or not a Protocol is ignored without notice. This relies on
        /// MainMagProxy having been set by Run.
        /// </summary>
        private void SetApi(object param)
        {
            var protocol = param as Protocol;
            if (protocol == null) return;

            var api = Api.GetApi(protocol, false);
            // The protocol is stored on the mag structure before the new API is pushed to the
            // proxy, and the event is published last, so subscribers see the updated structure.
            Mag.Structure.Protocol = protocol;

            MainMagProxy.SetApi(api);

            EventAggregator.GetEvent<MagProtocolChangedEvent>()
                           .Publish(new MagProtocolChangedEventArgs(protocol));
        }

        private void SetTxcvrApi(object param)
        {
            var protocol = param as Protocol;
            if (protocol == null) return;

            // The transceiver gets the protocol only if the container returns one; the proxy's
            // transceiver API is replaced in either case.
            var transceiver = Container.Resolve<ITransceiver>();
            if (transceiver != null)
                transceiver.Protocol = protocol;

            var txcvrApi = Api.GetTxcvrApi(protocol);
            MainMagProxy.SetTxcvrApi(txcvrApi);
        }

        /// <summary>
        /// Clears every proxy command first, then rebuilds the mag, GPS and repeater proxies, and
        /// sets up loggers again for the rebuilt descriptors.
        /// </summary>
        private void InitDeviceProxies()
        {
            ProxyFactory.UnregisterAllProxyCommands();

            InitMagProxies();
            GPSProxy = GetGpsProxy();
            RepeaterProxy = GetRepeaterProxy();

            SetupFileLoggers();
        }

        /// <summary>
        /// The order matters: existing mag proxies are disabled and their connections trimmed,
        /// additional multiport proxies are built, and only then is the main proxy rebuilt from its
        /// descriptor.
        /// </summary>
        private void InitMagProxies()
        {
            DisableMagProxies(Mag.Connection as IMultiDeviceConnection);
            CreateAdditionalMagProxies(Mag);
            MainMagProxy = GetMainMagProxy();
        }

        /// <summary>
        /// Keeps only the connection whose descriptor's ProxyId equals the main proxy's Id; the
        /// loop walks a copy so that removal does not change the sequence being enumerated. A null
        /// connection, meaning the mag is not multi-device, is skipped.
        /// </summary>
        private void RemoveUnusedConnections(IMultiDeviceConnection multiDevConn)
        {
            if (multiDevConn == null) return;
            var deviceConns = multiDevConn.ToList();

            foreach (var conn in deviceConns)
                if (conn.DeviceDescriptor.ProxyId != MainMagProxy.Id)
                    multiDevConn.Remove(conn);
        }

        private void RegisterImportCommands()
        {
            // Each import or cancel handler resolves its importer from the container on every
            // call; a cancel reaches a running import only if the container returns the same
            // instance.
            SurveyCommands.CancelImportBaseStationDataCommand.RegisterCommand(new DelegateCommand<string>(CancelLoadBaseStationCorrection));
            SurveyCommands.CancelImportGpsReadingCommand.RegisterCommand(new DelegateCommand<object>(CancelImportGpsReadings));
            SurveyCommands.CancelImportMagReadingCommand.RegisterCommand(new DelegateCommand<object>(CancelImportMagReadings));
            SurveyCommands.CancelGuideLineImportCommand.RegisterCommand(new DelegateCommand<object>(CancelImportGuideLine));
            SurveyCommands.CancelGuideGridImportCommand.RegisterCommand(new DelegateCommand<string>(CancelImportGuideGrid));

            SurveyCommands.CSVGuideLineImportCommand.RegisterCommand(new DelegateCommand<string>(ImportCSVGuideLine));
            SurveyCommands.GuideGridImportCommand.RegisterCommand(new DelegateCommand<string>(ImportGuideGrid));
            SurveyCommands.ImportBaseStationDataCommand.RegisterCommand(new DelegateCommand<MagDataImportArgs>(ImportBaseStationData));
            SurveyCommands.ImportGpsReadingCommand.RegisterCommand(new DelegateCommand<string>(ImportGpsReadings));
            SurveyCommands.ImportMagReading.RegisterCommand(new DelegateCommand<MagDataImportArgs>(ImportMagReadings));
            SurveyCommands.ImportMagReadingCsvHelper.RegisterCommand(new DelegateCommand<AsyncImportArgs>(ImportMagReadingsCsvHelper));
            SurveyCommands.ImportMarkerListCommand.RegisterCommand(new DelegateCommand<string>(ImportMarkers));
            SurveyCommands.ImportSurveyLineListCommand.RegisterCommand(new DelegateCommand<string>(ImportSurveyLines));
            SurveyCommands.ImportTargetListCommand.RegisterCommand(new DelegateCommand<string>(ImportTargets));
            SurveyCommands.OasisGuideLineImportCommand.RegisterCommand(new DelegateCommand<string>(ImportOasisGuideLine));
        }

        private void ImportSurveyLines(string filePath)
        {
            var importer = Container.Resolve<ICsvImporter<SurveyLineVO>>();
            importer.Import(filePath);
        }

        private void CancelImportSurveyLines(object dummy)
        {
        }

        private void CancelImportMarkers(object dummy)
        {
        }

        private void ImportMarkers(string filePath)
        {
            var importer = Container.Resolve<ICsvImporter<MarkerVO>>();
            importer.Import(filePath);
        }

        private void CancelImportTargets(object dummy)
        {
        }

        private void ImportTargets(string filePath)
        {
            var importer = Container.Resolve<ICsvImporter<TargetVO>>();
            importer.Import(filePath);
        }

        /// <summary>
        /// A missing file is reported in a message box and nothing is imported. After a successful
        /// import the guide line is reloaded, so the imported data shows up in GuideLine.
        /// </summary>
        private void ImportGuideGrid(string filePath)
        {
            if (!File.Exists(filePath))
            {
                MessageBox.Show("Path does not exist: " + filePath, "Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var exporter = Container.Resolve<IGuideLineExporter>();
            exporter.Import(filePath);
            GuideLine.Load();
        }

        private void CancelImportGuideGrid(string filePath)
        {
        }

        public void ImportOasisGuideLine(string fileName)
        {
            Container.Resolve<IGuideLineImporter>().Import(fileName);
        }

        public void ImportCSVGuideLine(string fileName)
        {
            Container.Resolve<CSVGuideLineImporter>().Import(fileName);
        }

        public void CancelImportGuideLine(object obj)
        {
            Container.Resolve<IGuideLineImporter>().Cancel();
        }

        public void ImportMagReadings(MagDataImportArgs args)
        {
            Container.Resolve<IMagReadingImporter>().Import(args);
        }

        /// <summary>
        /// Declared async void because the command delegate returns nothing; the command call
        /// returns at the first await while the import continues.
        /// </summary>
        public async void ImportMagReadingsCsvHelper(AsyncImportArgs args)
        {
            await Container.Resolve<UniversalImporter>().Import(args);
        }

        public void CancelImportMagReadings(object obj)
        {
            Container.Resolve<IMagReadingImporter>().Cancel();
        }

        /// <summary>
        /// The file name has to be set on the importer before Import is called, because Import
        /// takes no argument.
        /// </summary>
        public void ImportGpsReadings(string args)
        {
            var importer = Container.Resolve<IGpsReadingImporter>();
            importer.FileName = args;
            importer.Import();
        }

        public void CancelImportGpsReadings(object obj)
        {
            Container.Resolve<IGpsReadingImporter>().Cancel();
        }

        public void ImportBaseStationData(MagDataImportArgs args)
        {
            Container.Resolve<IBaseStationFileImporter>().Import(args);
        }

        public void CancelLoadBaseStationCorrection(object param)
        {
            Container.Resolve<IBaseStationFileImporter>().Cancel();
        }

        /// <summary>
        /// For every registered device descriptor: the first time a descriptor is seen, a
        /// serial-port monitor is created, initialized and registered under the descriptor's
        /// registration name, which sends later calls to the other branch. Daily loggers are added
        /// on those later calls, for example from InitDeviceProxies. GPS and mag devices also get a
        /// raw logger or raw monitor.
        /// </summary>
        private void SetupFileLoggers()
        {
            foreach (var dd in Container.ResolveAll<IDeviceDescriptor>())
            {
                var logRaw = dd.DeviceType == DeviceType.Gps || dd.DeviceType == DeviceType.Mag;

                if (Container.IsRegistered<ISerialPortMonitor>(dd.GetRegistrationName()))
                {
                    Logger.AddDailyDeviceLogger(dd, EventAggregator);
                    if (logRaw)
                        Logger.AddDailyDeviceLogger(dd, EventAggregator, true);
                }
                else
                {
                    var monitor = Container.Resolve<ISerialPortMonitor>();
                    monitor.Initialize(dd);

                    // Registered with a container-controlled lifetime, so later lookups under this
                    // name return this monitor.
                    Container.RegisterInstance(dd.GetRegistrationName(), monitor, new ContainerControlledLifetimeManager());

                    if (logRaw)
                        Container.Resolve<ISerialPortMonitor>("Raw").Initialize(dd, true);
                }
            }
        }

        private void RegisterSerialPortCommands()
        {
            RegisterGpsSerialPortCommands();
            RegisterRepeaterSerialPortCommands();
        }

        private void RegisterRepeaterSerialPortCommands()
        {
            // Method-group delegates bind to the proxy object present at this moment; replacing
            // RepeaterProxy later does not redirect them.
            SetRepeaterSerialPortCommand = new DelegateCommand<object>(RepeaterProxy.SetSerialPort, RepeaterProxy.CanSetSerialPortFromSettings);
            ProxyCommands.SetSerialPort.RegisterCommand(SetRepeaterSerialPortCommand);

            ProxyCommands.Connect.RegisterCommand(new DelegateCommand<object>(RepeaterProxy.Connect));
            ProxyCommands.Disconnect.RegisterCommand(new DelegateCommand<object>(RepeaterProxy.Disconnect));

            // The same command instance is registered with both ProxyCommands and
            // RepeaterCommands, so both share one CanExecute state.
            RepeaterCommands.SetSerialPortCommand.RegisterCommand(SetRepeaterSerialPortCommand);
            RepeaterCommands.ConnectCommand.RegisterCommand(new DelegateCommand<object>(RepeaterProxy.Connect));
            // This lambda ignores its parameter and reads RepeaterProxy each time it runs, passing
            // that proxy's own descriptor to Disconnect.
            RepeaterCommands.DisconnectCommand.RegisterCommand(new DelegateCommand<object>(_ => RepeaterProxy.Disconnect(RepeaterProxy.DeviceDescriptor)));
            RepeaterCommands.SendCommand.RegisterCommand(new DelegateCommand<string>(SendToRepeater));
        }

        private void RegisterGpsSerialPortCommands()
        {
            // As with the repeater, the delegates capture the GPS proxy present at this moment,
            // and they join the same shared ProxyCommands that the repeater's handlers use.
            SetGPSSerialPortCommand = new DelegateCommand<object>(GPSProxy.SetSerialPort, GPSProxy.CanSetSerialPortFromSettings);
            ProxyCommands.SetSerialPort.RegisterCommand(SetGPSSerialPortCommand);

            ProxyCommands.Connect.RegisterCommand(new DelegateCommand<object>(GPSProxy.Connect));
            ProxyCommands.Disconnect.RegisterCommand(new DelegateCommand<object>(GPSProxy.Disconnect));
        }

        private void SendToRepeater(string msg)
        {
            // The user is told only when SendNow reports failure; the message is quoted in the
            // notice.
            if (!RepeaterProxy.SendNow(msg))
                User.Tell("Failed to send message to repeater. \"" + msg + "\"", false);
        }

        private void CreateGpsProxy()
        {
            // The GPS proxy is read-only, and its connection is handed to the GPS model so
            // readings flow into it.
            GPSProxy = ProxyFactory.CreateDeviceProxy(DeviceType.Gps);
            GPSProxy.AccessMode = DeviceProxyAccessMode.ReadOnly;
            Gps.SetDeviceConnection(GPSProxy.DeviceConnection);

            var deviceDescriptor = GPSProxy.DeviceDescriptor;
            RegisterComPortSettings(deviceDescriptor);
        }

        private IDeviceProxy GetGpsProxy()
        {
            // Reusing the existing descriptor keeps the same proxy id and registration name, so
            // settings and monitors registered earlier are found again. A fresh GPS descriptor is
            // used only when no proxy exists yet.
            var deviceDescriptor = GPSProxy?.DeviceDescriptor ?? new DeviceDescriptor(DeviceType.Gps);
            return ProxyFactory.BuildDeviceProxy(deviceDescriptor);
        }

        private void CreateRepeaterProxy()
        {
            // The repeater proxy is write-only; messages go out through SendToRepeater.
            RepeaterProxy = ProxyFactory.CreateDeviceProxy(DeviceType.Repeater);
            var deviceDescriptor = RepeaterProxy.DeviceDescriptor;
            RepeaterProxy.AccessMode = DeviceProxyAccessMode.WriteOnly;
            RepeaterProxy.MaxCommunicationDelay = TimeSpan.FromDays(10);
            RegisterComPortSettings(deviceDescriptor);
        }

        private IDeviceProxy GetRepeaterProxy()
        {
            // Reuses the current descriptor if there is one, as GetGpsProxy does.
            var deviceDescriptor = RepeaterProxy?.DeviceDescriptor ?? new DeviceDescriptor(DeviceType.Repeater);
            return ProxyFactory.BuildDeviceProxy(deviceDescriptor);
        }

        private void CreateMainMagProxy()
        {
            var mainMagProxy = ProxyFactory.CreateDeviceProxy(DeviceType.Mag);

            // The main mag connection always takes index 0 of a multi-device connection, either by
            // replacing the entry there or by adding the first entry. A mag connection that is not
            // multi-device is left untouched.
            if (Mag.Connection is IMultiDeviceConnection multiDevConn)
            {
                if (multiDevConn.Count > 0)
                    multiDevConn[0] = mainMagProxy.DeviceConnection;
                else
                    multiDevConn.Add(mainMagProxy.DeviceConnection);
            }

            MainMagProxy = mainMagProxy;

            RegisterComPortSettings(mainMagProxy.DeviceDescriptor);
        }

        private IDeviceProxy GetMainMagProxy()
        {
            // Builds from the existing descriptor when there is a main proxy, so its id and
            // settings carry over; otherwise a new mag proxy is created.
            return MainMagProxy == null ? ProxyFactory.CreateDeviceProxy(DeviceType.Mag)
                                        : ProxyFactory.BuildDeviceProxy(MainMagProxy.DeviceDescriptor);
        }

        protected void CreateAdditionalMagProxies(IMag mag)
        {
            // Returns at once for a single-port mag, leaving the existing proxies and the mag's
            // connection as they are.
            if (!mag.Structure.IsMultiport) return;

            var existingMagProxies = GetExistingMagProxies();
            // Every existing mag proxy loses its slot before slots are reassigned below, so a
            // proxy that is not reused keeps SlotId.None.
            ClearProxySlots(existingMagProxies);

            var magSlots = mag.Structure.Frame.Slots;

            // The number of connections is capped by the frame's slots. For example, a
            // ConnectionCount of 4 with 3 slots gives 3 proxies.
            var numConnections = Math.Min(mag.Structure.ConnectionCount, magSlots.Count);
            var multiDevConn = Container.Resolve<IMultiDeviceConnection>();

            multiDevConn.Clear();

            for (var index = 0; index < numConnections; ++index)
            {
                IDeviceProxy proxy;

                // Existing proxies are reused by position, with the main proxy first because of
                // the ordering in GetExistingMagProxies. Positions beyond the existing proxies get
                // newly created mag proxies.
                proxy = index < existingMagProxies.Count() ? ProxyFactory.BuildDeviceProxy(existingMagProxies[index].DeviceDescriptor)
                             : ProxyFactory.CreateDeviceProxy(DeviceType.Mag);

                multiDevConn.Add(proxy.DeviceConnection);

                // Proxy i is bound to frame slot i, and its port settings are loaded for
                // connection index i.
                proxy.DeviceDescriptor.SlotId = magSlots[index].Id;
                RegisterComPortSettings(proxy.DeviceDescriptor, index);
            }

            // The mag's connection is replaced by the rebuilt multi-device connection, whose
            // entries follow the slot order.
            Mag.Connection = multiDevConn;
        }

        private List<IDeviceProxy> GetExistingMagProxies()
        {
            // Ordering by the bool p.Id == MainMagProxy.Id in descending order puts the main proxy
            // first, because true sorts after false. The sort is stable, so the other proxies keep
            // the container's order. MainMagProxy must be set.
            return Container.ResolveAll<IDeviceProxy>()
                            .Where(p => p.DeviceDescriptor?.DeviceType == DeviceType.Mag)
                            .OrderByDescending(p => p.Id == MainMagProxy.Id).ToList();
        }

        private void ClearProxySlots(List<IDeviceProxy> magProxies = null)
        {
            foreach (var proxy in magProxies)
            {
                proxy.DeviceDescriptor.SlotId = SlotId.None;
            }
        }

        /// <summary>
        /// COM settings are keyed by the descriptor's registration name and created only when none
        /// are registered, so a later call keeps the earlier settings and does not read the config
        /// again. connectionIndex selects the per-connection entries in the config.
        /// </summary>
        private void RegisterComPortSettings(IDeviceDescriptor deviceDescriptor, int connectionIndex = 0)
        {
            if (!Container.IsRegistered(typeof(ICOMPortSettings), deviceDescriptor.GetRegistrationName()))
            {
                var com_settings = CreateComPortSettingsFromConfig(deviceDescriptor, connectionIndex);
                Container.RegisterInstance(deviceDescriptor.GetRegistrationName(), com_settings, new ContainerControlledLifetimeManager());
            }

            // SerialPortFactory finds the USB and FreeWheel settings under the proxy's id.
            var proxyKey = deviceDescriptor.ProxyId.ToString();
            // USB and FreeWheel settings follow the same register-once rule, but they are keyed by
            // proxy id.
            if (!Container.IsRegistered(typeof(IUSBPortSettings), proxyKey))
                Container.RegisterInstance(proxyKey, CreateUSBPortSettingsFromConfig(deviceDescriptor, connectionIndex), new ContainerControlledLifetimeManager());
            if (!Container.IsRegistered(typeof(IFreeWheelSettings), proxyKey))
                Container.RegisterInstance(proxyKey, CreateFreeWheelSettingsFromConfig(deviceDescriptor, connectionIndex), new ContainerControlledLifetimeManager());
        }

        private void DisableMagProxies(IMultiDeviceConnection mdc)
        {
            // Every mag proxy in the container is disabled, not just the additional ones; after
            // that only the main proxy's connection is kept.
            var magProxies = GetExistingMagProxies();
            foreach (var proxy in magProxies)
                proxy.Disable();

            RemoveUnusedConnections(mdc);
        }

        /// <summary>
        /// Each call returns a new settings object loaded from the config for this descriptor and
        /// connection index; the COM and USB versions below work the same way.
        /// </summary>
        private IFreeWheelSettings CreateFreeWheelSettingsFromConfig(IDeviceDescriptor deviceDescriptor, int connectionIndex = 0)
        {
            var fw_settings = new FreeWheelSettings();
            fw_settings.LoadFromConfig(deviceDescriptor, connectionIndex);

            return fw_settings;
        }

        private ICOMPortSettings CreateComPortSettingsFromConfig(IDeviceDescriptor deviceDescriptor, int connectionIndex = 0)
        {
            var com_settings = new COMPortSettings();
            com_settings.LoadFromConfig(deviceDescriptor, connectionIndex);

            return com_settings;
        }

        private IUSBPortSettings CreateUSBPortSettingsFromConfig(IDeviceDescriptor deviceDescriptor, int connectionIndex = 0)
        {
            var usb_settings = new USBPortSettings();
            usb_settings.LoadFromConfig(deviceDescriptor, connectionIndex);

            return usb_settings;
        }

        private static SerialPortType GetSerialPortFromConfig(DeviceDescriptor deviceDescriptor)
        {
            // The app setting is read under the key formed by the descriptor's text followed by
            // .SerialPortType, with None as the default value.
            var connType = Utils.SafeGetAppSetting(deviceDescriptor?.ToString() + ".SerialPortType", "None");
            // The parse ignores case, so com parses to SerialPortType.COM. A value that names no
            // member makes Enum.Parse throw an ArgumentException.
            var ct = (SerialPortType)Enum.Parse(typeof(SerialPortType), connType, true);

            // The simulated mag and GPS port types are reported as COM.
            if (ct == SerialPortType.MockMagPort || ct == SerialPortType.MockGPSPort)
                ct = SerialPortType.COM;

            return ct;
        }
    }
}
