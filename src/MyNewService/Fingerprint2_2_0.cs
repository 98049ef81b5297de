/*
 * Hashes two values already cached by Fingerprint.Singleton, so no extra WMI query runs; the order
 * of the parts decides the hash.
 */
namespace MyNewService
{
    // 2.2.0版本的指纹: NetworkAdapter MACAddress + ProcessorId
    public class Fingerprint2_2_0
    {
        public string GetFingerprint()
        {
            Fingerprint fingerprint = Fingerprint.Singleton();
            return Fingerprint.ComputeMD5(fingerprint.ToNetworkAdapterMACAddress() + fingerprint.ToProcessorId());
        }
    }
}
