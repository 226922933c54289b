/*
 * Registers the communication layer's services with the Prism/Unity container and then starts the
 * communication controller once every module has registered its types. Transient device readers
 * and proxies, singleton factories and importers, and name-keyed commanders and responders are set
 * up. Proxies later pick commanders and responders by the names carried in an Api.
 */
using Unity;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using ELREVEX.Communication.Commanders;
using ELREVEX.Communication.Import;
using ELREVEX.Communication.Responders;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using Prism.Unity;

namespace ELREVEX.Communication
{
    public class CommunicationModule : IModule
    {
        /// <summary>
        /// This will be called after construction and after all modules have been 
        /// registered in the container (RegisterTypes) but before the shell is 
        /// displayed and the app is running.  So this is where we 
        /// resolve CommunicationController
        /// </summary>
        /// <param name="containerProvider"></param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Run is called on the controller resolved here, so the controller and anything it
            // builds can depend on every registration made in RegisterTypes, including those of
            // other modules.
            containerProvider.Resolve<CommunicationController>().Run();
        }

        /// <summary>
        /// Viewmodels are registered by CommunicationController because they may be
        /// instanciated in the controller before OnInitialized is called.  All other
        /// types (models, etc) are defined here.
        /// </summary>
        /// <param name="containerRegistry"></param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The factory is a singleton, but readers and proxies are transient, so each resolve
            // yields a fresh DeviceReader or DeviceProxy with its own Id and timers.
            containerRegistry.RegisterSingleton<IDeviceProxyFactory, DeviceProxyFactory>();
            containerRegistry.Register<IDeviceReader, DeviceReader>();
            containerRegistry.Register<IDeviceProxy, DeviceProxy>();
            // Commanders and responders are registered on the underlying Unity container under the
            // names an Api carries; DeviceProxy.SetApi and SetTxcvrApi resolve them by those exact
            // names, so an Api whose name has no registration here fails at resolve time.
            containerRegistry.GetContainer().RegisterType<ICommander, MagCommander>(Api.Original.CommanderName);
            containerRegistry.GetContainer().RegisterType<ICommander, MagSyn1Commander>(Api.Syn1.CommanderName);
            containerRegistry.GetContainer().RegisterType<ICommander, MagSyn2Commander>(Api.Syn2.CommanderName);
            containerRegistry.GetContainer().RegisterType<IDeviceResponder, MagResponder>(Api.Original.ResponderName);
            containerRegistry.GetContainer().RegisterType<IDeviceResponder, MagSyn1Responder>(Api.Syn1.ResponderName);
            containerRegistry.GetContainer().RegisterType<IDeviceResponder, MagSyn2Responder>(Api.Syn2.ResponderName);
            // The Syn2Mp API gets only a responder registration here; any Syn2Mp commander name
            // must already resolve to one of the registrations above.
            containerRegistry.GetContainer().RegisterType<IDeviceResponder, MagSyn2MpResponder>(Api.Syn2Mp.ResponderName);
            containerRegistry.GetContainer().RegisterType<ICommander, TxcvrNullCommander>(Api.TxcvrNull.CommanderName);
            containerRegistry.GetContainer().RegisterType<ICommander, TxcvrCommander>(Api.TxcvrOriginal.CommanderName);
            containerRegistry.GetContainer().RegisterType<ICommander, TxcvrSyn1Commander>(Api.TxcvrSyn1.CommanderName);
            containerRegistry.GetContainer().RegisterType<ICommander, TxcvrSyn2Commander>(Api.TxcvrSyn2.CommanderName);
            // Both the null and the original transceiver APIs map to the same TxcvrResponder type,
            // and the two Syn transceiver APIs below share TxcvrSynResponder; each name still
            // yields its own transient instance.
            containerRegistry.GetContainer().RegisterType<IDeviceResponder, TxcvrResponder>(Api.TxcvrNull.ResponderName);
            containerRegistry.GetContainer().RegisterType<IDeviceResponder, TxcvrResponder>(Api.TxcvrOriginal.ResponderName);
            containerRegistry.GetContainer().RegisterType<IDeviceResponder, TxcvrSynResponder>(Api.TxcvrSyn1.ResponderName);
            containerRegistry.GetContainer().RegisterType<IDeviceResponder, TxcvrSynResponder>(Api.TxcvrSyn2.ResponderName);
            // The GPS responder has no name, so it is resolved as the default IGpsResponder.
            containerRegistry.GetContainer().RegisterType<IGpsResponder, GpsResponder>();
            containerRegistry.Register<IImportReporter, ImportReporter>();
            containerRegistry.RegisterSingleton<IGuideLineImporter, OasisGuideLineImporter>();
            // This importer is registered by its concrete class, so callers must resolve
            // CSVGuideLineImporter itself rather than an interface.
            containerRegistry.RegisterSingleton<CSVGuideLineImporter>();
            containerRegistry.RegisterSingleton<ICsvImporter<TargetVO>, TargetCsvImporter>();
            containerRegistry.RegisterSingleton<ICsvImporter<MarkerVO>, MarkerCsvImporter>();
            containerRegistry.RegisterSingleton<ICsvImporter<SurveyLineVO>, SurveyLineCsvImporter>();
            containerRegistry.RegisterSingleton<IBaseStationFileImporter, BaseStationFileImporter>();
            containerRegistry.RegisterSingleton<IMagReadingImporter, MagReadingImporter>();
            containerRegistry.RegisterSingleton<IGpsReadingImporter, GpsReadingImporter>();
            containerRegistry.RegisterSingleton<UniversalImporter>();
            // One shared aggregator instance is used by every proxy; DeviceProxy.Disconnect tells
            // it which proxy Id dropped.
            containerRegistry.RegisterSingleton<IMultiPortAggregator, MultiPortAggregator>();
            containerRegistry.RegisterSingleton<IProtocolDetector, ProtocolDetector>();
        }

    }
}
