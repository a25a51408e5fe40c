using Android.App;
using Android.Runtime;

namespace SaccoMobileApp;

/// <summary>
/// Android starts the app here: the application hands Android the app built by MauiProgram.
/// </summary>
[Application]
public class MainApplication : MauiApplication
{
    public MainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
