/*
 * Reuses the values cached by Fingerprint.Singleton, so only the first caller triggers WMI reads;
 * swapping the two parts changes the hash.
 */
namespace MyNewService
{
    // 2.1.1版本的指纹: ProcessorId + DiskDrive SerialNumber
    public class Fingerprint2_1_1
    {
        public string GetFingerprint()
        {
            Fingerprint fingerprint = Fingerprint.Singleton();
            return Fingerprint.ComputeMD5(fingerprint.ToProcessorId() + fingerprint.ToDiskDriveSerialNumber());
        }
    }
}
