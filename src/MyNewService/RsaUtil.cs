/*
 * Encrypts bytes with the embedded RSA public key, loading its XML form into a new provider on
 * each call.
 */
using System.Security.Cryptography;

namespace MyNewService
{
    static class RsaUtil
    {
        // 项目公钥 (1024位)
        private static string PUBLIC_KEY_ = "<RSAKeyValue><Modulus>3qI9x8tyDTTcDUUQTvb0Utqt7GmlbSlc+34WZ7YTSTN7dhQE6L41jRU2PEPgXArZeFD84dENc/z3N3GyMgMra7Z7aBF+wUcLFI8pVYEs+QQoHVPaEyVshDtqRtAGjcgL4PIdKpefkDZj+Idp45fhmS+joQsiVqW0EkYIIBMg5/E=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public static byte[] RSAEncrypt(byte[] data, bool doOAEPPadding)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(PUBLIC_KEY_);
                // With a 1024-bit key the data may be at most 117 bytes under PKCS#1 v1.5 padding
                // (false) or 86 under OAEP (true); longer input throws CryptographicException.
                return rsa.Encrypt(data, doOAEPPadding);
            }
        }
    }
}
