// Key and ciphertext containers; CryptoUtils does the cryptography.
namespace Obvino.Proto.Crypto
{
    public class CryptoKey : ProtoBase
    {
        /// <summary>
        /// Raw key bytes: 32 random bytes for a symmetric key, and PKCS#8 or SubjectPublicKeyInfo
        /// DER for P-256 keys, as produced in CryptoUtils.
        /// </summary>
        public byte[] Key;

        /// <summary>
        /// Null or empty text gives null rather than an error; text that is not base64 still throws
        /// FormatException.
        /// </summary>
        public static CryptoKey Create(string base64) => string.IsNullOrEmpty(base64) ? null : Parse<CryptoKey>(base64);

        /// <summary>
        /// Parses JSON bytes of a serialized CryptoKey, while FromCanonicalKey wraps raw key bytes
        /// without parsing.
        /// </summary>
        public static CryptoKey Create(byte[] bytes) => Parse<CryptoKey>(bytes);

        public static CryptoKey FromCanonicalKey(byte[] key) => new CryptoKey { Key = key };
    }

    public class CryptoKeyPair : ProtoBase
    {
        public byte[] PrivateKey;
        public byte[] PublicKey;
    }

    public class SymEncryptedBytes : ProtoBase
    {
        /// <summary>
        /// Layout from CryptoUtils.Gcm: 12-byte nonce, ciphertext, then a 16-byte tag.
        /// </summary>
        public byte[] Bytes;

        public static SymEncryptedBytes Create(string base64) => Parse<SymEncryptedBytes>(base64);
    }

    public class PasswordEncryptedBytes : ProtoBase
    {
        public byte[] Salt;
        /// <summary>
        /// Stored with the salt so decryption repeats the iteration count used at encryption.
        /// </summary>
        public int Iterations;
        public byte[] Bytes;

        public static PasswordEncryptedBytes Create(string base64) => Parse<PasswordEncryptedBytes>(base64);
    }

    public class AsymEncryptedBytesWithKeyId : ProtoBase
    {
        public string KeyId;
        /// <summary>
        /// The ephemeral sender public key (91 bytes of SPKI) followed by the GCM output; KeyId is
        /// the SHA-256 hex of the receiver's public key.
        /// </summary>
        public byte[] AsymEncryptedBytes;

        public static AsymEncryptedBytesWithKeyId Create(byte[] bytes) => Parse<AsymEncryptedBytesWithKeyId>(bytes);
    }
}

namespace Obvino.Proto.CanonicalCrypto
{
    using Obvino.Proto.Crypto;

    /// <summary>P-256 key pair: PKCS#8 private key, SubjectPublicKeyInfo public key.</summary>
    public class EccKeyPair : CryptoKeyPair
    {
        public static EccKeyPair Create(string base64) => Parse<EccKeyPair>(base64);
    }
}
