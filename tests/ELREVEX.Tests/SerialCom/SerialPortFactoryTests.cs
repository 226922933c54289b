/*
 * Checks that SerialPortFactory builds the right port class for each port type. It uses the shared
 * fixture container, where the per-device settings are registered the way the program registers
 * them. The mock types follow the fixture's registrations: SimulatorType is SeaSpy and the GPS and
 * vector settings are empty.
 */
using System;
using System.Net;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Device;
using ELREVEX.SerialCom;
using Unity;
using Xunit;

namespace ELREVEX.Tests.SerialCom
{
    /// <summary>
    /// SerialPortFactory, which the device proxies get their port from: each port type the
    /// program offers is made, with the settings CommunicationController registers for the device.
    /// </summary>
    [Collection("Mock ports")]
    public class SerialPortFactoryTests
    {
        private readonly MockPortFixture _fixture;

        public SerialPortFactoryTests(MockPortFixture fixture)
        {
            _fixture = fixture;
        }

        [Theory]
        [InlineData(SerialPortType.COM, typeof(COMPort))]
        [InlineData(SerialPortType.USB, typeof(USBPort))]
        [InlineData(SerialPortType.WiFi, typeof(FreeWheelPort))]
        [InlineData(SerialPortType.MockMagPort, typeof(MockMagFilePort))]
        [InlineData(SerialPortType.MockGPSPort, typeof(MockGPSFilePort))]
        [InlineData(SerialPortType.MockVectorMagPort, typeof(MockVectorMagPort))]
        public void EachPortTypeIsMadeWithTheDevicesSettings(SerialPortType type, Type portType)
        {
            // A fresh proxy id per row keeps these named registrations from clashing in the shared
            // container.
            var proxyId = Guid.NewGuid();
            var device = new DeviceDescriptor(DeviceType.Mag) { ProxyId = proxyId };
            // As CommunicationController registers them: COM settings by the device's registration
            // name, USB and FreeWheel settings by the proxy id.
            _fixture.Container.RegisterInstance<ICOMPortSettings>(device.GetRegistrationName(), new COMPortSettings { PortName = "COM7" });
            _fixture.Container.RegisterInstance<IUSBPortSettings>(proxyId.ToString(), new USBPortSettings { DeviceNum = "0" });
            _fixture.Container.RegisterInstance<IFreeWheelSettings>(proxyId.ToString(), new FreeWheelSettings { PortName = "Mag Server", TCPPortNumber = 50046 });

            var port = SerialPortFactory.GetSerialPort(_fixture.Container, type, device, proxyId);

            Assert.IsType(portType, port);
        }

        [Fact]
        public void FreeWheelPortConnectsToTheAddressTheSettingNames()
        {
            var proxyId = Guid.NewGuid();
            Utils.SaveAppSetting("FreeWheel.IpAddress", "127.0.0.1");
            _fixture.Container.RegisterInstance<IFreeWheelSettings>(proxyId.ToString(), new FreeWheelSettings { TCPPortNumber = 50046 });

            var port = (FreeWheelPort)SerialPortFactory.GetSerialPort(_fixture.Container, SerialPortType.WiFi, null, proxyId);

            Assert.Equal(IPAddress.Loopback, port.FreeWheelIpAddress);
            Assert.Equal(50046, port.FreeWheelTCPPortNumber);
        }

        [Fact]
        public void NoPortTypeGivesNoPortAndAnUnofferedTypeIsRefused()
        {
            // The None type gives null, while Internal makes the factory throw.
            Assert.Null(SerialPortFactory.GetSerialPort(_fixture.Container, SerialPortType.None, null, Guid.NewGuid()));
            Assert.ThrowsAny<Exception>(() => SerialPortFactory.GetSerialPort(_fixture.Container, SerialPortType.Internal, null, Guid.NewGuid()));
        }
    }
}
