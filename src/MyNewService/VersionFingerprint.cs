/*
 * A JSON data contract pairing a version string with its fingerprint string.
 */
using System.Runtime.Serialization;

namespace MyNewService
{
    [DataContract]
    public class VersionFingerprint
    {
        [DataMember]
        public string version;
        [DataMember]
        public string fingerprint;
    }
}
