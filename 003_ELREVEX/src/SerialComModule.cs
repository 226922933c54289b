/*
 * Registers named ISerialPort implementations in the injected Unity container: the COM and USB
 * ports, then GPS, vector-mag and magnetometer simulators picked by app settings.
 * SerialPortFactory later resolves these same names ("COMPort", "USBPort", "MockGPSPort",
 * "MockVectorMagPort", "MockMagPort"). After registration, OnInitialized resolves ModuleController
 * and runs it.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Events;
using Unity;
using Unity.Injection;
using ELREVEX.Infrastructure;


namespace ELREVEX.SerialCom
{
	[Module(ModuleName = "SerialCommunicationModule")]
	public class SerialComModule : IModule
	{
		private IUnityContainer _container;

		public SerialComModule(IUnityContainer container)
		{
			_container = container;
			
		}

		/// <summary>
		/// Maps the SimulatorType setting to the class registered as "MockMagPort". Several keys
		/// share a class; for example, "SeaSpyWithImu", "LongMag" and "SeaSpyWithVectorMag" all
		/// give MockMagFilePort. Matching uses exact, case-sensitive string cases.
		/// </summary>
		private void RegisterMagSim(string simType)
		{
			switch (simType)
			{
				case "SeaSpy":
					_container.RegisterType<ISerialPort, MockMagFilePort>("MockMagPort");
					break;
				case "SeaSpyWithImu":
				case "LongMag":
					_container.RegisterType<ISerialPort, MockMagFilePort>("MockMagPort");
					break;
				
				case "SeaSpyCapture":
					_container.RegisterType<ISerialPort, MockMagCapturePort>("MockMagPort");
					break;
				case "SeaSpyGradiometer":
					_container.RegisterType<ISerialPort, MockSeaSPYGradiometerFilePort>("MockMagPort");
					break;
				case "SeaQuest":
					_container.RegisterType<ISerialPort, MockSeaQuestFilePort>("MockMagPort");
					break;
				case "SeaQuest2":
					_container.RegisterType<ISerialPort, MockSeaQuest2Port>("MockMagPort");
					break;
				case "BoreGrad": //As in G-887 for drilling holes with a SMAG
					_container.RegisterType<ISerialPort, MockBoreGradFilePort>("MockMagPort");
					break;
				case "SeaSpyWithVectorMag":
					_container.RegisterType<ISerialPort, MockMagFilePort>("MockMagPort");
					break;
				case "SeaSpyGradWithVectorMag":
					_container.RegisterType<ISerialPort, MockSeaSPYGradiometerFilePort>("MockMagPort");
					break;
				case "Null":
					_container.RegisterType<ISerialPort, NullPort>("MockMagPort");
					break;
				case "Explorer":
					_container.RegisterType<ISerialPort, MockExplorerFilePort>("MockMagPort");
					break;
				case "ExplorerGrad":
					_container.RegisterType<ISerialPort, MockExplorerGrad>("MockMagPort");
					break;
				// The other cases let Unity choose the constructor, but here InjectionConstructor
				// fixes the parameter list to the container, the event aggregator and the integer
				// 10.
				case "MagArray":
					// The container can't supply the node count, so the simulator gets all ten of its nodes.
					_container.RegisterType<ISerialPort, MockMagArray>("MockMagPort",
						new InjectionConstructor(typeof(IUnityContainer), typeof(IEventAggregator), 10));
					break;
				case "MagArrayFile":
					_container.RegisterType<ISerialPort, MockMagArrayFilePort>("MockMagPort");
					break;
				// An unrecognised name is reported to the user and replaced by "SeaSpy". Because
				// "SeaSpy" has its own case, the recursive call returns after one level.
				default:
					User.Tell($"Unknown simulator type in config file \"{simType}\". Using SeaSpy", false);
					RegisterMagSim("SeaSpy");
					break;
			}
		}

		/// <summary>
		/// Registers into the constructor-injected _container rather than the containerRegistry
		/// argument. This must run before any factory call that resolves these names.
		/// </summary>
		public void RegisterTypes(IContainerRegistry containerRegistry)
		{
			_container.RegisterType<ISerialPort, COMPort>("COMPort");
			_container.RegisterType<ISerialPort, USBPort>("USBPort");
			// The GPS and vector mag simulators replay the survey file or, as set, a generated
			// track and their sample logs.
			if (Utils.SafeGetAppSetting("GPSSimulatorType", "File") == "Generated")
				_container.RegisterType<ISerialPort, MockGPSPort>("MockGPSPort");
			else
				_container.RegisterType<ISerialPort, MockGPSFilePort>("MockGPSPort");
			// This is registered without a name, so a plain Resolve<IMockFileSource>() finds it.
			_container.RegisterType<IMockFileSource, MockFileSource>();
			// Only the exact value "SampleLogs" selects the sample-log file port. Any other value,
			// including the default "Survey", selects MockVectorMagPort.
			if (Utils.SafeGetAppSetting("VectorMagSimulatorType", "Survey") == "SampleLogs")
				_container.RegisterType<ISerialPort, MockVectorMagFilePort>("MockVectorMagPort");
			else
				_container.RegisterType<ISerialPort, MockVectorMagPort>("MockVectorMagPort");

			// magnetometer
			var simType = Utils.SafeGetAppSetting("SimulatorType", "SeaSpy");
			// With no SimulatorType setting, the SeaSpy file simulator is registered.
			RegisterMagSim(simType);
		}

		/// <summary>
		/// Unity builds ModuleController, passing the container to its constructor.
		/// </summary>
		public void OnInitialized(IContainerProvider containerProvider)
			=> _container.Resolve<ModuleController>().Run();
	}
}
