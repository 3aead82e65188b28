/*
 * Creates P-521 elliptic-curve Diffie-Hellman keys, exports public keys as blobs, and derives
 * shared key material from a private key and a peer's public blob.
 */
using System.Security.Cryptography;

namespace ElraLia.Core
{
    public class ECCDH
    {
        public static CngKey CreatePrivateDecryptKey() => CngKey.Create(CngAlgorithm.ECDiffieHellmanP521);

        public static byte[] CreatePublicBlob(CngKey cng) => cng.Export(CngKeyBlobFormat.EccPublicBlob);

        /// <summary>
        /// The default derivation hashes the shared secret with SHA-256, giving 32 bytes.
        /// </summary>
        public static byte[] CreateEncryptKey(CngKey cngKey, byte[] blob)
        {
            using (var dh = new ECDiffieHellmanCng(cngKey))
            {
                using (var cngBlob = CngKey.Import(blob, CngKeyBlobFormat.EccPublicBlob))
                    return dh.DeriveKeyMaterial(cngBlob);
            }
        }
    }
}
