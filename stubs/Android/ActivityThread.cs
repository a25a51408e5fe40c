// Stands in for Android starting the app's process (ActivityThread): it reads the app's manifest
// declarations from its attributes (the [Application] class, the main-launcher [Activity], the
// [BroadcastReceiver]s and their [IntentFilter]s), creates them on the main looper, and passes on
// what the phone receives: the back button and SMS.
using System.Reflection;
using Android.Content;
using Android.Gms.Auth.Api.Phone;
using Android.OS;
using Android.Runtime;
using Android.Security;
using Microsoft.Maui.Dispatching;

namespace Android.App;

public sealed class ActivityThread
{
    private readonly Type[] _types;

    private ActivityThread(Assembly apk, Looper looper)
    {
        _types = apk.GetTypes();
        Looper = looper;
    }

    /// <summary>The running app; one per process, as on a phone.</summary>
    public static ActivityThread? Current { get; private set; }

    public Looper Looper { get; }
    public Application Application { get; private set; } = null!;
    public Activity Activity { get; private set; } = null!;

    /// <summary>Starts the app in <paramref name="apk"/>: its application, then its main-launcher activity.</summary>
    public static ActivityThread Start(Assembly apk)
    {
        if (Current != null) throw new InvalidOperationException("The app is already running.");
        var looper = new Looper();
        DispatcherProvider.SetCurrent(looper);
        SecureStore.Install();
        var thread = Current = new ActivityThread(apk, looper);
        looper.Invoke(thread.Launch);
        return thread;
    }

    private void Launch()
    {
        var appType = _types.Single(t => t.IsDefined(typeof(ApplicationAttribute)) && t.IsSubclassOf(typeof(Application)));
        Application = (Application)Activator.CreateInstance(appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer)!;
        Application.Context = Application;
        Application.OnCreate();

        var activityType = _types.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        Activity = (Activity)Activator.CreateInstance(activityType)!;
        Activity.PerformCreate(null);
    }

    /// <summary>The hardware back button.</summary>
    public void PressBack() => Looper.Invoke(Activity.OnBackPressed);

    /// <summary>An SMS arrives: true when the app was listening for it (SMS Retriever started).</summary>
    public bool ReceiveSms(string message) => Looper.Invoke(() => SmsRetriever.Deliver(message));

    /// <summary>Delivers the intent to a new instance of each enabled receiver that declares its action.</summary>
    internal void SendBroadcast(Intent intent)
    {
        foreach (var type in _types.Where(t => t.IsSubclassOf(typeof(BroadcastReceiver))
                     && t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Enabled == true
                     && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))))
            ((BroadcastReceiver)Activator.CreateInstance(type)!).OnReceive(Application, intent);
    }
}
