/*
 * Storage contract for peer public keys looked up by id, plus one remembered most-recent key id;
 * FileAsymKeyItemProvider implements it with files.
 */
using System.Collections.Generic;

namespace Zenvafen.BlindApi.Client
{
    public interface IAsymKeyItemProvider
    {
        List<AsymKeyItem> GetAllAsymKeyItems();
        AsymKeyItem Get(string keyId);
        void SaveAsymKeyItem(AsymKeyItem item);
        string GetMostRecentKeyId();
        void SetMostRecentKeyId(string keyId);
    }
}
