/*
 * Wraps Xamarin.Essentials SecureStorage behind IDevice, and the assembly attribute registers the
 * class with the Xamarin.Forms DependencyService. Blocking and async pairs share one store.
 */
using Zenvafen.MobileClient.Device;
using QrsApp.MobileDevice;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDeviceImpl))]

namespace QrsApp.MobileDevice
{
    public class MobileDeviceImpl : IDevice
    {
        public MobileDeviceImpl()
        {
        }

        public string SecureStorageGet(string key)
        {
            // Blocks until the read finishes; Task.Run keeps the await off the caller's
            // synchronization context.
            return Task.Run(async () =>
            {
                return await SecureStorage.GetAsync(key);
            }).Result;
        }

        public void SecureStorageSet(string key, string value)
        {
            Task.Run(async () =>
            {
                await SecureStorage.SetAsync(key, value);
            }).Wait();
        }

        public async Task<string> SecureStorageGetAsync(string key)
        {
            return await SecureStorage.GetAsync(key);
        }

        public async Task SecureStorageSetAsync(string key, string value)
        {
            // Null is stored as an empty string here, whereas SecureStorageSet passes it through
            // unchanged.
            await SecureStorage.SetAsync(key, value ?? string.Empty);
        }

        public void SecureStorageClear()
        {
            SecureStorage.RemoveAll();
        }
    }
}
