// Stands in for Android.App: the manifest attributes of the app's application class and activities,
// Application (with the static Context of the running app) and Activity.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App;

[AttributeUsage(AttributeTargets.Class)]
public sealed class ApplicationAttribute : Attribute { }

[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
    public string? Theme { get; set; }
    public bool MainLauncher { get; set; }
    public LaunchMode LaunchMode { get; set; }
    public ConfigChanges ConfigurationChanges { get; set; }
}

public abstract class Application : Context
{
    protected Application(IntPtr handle, JniHandleOwnership ownership) { }

    public static Context Context { get; internal set; } = null!;

    public virtual void OnCreate() { }
}

public abstract class Activity : Context
{
    public bool IsFinishing { get; private set; }

    protected virtual void OnCreate(Bundle? savedInstanceState) { }

    public virtual void OnBackPressed() => Finish();

    public void Finish() => IsFinishing = true;

    internal void PerformCreate(Bundle? savedInstanceState) => OnCreate(savedInstanceState);
}
