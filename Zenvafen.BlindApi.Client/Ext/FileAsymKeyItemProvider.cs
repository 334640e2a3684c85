/*
 * Persists peer public keys as files in Folder. Each key gets its own file, named with a prefix
 * plus its KeyHashId and holding the base64 key, and one further file records the most recent key
 * id. Only public keys are stored, so items read back never have a KeyPair. Folder must be set
 * before any call, because the parameterless constructor leaves it null. _mostRecentKeyId caches
 * the last id read or written, so SetMostRecentKeyId can skip rewriting an unchanged value.
 */
using Obvino.Proto.Crypto;
using System;
using System.Collections.Generic;
using System.IO;

namespace Zenvafen.BlindApi.Client
{
    public class FileAsymKeyItemProvider : IAsymKeyItemProvider
    {
        public string Folder;

        /// <summary>
        /// When false, saving keys and recording the most recent id do nothing; reads are
        /// unaffected.
        /// </summary>
        private bool _savePairedKeys = true;
        private string _mostRecentKeyId = string.Empty;

        private string _asym_file_prefix = "_asym-key-item-";
        private string _asym_file_pattern = "_asym-key-item-*";

        public FileAsymKeyItemProvider(){}

        public FileAsymKeyItemProvider(string folder)
        {
            Folder = folder;
        }


        private string GetFileName(string keyId)
        {
            return Path.Combine(Folder, _asym_file_prefix + keyId);
        }

        private string GetMostRecentKeyIdFileName()
        {
            return Path.Combine(Folder, "_most-recent-key-id");
        }



        public List<AsymKeyItem> GetAllAsymKeyItems()
        {
            var result = new List<AsymKeyItem>();

            // The pattern matches only key files, so the most-recent-id file is not parsed as a
            // key.
            var files = Directory.EnumerateFiles(Folder, _asym_file_pattern);
            foreach (var file in files)
            {
                var item = GetByFileName(file);
                if (item != null)
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// A missing file yields null, so Get on an unknown id returns null rather than throwing.
        /// </summary>
        public AsymKeyItem GetByFileName(string fileName)
        {
            if (File.Exists(fileName))
            {
                var crPubKey = CryptoKey.Create(File.ReadAllText(fileName));
                return new AsymKeyItem(crPubKey);
            }
            return null;
        }


        public AsymKeyItem Get(string keyId)
        {
            var fileName = GetFileName(keyId);
            return GetByFileName(fileName);
        }

        public void SaveAsymKeyItem(AsymKeyItem item)
        {
            if (!_savePairedKeys)
            {
                return;
            }

            if (item.KeyPair != null)
            {
                // Refusing items that carry a key pair keeps private keys off the disk.
                throw new ApplicationException("Saving AsymKeyItem with KeyPair is not supported by this method");
            }

            var data = item.PubKey.GetBase64String();
            // The file name comes from KeyHashId, so saving the same key twice overwrites one
            // file, and Get(item.KeyHashId) finds it.
            File.WriteAllText(GetFileName(item.KeyHashId), data);
        }


        string IAsymKeyItemProvider.GetMostRecentKeyId()
        {
            string keyId;

            var fileName = GetMostRecentKeyIdFileName();
            if (File.Exists(fileName))
            {
                keyId = File.ReadAllText(fileName) ?? string.Empty;
                // Trimming makes a trailing newline in the file harmless.
                keyId = keyId.Trim();
            }
            else
            {
                keyId = string.Empty;
            }

            _mostRecentKeyId = keyId;
            return keyId;
        }

        void IAsymKeyItemProvider.SetMostRecentKeyId(string keyId)
        {
            if (!_savePairedKeys)
            {
                return;
            }

            keyId = (keyId ?? string.Empty).Trim();
            // The cache starts empty, so setting an empty or whitespace id before any other write
            // skips the file entirely.
            if (keyId == _mostRecentKeyId)
            {
                return;
            }

            File.WriteAllText(GetMostRecentKeyIdFileName(), keyId);

            _mostRecentKeyId = keyId;
        }
    }
}
