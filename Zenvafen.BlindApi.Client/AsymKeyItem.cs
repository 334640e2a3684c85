/*
 * Wraps one elliptic-curve public key, and optionally its private half, and computes its base64
 * text and hash id once at construction. The three constructors differ only in where the public
 * key comes from. Items built from a CryptoKey or a string leave KeyPair null, so only items built
 * from an EccKeyPair can supply a private key through GetPairsPrivateKey.
 */
using Obvino.Proto.CanonicalCrypto;
using Obvino.Proto.Crypto;
using Obvino.Shared.Core;

namespace Zenvafen.BlindApi.Client
{
    public class AsymKeyItem
    {
        public EccKeyPair KeyPair;
        public CryptoKey PubKey;

        public string PubKeyString;
        /// <summary>
        /// BlindClient.DoubleDecrypt compares this value with the key id carried inside an
        /// asymmetric-encrypted message before it decrypts.
        /// </summary>
        public string KeyHashId;

        public CryptoKey GetPairsPrivateKey()
        {
            return CryptoKey.FromCanonicalKey(KeyPair.PrivateKey);
        }

        public CryptoKey GetPairsPublicKey()
        {
            return CryptoKey.FromCanonicalKey(KeyPair.PublicKey);
        }

        public AsymKeyItem(EccKeyPair keyPair)
        {
            KeyPair = keyPair;
            PubKey = GetPairsPublicKey();

            PubKeyString = PubKey.GetBase64String();
            KeyHashId = CryptoUtils.GetPubKeyHashId(PubKey);
        }

        public AsymKeyItem(CryptoKey crPubKey)
        {
            KeyPair = null;
            PubKey = crPubKey;

            PubKeyString = PubKey.GetBase64String();
            KeyHashId = CryptoUtils.GetPubKeyHashId(PubKey);
        }

        public AsymKeyItem(string crPubKey)
        {
            KeyPair = null;
            PubKey = CryptoKey.Create(crPubKey);

            PubKeyString = PubKey.GetBase64String();
            KeyHashId = CryptoUtils.GetPubKeyHashId(PubKey);
        }
    }
}
