/*
 * Holds the USB connection settings and persists them as one JSON file per device and connection
 * index. It uses DeviceDescriptorJsonConverter so the interface-typed descriptor property can be
 * read and written. DeviceDescriptor must be set, for example by LoadFromConfig, before
 * SaveToConfig runs, because saving builds its file name from it.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Device;
using ELREVEX.SerialCom.Settings;
using System;
using System.IO;
using System.Text.Json;

namespace ELREVEX
{
    namespace SerialCom
    {
        public class USBPortSettings : IUSBPortSettings
        {
            public IDeviceDescriptor DeviceDescriptor { get; set; }
            public int ConnectionIndex { get; set; }
            // generic
            public string PortName { get { return DeviceNum; } set { DeviceNum = value; } }
            // serial port
            public string DeviceNum { get; set; }
            public int BaudRate { get; set; }
            public TimeSpan PollInterval { get; set; }
            public TimeSpan SendInterval { get; set; }

            protected string DeviceStat;


            public void LoadFromConfig(IDeviceDescriptor deviceDescriptor, int connectionIndex)
            {
                DeviceDescriptor = deviceDescriptor;
                ConnectionIndex = connectionIndex;

                // The file name is the descriptor name plus the index; for example, name "Probe"
                // with index 2 gives "Probe2.json" in the port settings folder.
                string filePath = Path.Combine(AppPath.GetPortSettingsFolder(), deviceDescriptor.Name + connectionIndex.ToString() + ".json");

                // When no file exists, only the descriptor and index change and the other settings
                // keep their current values.
                if (File.Exists(filePath))
                {
                    USBPortSettings? settings = JsonSerializer.Deserialize<USBPortSettings>(
                        File.ReadAllText(filePath),
                        new JsonSerializerOptions()
                        {
                            Converters = { new DeviceDescriptorJsonConverter() }
                        });

                    // PortName is an alias of DeviceNum, so the DeviceNum line below sets the same
                    // value again; SendInterval and the stored descriptor are not copied.
                    PortName = settings.PortName;
                    BaudRate = settings.BaudRate;
                    DeviceNum = settings.DeviceNum;

                    this.PollInterval = settings.PollInterval;
                }
                // only load what we want from this device
            } 

            public void SaveToConfig()
            {
                string jsonString = JsonSerializer.Serialize(this, new JsonSerializerOptions()
                                                            {
                                                                Converters = { new DeviceDescriptorJsonConverter() }
                                                            });
                File.WriteAllText(Path.Combine(AppPath.GetPortSettingsFolder(), DeviceDescriptor.Name + ConnectionIndex.ToString() + ".json"), jsonString);
            }
        }
    }
}
