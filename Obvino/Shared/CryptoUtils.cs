// Obvino cryptography: AES-256-GCM (BouncyCastle), PBKDF2 password keys, P-256 ECDH to a public key.
namespace Obvino.Shared.Core
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using Obvino.Client.Core;
    using Obvino.Models.Http;
    using Obvino.Proto;
    using Obvino.Proto.CanonicalCrypto;
    using Obvino.Proto.Crypto;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Parameters;
    using Org.BouncyCastle.Security;

    public static class CryptoUtils
    {
        /// <summary>
        /// 12 bytes is the usual GCM nonce length; Gcm writes the nonce in front of the ciphertext
        /// and reads it back from there.
        /// </summary>
        private const int NonceSize = 12;
        private const int PasswordIterations = 100000;
        /// <summary>
        /// A DER SubjectPublicKeyInfo for an uncompressed P-256 point is 91 bytes, which is where
        /// DecryptAsym splits the data.
        /// </summary>
        private const int P256SpkiSize = 91;

        /// <summary>
        /// 32 random bytes make an AES-256 key.
        /// </summary>
        public static CryptoKey GetRandomSymKey() => CryptoKey.FromCanonicalKey(RandomNumberGenerator.GetBytes(32));

        public static EccKeyPair GetRandomAsymKeyPair()
        {
            using var ecdh = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
            return new EccKeyPair { PrivateKey = ecdh.ExportPkcs8PrivateKey(), PublicKey = ecdh.ExportSubjectPublicKeyInfo() };
        }

        public static SymEncryptedBytes SymEncrypt(ProtoBase data, CryptoKey key) => SymEncrypt(data.GetByteArray(), key);

        /// <summary>
        /// Each call draws a fresh nonce, so encrypting the same data twice gives different bytes.
        /// </summary>
        public static SymEncryptedBytes SymEncrypt(byte[] data, CryptoKey key) => new SymEncryptedBytes { Bytes = Gcm(true, key.Key, data) };

        public static byte[] SymDecrypt(SymEncryptedBytes data, CryptoKey key) => Gcm(false, key.Key, data.Bytes);

        /// <summary>
        /// Only InvalidCipherTextException becomes an error result; other failures still throw,
        /// such as data shorter than the 12-byte nonce.
        /// </summary>
        public static HttpResponseModel<BytesObject> TrySymDecrypt(SymEncryptedBytes data, CryptoKey key)
        {
            try
            {
                return ApiClientBase.SuccessResponse(new BytesObject { Bytes = SymDecrypt(data, key) });
            }
            catch (InvalidCipherTextException e)
            {
                return ApiClientBase.ErrorResponse<BytesObject>("Symmetric decryption failed (wrong key or damaged data): " + e.Message);
            }
        }

        public static PasswordEncryptedBytes PasswordEncryptCryptoKey(CryptoKey key, string password)
        {
            // Each call uses a fresh 16-byte salt, and the key is encrypted as its JSON bytes,
            // which is why decryption parses the result with CryptoKey.Create(byte[]).
            var result = new PasswordEncryptedBytes { Salt = RandomNumberGenerator.GetBytes(16), Iterations = PasswordIterations };
            result.Bytes = Gcm(true, PasswordKey(password, result), key.GetByteArray());
            return result;
        }

        /// <summary>
        /// Uses the salt and iterations stored in the data; a wrong password fails the GCM tag
        /// check and throws InvalidCipherTextException.
        /// </summary>
        public static CryptoKey PasswordDecryptCryptoKey(PasswordEncryptedBytes data, string password) => CryptoKey.Create(Gcm(false, PasswordKey(password, data), data.Bytes));

        public static AsymEncryptedBytesWithKeyId EncryptAsymWithKeyId(byte[] data, CryptoKey publicKey)
        {
            // A new ephemeral key per call; the SHA-256 hash of its ECDH secret with the receiver
            // gives the 32-byte AES key.
            using var ephemeral = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
            // The curve comes from the imported SubjectPublicKeyInfo, replacing the default key of
            // Create().
            using var receiver = ECDiffieHellman.Create();
            receiver.ImportSubjectPublicKeyInfo(publicKey.Key, out _);
            var sharedKey = ephemeral.DeriveKeyFromHash(receiver.PublicKey, HashAlgorithmName.SHA256);
            return new AsymEncryptedBytesWithKeyId
            {
                KeyId = GetPubKeyHashId(publicKey),
                AsymEncryptedBytes = ephemeral.ExportSubjectPublicKeyInfo().Concat(Gcm(true, sharedKey, data)).ToArray()
            };
        }

        public static byte[] DecryptAsym(byte[] data, CryptoKey privateKey)
        {
            using var receiver = ECDiffieHellman.Create();
            using var ephemeral = ECDiffieHellman.Create();
            receiver.ImportPkcs8PrivateKey(privateKey.Key, out _);
            // The sender always writes a P-256 ephemeral key, so the first 91 bytes are its SPKI.
            ephemeral.ImportSubjectPublicKeyInfo(data.AsSpan(0, P256SpkiSize), out _);
            // The same derivation the sender used, so both sides reach the same AES key.
            var sharedKey = receiver.DeriveKeyFromHash(ephemeral.PublicKey, HashAlgorithmName.SHA256);
            return Gcm(false, sharedKey, data[P256SpkiSize..]);
        }

        /// <summary>
        /// 64 lowercase hex characters over the SubjectPublicKeyInfo bytes, used as the KeyId.
        /// </summary>
        public static string GetPubKeyHashId(CryptoKey publicKey) => Convert.ToHexStringLower(SHA256.HashData(publicKey.Key));

        public static string GetRandomLowercaseLetters(int length) => new string(Enumerable.Range(0, length).Select(_ => (char)('a' + RandomNumberGenerator.GetInt32(26))).ToArray());

        /// <summary>
        /// Draws half as many bytes, rounded up, and trims the hex: length 5 takes 3 bytes, gives 6
        /// hex characters and keeps 5.
        /// </summary>
        public static string GetRandomBytesToStringLength(int length) => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes((length + 1) / 2))[..length];

        /// <summary>
        /// HKDF without salt and with "AppAccountSym:" plus the app name as info: the same inputs
        /// always give the same key, and different app names give unrelated 32-byte keys.
        /// </summary>
        public static CryptoKey DeriveAppAccountSymKey(CryptoKey accountSym, string appName) =>
            CryptoKey.FromCanonicalKey(HKDF.DeriveKey(HashAlgorithmName.SHA256, accountSym.Key, 32, null, Encoding.UTF8.GetBytes("AppAccountSym:" + appName)));

        /// <summary>
        /// PBKDF2 with HMAC-SHA256 and a 32-byte output, that is, an AES-256 key.
        /// </summary>
        private static byte[] PasswordKey(string password, PasswordEncryptedBytes data) =>
            Rfc2898DeriveBytes.Pbkdf2(password, data.Salt, data.Iterations, HashAlgorithmName.SHA256, 32);

        // Encrypt: nonce || ciphertext+tag. Decrypt: a wrong key or damaged data throws InvalidCipherTextException.
        private static byte[] Gcm(bool encrypt, byte[] key, byte[] data)
        {
            var nonce = encrypt ? RandomNumberGenerator.GetBytes(NonceSize) : data[..NonceSize];
            var cipher = CipherUtilities.GetCipher("AES/GCM/NoPadding");
            // 128 is the GCM tag length in bits: 16 bytes appended on encryption and checked on
            // decryption.
            cipher.Init(encrypt, new AeadParameters(new KeyParameter(key), 128, nonce));
            // Decryption skips the first 12 bytes, which hold the nonce read above.
            return encrypt ? nonce.Concat(cipher.DoFinal(data)).ToArray() : cipher.DoFinal(data, NonceSize, data.Length - NonceSize);
        }
    }
}
