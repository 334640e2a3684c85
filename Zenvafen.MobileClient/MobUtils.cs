/*
 * Static helpers over the device's secure storage; every load and save here goes through the
 * Device property, so Device must be set first, as the app context constructor does. Values are
 * stored as strings: JSON for the configuration, base64 for keys, and per-app entries whose
 * storage keys contain the app name. Other helpers build a key tree root holding an account key, a
 * trunk key and a wrapped account key pair, and save or load that root under per-app entries.
 */
namespace Zenvafen.MobileClient
{
    using System;
    using System.Text.Json;
    using Obvino.Models.KeyData;
    using Obvino.Proto;
    using Obvino.Proto.CanonicalCrypto;
    using Obvino.Proto.Crypto;
    using Obvino.Proto.Discovery;
    using Obvino.Shared.Core;
    using Zenvafen.BlindApi.Client;
    using Zenvafen.MobileClient.Data;
    using Zenvafen.MobileClient.Device;

    public class MobUtils
    {
        /// <summary>
        /// Static, so one device serves the whole process; until it is set, every storage call here
        /// throws NullReferenceException.
        /// </summary>
        public static IDevice Device { get; set; }

        #region "Device specific"

        public static void SecureStorageSet(string key, string value)
        {
            Device.SecureStorageSet(key, value);
        }

        public static string SecureStorageGet(string key)
        {
            return Device.SecureStorageGet(key);
        }

        public static void SecureStorageClear()
        {
            Device.SecureStorageClear();
        }

        #endregion

        #region "Mostly common"

        public static void SaveObvinoConfiguration(ObvinoConfiguration config)
        {
            var json = JsonSerializer.Serialize<ObvinoConfiguration>(config);
            SecureStorageSet(@"ObvinoConfiguration", json);
        }

        /// <summary>
        /// Returns null when nothing, or only whitespace, is stored; malformed JSON makes
        /// Deserialize throw.
        /// </summary>
        public static ObvinoConfiguration LoadObvinoConfiguration()
        {
            var configString = SecureStorageGet(@"ObvinoConfiguration");
            if (string.IsNullOrWhiteSpace(configString))
            {
                return null;
            }

            return JsonSerializer.Deserialize<ObvinoConfiguration>(configString);
        }

        /// <summary>
        /// A null OrangeKeys, or a null master key, passes null values to storage for the affected
        /// entries.
        /// </summary>
        public static void SaveOrangeKeys(OrangeKeys orangeKeys)
        {
            SecureStorageSet(@"MasterKeySym", orangeKeys?.MasterKeySym?.GetBase64String());
            SecureStorageSet(@"MasterKeyName", orangeKeys?.KeyName);
        }

        /// <summary>
        /// Returns null whenever no key is created from the stored text, even if a name is stored.
        /// </summary>
        public static OrangeKeys LoadOrangeKeys()
        {
            var orangeKeys = new OrangeKeys();
            orangeKeys.KeyName = SecureStorageGet(@"MasterKeyName");
            orangeKeys.MasterKeySym = CryptoKey.Create(SecureStorageGet(@"MasterKeySym"));
            if (orangeKeys.MasterKeySym is null)
            {
                return null;
            }

            return orangeKeys;
        }

        /// <summary>
        /// Generates and stores a key pair only when none is stored, then reads it back so the item
        /// returned is the one storage holds. If that read-back fails, it throws instead of
        /// returning a key that was not persisted.
        /// </summary>
        public static AsymKeyItem LoadOrGenerateDeviceKeyItem()
        {
            var result = LoadDeviceKeyItem();
            if (result is null)
            {
                result = GenerateRandomDeviceKeyItem();
                SaveDeviceKeyItem(result);
                result = LoadDeviceKeyItem();
                if (result is null)
                {
                    throw new ApplicationException(@"Cannot save/load newly generated DeviceKeyItem");
                }
            }

            return result;
        }

