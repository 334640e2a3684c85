/*
 * Platform hook for string key-value secure storage, reached through MobUtils.
 */
namespace Zenvafen.MobileClient.Device
{
    public interface IDevice
    {
        void SecureStorageSet(string key, string value);

        string SecureStorageGet(string key);

        void SecureStorageClear();
    }
}
