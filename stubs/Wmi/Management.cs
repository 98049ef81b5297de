// Stand-in for Windows Management Instrumentation (System.Management) where Windows is absent.
// It answers the WMI classes that MyNewService.Fingerprint reads from this machine's own data:
// Win32_NetworkAdapterConfiguration, Win32_DiskDrive and Win32_Processor.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class ManagementClass
    {
        private string path_;

        public ManagementClass(string path)
        {
            path_ = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            switch (path_)
            {
                case "Win32_NetworkAdapterConfiguration":
                    return new ManagementObjectCollection(NetworkAdapterConfigurations());
                case "Win32_DiskDrive":
                    return new ManagementObjectCollection(DiskDrives());
                case "Win32_Processor":
                    return new ManagementObjectCollection(Processors());
            }
            // An unknown class throws NotSupportedException here, whereas WMI reports an invalid
            // class with a ManagementException.
            throw new NotSupportedException("Invalid class: " + path_);
        }

        private static IEnumerable<ManagementObject> NetworkAdapterConfigurations()
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                ManagementObject managementObject = new ManagementObject();
                byte[] address = adapter.GetPhysicalAddress().GetAddressBytes();
                managementObject.Properties["MACAddress"] = string.Join(":", address.Select(b => b.ToString("X2")));
                managementObject.Properties["IPEnabled"] = adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && adapter.GetIPProperties().UnicastAddresses.Count > 0;
                yield return managementObject;
            }
        }

        // Block devices backed by a device; the serial file is beside it (virtio) or in it (NVMe)
        private static IEnumerable<ManagementObject> DiskDrives()
        {
            foreach (string block in Directory.GetDirectories("/sys/block").OrderBy(d => d, StringComparer.Ordinal))
            {
                if (!Directory.Exists(Path.Combine(block, "device")))
                {
                    continue;
                }
                string serial = new[] { Path.Combine(block, "serial"), Path.Combine(block, "device", "serial") }
                    .Where(File.Exists).Select(f => File.ReadAllText(f).Trim()).FirstOrDefault();
                ManagementObject managementObject = new ManagementObject();
                managementObject.Properties["SerialNumber"] = serial ?? "";
                yield return managementObject;
            }
        }

        // The first processor of /proc/cpuinfo, its identifying fields as hex digits
        private static IEnumerable<ManagementObject> Processors()
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string line in File.ReadLines("/proc/cpuinfo"))
            {
                if (line.Trim().Length == 0 && fields.Count > 0)
                {
                    break;
                }
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    fields[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            string[] names = fields.ContainsKey("CPU implementer")
                ? new[] { "CPU implementer", "CPU variant", "CPU part", "CPU revision" }
                : new[] { "cpu family", "model", "stepping" };
            ManagementObject managementObject = new ManagementObject();
            // ProcessorId here is built from /proc/cpuinfo fields written in hex, not the
            // CPUID-based value that WMI reports.
            managementObject.Properties["ProcessorId"] = string.Concat(names.Where(fields.ContainsKey).Select(n => ToHex(fields[n])));
            yield return managementObject;
        }

        private static string ToHex(string value)
        {
            int number = value.StartsWith("0x") ? Convert.ToInt32(value.Substring(2), 16) : int.Parse(value);
            return number.ToString("X2");
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private List<ManagementObject> objects_;

        public ManagementObjectCollection(IEnumerable<ManagementObject> objects)
        {
            objects_ = objects.ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return objects_.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        internal Dictionary<string, object> Properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            // A property the object lacks throws KeyNotFoundException here, whereas WMI throws
            // ManagementException for an unknown property name.
            get { return Properties[propertyName]; }
        }
    }
}
