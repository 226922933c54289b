/*
 * Turns a SerialPortType into an ISerialPort. The WiFi, COM and USB types create a concrete port
 * and set its Settings from the container. The mock types resolve the names SerialComModule
 * registered. None yields null, and any other value throws.
 */
using System;
using System.Collections.Generic;
using Unity;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Device;

namespace ELREVEX.SerialCom
{
	public class SerialPortFactory
	{
		/// <summary>
		/// Creates the serial port of the given type, resolving its settings
		/// or the mock port from the container.
		/// </summary>
		public static ISerialPort GetSerialPort(IUnityContainer container, SerialPortType serialPortType,
			IDeviceDescriptor deviceDescriptor, Guid proxyId)
		{
			ISerialPort serialPort;
			switch (serialPortType)
			{
				// WiFi and USB settings are looked up by proxyId's string form, while COM settings
				// are looked up by the descriptor's registration name.
				case SerialPortType.WiFi:
					serialPort = new FreeWheelPort();
					((FreeWheelPort) serialPort).Settings = container.Resolve<IFreeWheelSettings>(proxyId.ToString());
					break;
				case SerialPortType.COM:
					serialPort = new COMPort();
					((COMPort)serialPort).Settings = container.Resolve<ICOMPortSettings>(deviceDescriptor.GetRegistrationName());
					break;
				case SerialPortType.USB:
					serialPort = new USBPort();
					((USBPort)serialPort).Settings = (USBPortSettings)container.Resolve<IUSBPortSettings>(proxyId.ToString());
					break;
				case SerialPortType.MockMagPort:
					serialPort = container.Resolve<ISerialPort>("MockMagPort");
					break;
				case SerialPortType.MockVectorMagPort:
					serialPort = container.Resolve<ISerialPort>("MockVectorMagPort");
					break;
				case SerialPortType.MockGPSPort:
					serialPort = container.Resolve<ISerialPort>("MockGPSPort");
					break;
				// Callers must handle a null port.
				case SerialPortType.None:
					serialPort = null;
					break;
				// The message embeds the descriptor's ToString(), not the unsupported type.
				default:
					throw new Exception("Unsupported Serial Port Type in settings. (" + deviceDescriptor + ")");
			}
			
			return serialPort;
		}

		private static IDictionary<Guid, DeviceDescriptor> _proxyToSettingMappingDictionary = new Dictionary<Guid, DeviceDescriptor>();
	}
}
