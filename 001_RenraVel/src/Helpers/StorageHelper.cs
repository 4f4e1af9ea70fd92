/*
 * Writes a value to platform secure storage under the given key. A null, empty or whitespace value
 * removes the key instead of storing it.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;

namespace RenraVel.Helpers
{
    public class StorageHelper
    {
        public static async Task SaveAsync(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                SecureStorage.Default.Remove(key);
            }
            else
            {
                await SecureStorage.Default.SetAsync(key, value);
            }
        }
    }
}
