// Stands in for Android.Content (Context, Intent, BroadcastReceiver and the attributes that declare a
// receiver in the manifest) and Android.Content.PM (the activity attribute's enums).
using Android.OS;

namespace Android.Content
{
    public abstract class Context { }

    public sealed class Intent(string action)
    {
        public string Action { get; } = action;
        /// <summary>
        /// Extras here is never null, unlike Android's Intent, whose extras are null until an extra
        /// is put.
        /// </summary>
        public Bundle Extras { get; } = new();

        internal Intent PutExtra(string key, object? value)
        {
            Extras.Put(key, value);
            return this;
        }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context? context, Intent? intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute(string[] actions) : Attribute
    {
        public string[] Actions { get; } = actions;
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000 }
}
