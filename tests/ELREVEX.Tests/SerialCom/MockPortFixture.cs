using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Parsing;

using ELREVEX.SerialCom;
using Prism.Events;
using Unity;
using Xunit;

namespace ELREVEX.Tests.SerialCom
{
    /// <summary>
    /// The program's device stand-ins built the way it builds them: InfrastructureModule and
    /// SerialComModule register into one container, AppSettings are loaded, and SerialPortFactory
    /// makes the port of a type. The simulators replay a survey file written here.
    /// </summary>
    public class MockPortFixture : IDisposable
    {
        // time, field, signal, depth, altitude, leak, measurement time, quality, flags, latitude,
        // longitude, aft, starboard, port, vertical, pitch, roll, heading
        public static readonly string[] SurveyLines =
        {
            "12:00:00.0,54321.125,150,12.3,45.67,0,210,99,,43.600000000,-79.300000000,1,2,3,4,0.1,0.2,0.3",
            "12:00:00.5,54322.250,151,12.4,45.68,1,211,98,M,43.601000000,-79.302000000,1,2,3,4,0.1,0.2,0.3",
            "12:00:01.0,54323.375,152,12.5,45.69,2,212,97,,43.602000000,-79.304000000,1,2,3,4,0.1,0.2,0.3",
        };

        public IUnityContainer Container { get; } = new UnityContainer();

        private readonly string _surveyFile = Path.Combine(Path.GetTempPath(), $"ELREVEX-survey-{Guid.NewGuid():N}.txt");

        public MockPortFixture()
        {
            File.WriteAllLines(_surveyFile, SurveyLines);
            Utils.SaveAppSetting("SurveyFilePath", _surveyFile);
            Utils.SaveAppSetting("SimulatorType", "SeaSpy");
            Utils.SaveAppSetting("GPS.Simulator.StartLatitude", "45.0");
            Utils.SaveAppSetting("GPS.Simulator.StartLongitude", "-63.0");
            Utils.SaveAppSetting("GPS.Simulator.SampleRate", "10.0");

            var eventAggregator = new EventAggregator();
            Container.RegisterInstance<IEventAggregator>(eventAggregator);
            new InfrastructureModule(Container, eventAggregator).RegisterTypes(null);
            AppSettings.Load();
            new SerialComModule(Container).RegisterTypes(null);
        }

        public void Dispose() => File.Delete(_surveyFile);

        public ISerialPort GetPort(SerialPortType type)
            => SerialPortFactory.GetSerialPort(Container, type, null, Guid.NewGuid());

        /// <summary>
        /// Opens the port of a type and hands it on with what it reports through DataReceived, as
        /// DeviceReader takes it; closes it after.
        /// </summary>
        public void WithOpenPort(SerialPortType type, Action<ISerialPort, BlockingCollection<string>> use)
        {
            var port = GetPort(type);
            var received = new BlockingCollection<string>();
            port.DataReceived += (_, e) => received.Add(((DataEventArgs)e).Data);
            Assert.True(port.OpenPort());
            try
            {
                use(port, received);
            }
            finally
            {
                port.ClosePort();
            }
        }

        public static string Next(BlockingCollection<string> received)
        {
            Assert.True(received.TryTake(out var data, TimeSpan.FromSeconds(5)), "the port reported nothing");
            return data;
        }

        /// <summary>
        /// Parses what the port reports until a response of type T turns up.
        /// </summary>
        public static T ParseUntil<T>(Parser parser, BlockingCollection<string> received)
        {
            while (true)
            {
                var found = parser.Parse(DateTime.UtcNow, Next(received)).OfType<T>().ToList();
                if (found.Count > 0)
                    return found[0];
            }
        }
    }

    // Run apart from the other tests: the ports read and save app settings (one shared config
    // file) from their timer threads.
    [CollectionDefinition("Mock ports", DisableParallelization = true)]
    public class MockPortCollection : ICollectionFixture<MockPortFixture>
    {
    }
}