        /// <summary>
        /// Same as the generate branch of LoadOrGenerateDeviceKeyItem, except that it overwrites
        /// any stored pair.
        /// </summary>
        public static AsymKeyItem ReGenerateDeviceKeyItem()
        {
            SaveDeviceKeyItem(GenerateRandomDeviceKeyItem());
            var result = LoadDeviceKeyItem();
            if (result is null)
            {
                throw new ApplicationException(@"Cannot save/load re-generated DeviceKeyItem");
            }

            return result;
        }

        public static AsymKeyItem GenerateRandomDeviceKeyItem()
        {
            return new AsymKeyItem(CryptoUtils.GetRandomAsymKeyPair());
        }

        public static AsymKeyItem LoadDeviceKeyItem()
        {
            var result = SecureStorageGet(@"DeviceKeyItem");
            // Empty or whitespace storage counts as no key.
            if (string.IsNullOrWhiteSpace(result))
            {
                return null;
            }

            return new AsymKeyItem(EccKeyPair.Create(result));
        }

        public static void SaveDeviceKeyItem(AsymKeyItem keyItem)
        {
            // An item with no key pair passes null to storage.
            SecureStorageSet(@"DeviceKeyItem", keyItem.KeyPair?.GetBase64String());
        }

        #endregion

        #region "Account tree"

        public static UserKeyTree CreateTreeRoot(CryptoKey accountSym, string appName)
        {
            var tree = new UserKeyTree();
            var rootKey = new UserKey()
            {
                IsInsert = true,
                Id = Guid.NewGuid().ToString(),
                KeyName = @"AccountSym",
                KeyColor = @"OR",
                Lev = 0,
            };
            // For the first element, Add must return the tree's root; any other result means the
            // key did not become the root, so creation stops.
            if (tree.Add(rootKey) != tree.Root)
            {
                throw new ApplicationException("Cannot create Root element");
            }

            tree.Root.KeyObject = TypedData.Create(accountSym);
            return tree;
        }

        /// <summary>
        /// Creates a random AppUserSym node and attaches it under the root; the tree must already
        /// have a root, such as one from CreateTreeRoot or LoadTreeRoot.
        /// </summary>
        public static UserKeyNode CreateTreeTrunk(UserKeyTree tree)
        {
            var trunk = CreateAppUserSymKey();
            tree.AddChild(trunk, tree.Root);
            return trunk;
        }

        public static UserKeyNode CreateAppUserSymKey()
        {
            var trunk = new UserKeyNode()
            {
                // global ROOT AND TRUNK KEYS
                // this part of tree is common between ALL Zenvafen APPS!!
                // Zenvafen protocol - AppUserSym key
                KeyObject = TypedData.Create(CryptoUtils.GetRandomSymKey()),
                UserKey = new UserKey()
                {
                    IsInsert = true,
                    Id = Guid.NewGuid().ToString(),
                    KeyColor = @"BK",
                    KeyName = @"AppUserSym",
                },
            };
            return trunk;
        }

        /// <summary>
        /// Serializes the key pair as typed data, encrypts those bytes with wrappingAccountSym, and
        /// stores the base64 ciphertext as WrappedKey on a new AccountAsym entry with a fresh GUID
        /// id.
        /// </summary>
        public static UserKey CreateWrappedAccountAsym(CryptoKeyPair accountAsym, CryptoKey wrappingAccountSym)
        {
            var td = TypedData.Create(accountAsym);
            var ak = new UserKey()
            {
                IsInsert = true,
                Id = Guid.NewGuid().ToString(),
                KeyColor = @"BK",
                KeyName = @"AccountAsym",
                WrappedKey = CryptoUtils.SymEncrypt(td.GetByteArray(), wrappingAccountSym).GetBase64String(),
            };
            return ak;
        }

        /// <summary>
        /// Returns null, not a rootless tree, when any stored root entry for appName is missing.
        /// </summary>
        public static UserKeyTree LoadTreeRoot(string appName)
        {
            var tree = new UserKeyTree();
            var root = LoadUserKeyRoot(appName);
            if (root is null)
            {
                return null;
            }

            tree.SetRoot(root);
            return tree;
        }

