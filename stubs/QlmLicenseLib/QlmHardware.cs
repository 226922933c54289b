// Stand-in for QlmLicenseLib.QlmHardware (Quick License Manager client, not served here):
// the machine fingerprints a licence is bound to.
using System.Net.NetworkInformation;

namespace QlmLicenseLib
{
    public class QlmHardware
    {
        private static readonly string[] HypervisorVendors = { "vmware", "qemu", "innotek", "virtualbox", "xen", "kvm", "microsoft corporation", "parallels" };

        public bool RunningOnVM()
        {
            var vendor = ReadDmi("sys_vendor") + " " + ReadDmi("product_name");
            return HypervisorVendors.Any(v => vendor.ToLowerInvariant().Contains(v));
        }

        public string GetSMBiosUUID()
        {
            return ReadDmi("product_uuid");
        }

        /// <summary>MAC address of the first network interface that has one, as AA:BB:CC:DD:EE:FF.</summary>
        public string GetFirstMACAddress(bool physicalOnly)
        {
            var nic = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Where(n => !physicalOnly || n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                .FirstOrDefault(n => n.GetPhysicalAddress().GetAddressBytes().Length > 0);

            return nic == null ? "" : string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
        }

        private static string ReadDmi(string name)
        {
            try
            {
                var path = Path.Combine("/sys/class/dmi/id", name);
                return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
