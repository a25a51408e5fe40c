// Stands in for Android.OS.Bundle (an intent's extras) and Android.Runtime.JniHandleOwnership (the
// argument of the application's constructor, which Android's Java side calls).
namespace Android.OS
{
    public sealed class Bundle
    {
        private readonly Dictionary<string, object?> _values = new();

        public object? Get(string key) => _values.GetValueOrDefault(key);

        public string? GetString(string key) => Get(key) as string;

        internal void Put(string key, object? value) => _values[key] = value;
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}
