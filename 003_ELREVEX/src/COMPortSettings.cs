/*
 * Holds the serial line parameters for one device connection and stores them as a JSON file for
 * each device and connection index. The defaults set in the constructor stay in force until
 * LoadFromConfig finds a file, and SaveToConfig writes the whole object back under the same file
 * name.
 */
using System;
using System.IO;
using System.Text.Json;

using ELREVEX.Infrastructure;
using ELREVEX.SerialCom.Settings;

using System.IO.Ports;


namespace ELREVEX.SerialCom
{
    [Serializable]
    public class COMPortSettings : ICOMPortSettings
    {
        public COMPortSettings()
        {
            // The defaults describe COM1 at 9600 baud, 8 data bits, no parity and one stop bit,
            // polled every 100 ms.
            this.PortName = "COM1";
            this.BaudRate = 9600;
            this.ByteSize = 8;
            this.Parity = System.IO.Ports.Parity.None;
            this.StopBits = System.IO.Ports.StopBits.One;
            this.PollInterval = TimeSpan.FromMilliseconds(100);
        }

        public IDeviceDescriptor DeviceDescriptor { get; set; }

        public int ConnectionIndex { get; set; }

        public string PortName { get; set; }

        public int BaudRate { get; set; }

        public int ByteSize { get; set; }

        public Parity Parity { get; set; }

        public StopBits StopBits { get; set; }

        public TimeSpan PollInterval { get; set; }

        public void LoadFromConfig(IDeviceDescriptor deviceDescriptor, int connectionIndex)
        {
            DeviceDescriptor = deviceDescriptor;
            ConnectionIndex = connectionIndex;
            // The file name is the device name followed by the index; for example, device "Mag"
            // with index 2 gives Mag2.json in the port settings folder.
            string jsonFileName = Path.Combine(AppPath.GetPortSettingsFolder(), deviceDescriptor.Name + connectionIndex.ToString() + ".json");
            if (!File.Exists(jsonFileName))
            {
                // With no file the defaults remain, but DeviceDescriptor and ConnectionIndex are
                // already set, so SaveToConfig can create the file later.
                return;
            }

            string settingsString = File.ReadAllText(jsonFileName);

            JsonSerializerOptions options = new();
            options.Converters.Add(new DeviceDescriptorJsonConverter());


            // Only the line parameters and the poll interval are copied from the file, and
            // DeviceDescriptor and ConnectionIndex keep the values passed in.
            COMPortSettings settings = JsonSerializer.Deserialize<COMPortSettings>(settingsString, options);
            PortName = settings.PortName;
            BaudRate = settings.BaudRate;
            ByteSize = settings.ByteSize;
            Parity = settings.Parity;
            StopBits = settings.StopBits;
            PollInterval = settings.PollInterval;
        }


        public void SaveToConfig()
        {
            // With default JsonSerializer options, Parity and StopBits are written as numbers.
            string settingsString = JsonSerializer.Serialize(this);
            // DeviceDescriptor must be set before saving, normally by LoadFromConfig, because its
            // Name forms the file name.
            string jsonFileName = Path.Combine(AppPath.GetPortSettingsFolder(), DeviceDescriptor.Name + ConnectionIndex.ToString() + ".json");

            File.WriteAllText(jsonFileName, settingsString);
        }
    }
}
