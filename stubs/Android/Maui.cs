// Stands in for MAUI's Android-only classes: MauiApplication (hands Android the app's MauiApp) and
// MauiAppCompatActivity (creates the app's window and shows it), with the little of MAUI's Android
// handlers that a screen-less phone needs; and for the app's generated Android resource constants.
using Android.App;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui
{
    public abstract class MauiApplication(IntPtr handle, JniHandleOwnership ownership) : global::Android.App.Application(handle, ownership), IPlatformApplication
    {
        public IServiceProvider Services { get; private set; } = null!;
        public IApplication Application { get; private set; } = null!;

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            IPlatformApplication.Current = this;
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
            Application.Handler = new PlatformHandler(new MauiContext(Services), this);
            base.OnCreate();
        }
    }

    public class MauiAppCompatActivity : Activity
    {
        private IWindow _window = null!;

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var app = (MauiApplication)IPlatformApplication.Current!;
            // Each window gets its own service scope, as on a phone.
            var services = app.Services.CreateScope().ServiceProvider;
            foreach (var service in services.GetServices<IMauiInitializeScopedService>())
                service.Initialize(services);
            var context = new MauiContext(services);
            _window = app.Application.CreateWindow(new ActivationState(context));
            _window.Handler = new PlatformHandler(context, this);
            _window.Created();
            _window.Activated();
            _window.Resumed();
            if (_window.Content is Shell shell)
                ActivityThread.Current!.Looper.AddIdleHandler(() => ShowCurrentContent(shell));
        }

        public override void OnBackPressed()
        {
            if (!_window.BackButtonClicked()) base.OnBackPressed();
        }

        // Shell creates a content's page only when a renderer shows it; when the main thread is idle
        // (a frame), this creates the page of the content the Shell now shows, which also applies the
        // route's query and raises Appearing.
        private static void ShowCurrentContent(Shell shell)
        {
            if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController { Page: null } content)
                content.GetOrCreateContent();
        }
    }

    /// <summary>A handler with no platform view beyond the given one: it carries the MauiContext.</summary>
    internal sealed class PlatformHandler(IMauiContext context, object platformView) : IElementHandler
    {
        public object? PlatformView { get; } = platformView;
        public IElement? VirtualView { get; private set; }
        public IMauiContext? MauiContext { get; private set; } = context;

        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void Invoke(string command, object? args = null) { }
        public void DisconnectHandler() => VirtualView = null;
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant { }
}