        /// <summary>
        /// Reads the id, key name and base64 key object from the app__{appName}__AppAccountSym_
        /// entries; color OR and level 0 are fixed instead of stored, which matches what
        /// SaveTreeRoot requires.
        /// </summary>
        public static UserKeyNode LoadUserKeyRoot(string appName)
        {
            var rk = new UserKey();
            rk.Id = SecureStorageGet(@"app__" + appName + @"__AppAccountSym_Id");
            if (string.IsNullOrWhiteSpace(rk.Id))
            {
                return null;
            }

            rk.KeyName = SecureStorageGet(@"app__" + appName + @"__AppAccountSym_KeyName");
            if (string.IsNullOrWhiteSpace(rk.KeyName))
            {
                return null;
            }

            rk.KeyColor = @"OR";
            rk.Lev = 0;
            var root = new UserKeyNode();
            root.UserKey = rk;
            var keyObjectB64 = SecureStorageGet(@"app__" + appName + @"__AppAccountSym_KeyObject");
            if (string.IsNullOrWhiteSpace(keyObjectB64))
            {
                return null;
            }

            root.KeyObject = TypedData.Create(keyObjectB64);
            return root;
        }

        /// <summary>
        /// Saves only a root with color OR, level 0 and a non-empty key object, writing the three
        /// entries that LoadUserKeyRoot reads back.
        /// </summary>
        public static void SaveTreeRoot(string appName, UserKeyTree tree)
        {
            var root = tree.Root.UserKey;
            if (root.KeyColor != @"OR")
            {
                throw new ApplicationException(@"Can only save ORANGE key");
            }

            if (root.Lev != 0)
            {
                throw new ApplicationException(@"Can only save key with Lev=0 (level=0)");
            }

            var keyObjectB64 = tree.Root?.KeyObject?.GetBase64String();
            if (string.IsNullOrWhiteSpace(keyObjectB64))
            {
                throw new ApplicationException(@"Can not save empty KeyObject");
            }

            SecureStorageSet(@"app__" + appName + @"__AppAccountSym_Id", root.Id);
            SecureStorageSet(@"app__" + appName + @"__AppAccountSym_KeyName", root.KeyName);
            SecureStorageSet(@"app__" + appName + @"__AppAccountSym_KeyObject", keyObjectB64);
        }

        /// <summary>
        /// Writes the same three entries as SaveTreeRoot, but the key object is derived from
        /// accountSym and appName and the name is always AppAccountSym, so LoadTreeRoot then yields
        /// a root holding the derived key.
        /// </summary>
        public static void SaveAppAccountSym(CryptoKey accountSym, string appName, string appAccountSymId)
        {
            var b64AppAccountSym = TypedData.Create(CryptoUtils.DeriveAppAccountSymKey(accountSym, appName)).GetBase64String();
            SecureStorageSet(@"app__" + appName + @"__AppAccountSym_Id", appAccountSymId);
            SecureStorageSet(@"app__" + appName + @"__AppAccountSym_KeyName", @"AppAccountSym");
            SecureStorageSet(@"app__" + appName + @"__AppAccountSym_KeyObject", b64AppAccountSym);
        }

        /// <summary>
        /// Uses separate AppUserSym entries for the app; LoadUserKeyRoot does not read them.
        /// </summary>
        public static void SaveAppUserSym(CryptoKey appUserSym, string appName, string appUserSymId)
        {
            var b64AppAccountSym = TypedData.Create(appUserSym).GetBase64String();
            SecureStorageSet(@"app__" + appName + @"__AppUserSym_Id", appUserSymId);
            SecureStorageSet(@"app__" + appName + @"__AppUserSym_KeyName", @"AppUserSym");
            SecureStorageSet(@"app__" + appName + @"__AppUserSym_KeyObject", b64AppAccountSym);
        }

        #endregion
    }
}
