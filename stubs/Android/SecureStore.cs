// Stands in for the phone's secure store (Android Keystore behind MAUI's SecureStorage): kept in
// memory for as long as the app runs. On plain net10.0 SecureStorage.Default throws and its setter is
// internal, so the store goes into SecureStorage's private static field, where the platform's would be.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Maui.Storage;

namespace Android.Security;

internal sealed class SecureStore : ISecureStorage
{
    private readonly ConcurrentDictionary<string, string> _values = new();

    public static void Install() =>
        typeof(SecureStorage).GetField("defaultImplementation", BindingFlags.NonPublic | BindingFlags.Static)!
            .SetValue(null, new SecureStore());

    public Task<string?> GetAsync(string key) => Task.FromResult(_values.TryGetValue(key, out var value) ? value : null);

    public Task SetAsync(string key, string value)
    {
        _values[key] = value ?? throw new ArgumentNullException(nameof(value));
        return Task.CompletedTask;
    }

    public bool Remove(string key) => _values.TryRemove(key, out _);

    public void RemoveAll() => _values.Clear();
}
