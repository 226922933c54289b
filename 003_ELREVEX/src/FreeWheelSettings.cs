/*
 * Holds the network settings for a FreeWheel connection and stores them as a JSON file for each
 * device and connection index, in the same folder and with the same naming as COMPortSettings.
 * SaveToConfig serialises with DeviceDescriptorJsonConverter, so the descriptor is written with
 * the same converter that LoadFromConfig reads with.
 */
using System;
using System.IO;
using System.Net;
using System.Text.Json;

using ELREVEX.Infrastructure;
using ELREVEX.SerialCom.Settings;


namespace ELREVEX.SerialCom
{
    public class FreeWheelSettings : IFreeWheelSettings
    {
        public IDeviceDescriptor DeviceDescriptor { get; set; }
        public int ConnectionIndex { get; set; }
        public string PortName { get; set; }
        public int UDPPortNumber { get; set; }
        public int TCPPortNumber { get; set; }
        public IPAddress IpAddress { get; set; } = IPAddress.Parse(Utils.SafeGetAppSetting("FreeWheel.IpAddress", "127.0.0.1"));
        public TimeSpan PollInterval { get; set; }
        public TimeSpan SendInterval { get; set; }

        public void LoadFromConfig(IDeviceDescriptor deviceDescriptor, int connectionIndex = 0)
        {
            DeviceDescriptor = deviceDescriptor;
            ConnectionIndex = connectionIndex;
            // With device "Mag" and connectionIndex 0 the file is Mag0.json, and a missing file
            // leaves the current values, including the default IpAddress, in place.
            string jsonFileName = Path.Combine(AppPath.GetPortSettingsFolder(), deviceDescriptor.Name + connectionIndex.ToString() + ".json");
            if (!File.Exists(jsonFileName))
            {
                return;
            }

            string settingsString = File.ReadAllText(jsonFileName);

            JsonSerializerOptions options = new();
            options.Converters.Add(new DeviceDescriptorJsonConverter());


            // Copies the address, both port numbers, the port name and the poll interval, while
            // SendInterval and the descriptor are not taken from the file.
            FreeWheelSettings settings = JsonSerializer.Deserialize<FreeWheelSettings>(settingsString, options);
            PortName = settings.PortName;
            UDPPortNumber = settings.UDPPortNumber;
            IpAddress = settings.IpAddress;
            TCPPortNumber = settings.TCPPortNumber;
            PollInterval = settings.PollInterval;
        }

        public void SaveToConfig()
        {
            JsonSerializerOptions options = new();
            options.Converters.Add(new DeviceDescriptorJsonConverter());

            string settingsString = JsonSerializer.Serialize(this, options);
            // DeviceDescriptor must be set, normally by LoadFromConfig, because its Name forms the
            // file name.
            string jsonFileName = Path.Combine(AppPath.GetPortSettingsFolder(), DeviceDescriptor.Name + ConnectionIndex.ToString() + ".json");

            File.WriteAllText(jsonFileName, settingsString);
        }
    }
}
