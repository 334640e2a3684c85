// Stand-in for Xamarin.Essentials (not the real package): SecureStorage kept in a JSON file, so values survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Values are kept as plain JSON text in one file. Xamarin.Essentials keeps them in the
    /// platform's keychain or keystore.
    /// </summary>
    public static class SecureStorage
    {
        static readonly object Gate = new object();

        // (hook) Where the values are kept.
        public static string FilePath { get; set; } = Environment.GetEnvironmentVariable("QRS_SECURE_STORAGE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QrsApp", "securestorage.json");

        static Dictionary<string, string> Read()
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        }

        public static Task<string> GetAsync(string key)
        {
            lock (Gate)
            {
                return Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            lock (Gate)
            {
                var values = Read();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
            return Task.CompletedTask;
        }

        public static void RemoveAll()
        {
            lock (Gate)
            {
                File.Delete(FilePath);
            }
        }
    }
}
