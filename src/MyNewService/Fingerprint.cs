/*
 * Reads three hardware identifiers through WMI once per process and hashes them into MD5
 * fingerprints. Singleton creates the one instance on its first call and fills it through
 * ReadHardware, which calls ReadFirst for the MAC address, then the disk serial, then the
 * processor id. Any identifier WMI cannot give stays empty, and ComputeMD5 is also used by the
 * per-release fingerprint classes.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace MyNewService
{
    public class Fingerprint
    {
        private string networkAdapterMACAddress_ = "";
        private string diskDriveSerialNumber_ = "";
        private string processorId_ = "";

        private static Fingerprint singleton;
        public static Fingerprint Singleton()
        {
            if (singleton == null)
            {
                singleton = new Fingerprint();
                singleton.ReadHardware();
            }

            return singleton;
        }

        private void ReadHardware()
        {
            Log.LogInfo("=========================【Fingerprint】【START】=========================");
            networkAdapterMACAddress_ = ReadFirst("Win32_NetworkAdapterConfiguration", "MACAddress", true);
            diskDriveSerialNumber_ = ReadFirst("Win32_DiskDrive", "SerialNumber", false);
            processorId_ = ReadFirst("Win32_Processor", "ProcessorId", false);
            Log.LogInfo("=========================【Fingerprint】【END】=========================");
        }

        // 第一个实例的属性值, WMI取不到时为""
        private static string ReadFirst(string className, string propertyName, bool ipEnabledOnly)
        {
            try
            {
                ManagementClass managementClass = new ManagementClass(className);
                foreach (ManagementObject managementObject in managementClass.GetInstances())
                {
                    // Only adapter reads check IPEnabled; a missing or null IPEnabled makes the
                    // cast throw, and the catch then returns an empty string instead of trying the
                    // next adapter.
                    if (ipEnabledOnly && !(bool)managementObject["IPEnabled"])
                    {
                        continue;
                    }
                    object value = managementObject[propertyName];
                    // The first qualifying instance wins, so with several disks only the first in
                    // WMI's order counts; Trim drops surrounding whitespace from the value.
                    return value == null ? "" : value.ToString().Trim();
                }
            }
            catch (Exception ex)
            {
                Log.LogInfo("[" + className + " Exception_]:" + ex.ToString());
            }
            return "";
        }

        public string ToNetworkAdapterMACAddress()
        {
            return networkAdapterMACAddress_;
        }

        public string ToDiskDriveSerialNumber()
        {
            return diskDriveSerialNumber_;
        }

        public string ToProcessorId()
        {
            return processorId_;
        }

        public string ToMD5()
        {
            // MAC, disk serial and processor id are joined with no separator in this order; the
            // per-release classes hash other pairs in other orders, so their hashes differ from
            // this one.
            return ComputeMD5(networkAdapterMACAddress_ + diskDriveSerialNumber_ + processorId_);
        }

        // 32位大写十六进制MD5
        public static string ComputeMD5(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                StringBuilder result = new StringBuilder();
                foreach (byte b in hash)
                {
                    // X2 writes each of the 16 hash bytes as two uppercase hex digits, e.g. byte
                    // 10 becomes "0A".
                    result.Append(b.ToString("X2"));
                }
                return result.ToString();
            }
        }
    }
}
