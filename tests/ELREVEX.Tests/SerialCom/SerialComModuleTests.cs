/*
 * Works out which ISerialPort class SerialComModule maps to each port name once a simulator
 * setting has been saved. Each case saves the setting, registers into a fresh container and reads
 * the mapped type's name. The setting is then put back to what the mock-port tests expect.
 */
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.SerialCom;
using Unity;
using Xunit;

namespace ELREVEX.Tests.SerialCom
{
    /// <summary>
    /// Which stand-in SerialComModule registers under the names SerialPortFactory resolves, as the
    /// simulator settings choose. Only the registrations are read: most
    /// simulators can't be built where WPF isn't, nor can an unknown type be told to the user.
    /// </summary>
    [Collection("Mock ports")]
    public class SerialComModuleTests
    {
        private static string Registered(string setting, string value, string portName)
        {
            Utils.SaveAppSetting(setting, value);
            var container = new UnityContainer();
            try
            {
                new SerialComModule(container).RegisterTypes(null);
            }
            finally
            {
                // Restored even if RegisterTypes throws. SimulatorType goes back to the fixture's
                // "SeaSpy" and the other settings to empty, so later tests in the collection see
                // the defaults.
                Utils.SaveAppSetting(setting, setting == "SimulatorType" ? "SeaSpy" : "");
            }

            // Single throws unless exactly one ISerialPort registration has this name.
            return container.Registrations.Single(r => r.RegisteredType == typeof(ISerialPort) && r.Name == portName).MappedToType.Name;
        }

        [Theory]
        [InlineData("SeaSpy", nameof(MockMagFilePort))]
        [InlineData("SeaSpyWithImu", nameof(MockMagFilePort))]
        [InlineData("SeaSpyCapture", nameof(MockMagCapturePort))]
        [InlineData("SeaSpyGradiometer", nameof(MockSeaSPYGradiometerFilePort))]
        [InlineData("SeaQuest", nameof(MockSeaQuestFilePort))]
        [InlineData("SeaQuest2", nameof(MockSeaQuest2Port))]
        [InlineData("BoreGrad", "MockBoreGradFilePort")]
        [InlineData("Explorer", nameof(MockExplorerFilePort))]
        [InlineData("ExplorerGrad", nameof(MockExplorerGrad))]
        [InlineData("MagArray", nameof(MockMagArray))]
        [InlineData("MagArrayFile", nameof(MockMagArrayFilePort))]
        [InlineData("Null", nameof(NullPort))]
        public void SimulatorTypeChoosesTheMagStandIn(string simulatorType, string portType)
        {
            Assert.Equal(portType, Registered("SimulatorType", simulatorType, "MockMagPort"));
        }

        /// <summary>
        /// An empty GPS setting gives the file replay and "Generated" gives MockGPSPort. For the
        /// vector magnetometer, an empty setting gives MockVectorMagPort and "SampleLogs" gives the
        /// file port.
        /// </summary>
        [Theory]
        [InlineData("GPSSimulatorType", "", "MockGPSPort", nameof(MockGPSFilePort))]
        [InlineData("GPSSimulatorType", "Generated", "MockGPSPort", nameof(MockGPSPort))]
        [InlineData("VectorMagSimulatorType", "", "MockVectorMagPort", nameof(MockVectorMagPort))]
        [InlineData("VectorMagSimulatorType", "SampleLogs", "MockVectorMagPort", nameof(MockVectorMagFilePort))]
        public void GpsAndVectorMagSettingsChooseTheirStandIns(string setting, string value, string portName, string portType)
        {
            Assert.Equal(portType, Registered(setting, value, portName));
        }
    }
}
