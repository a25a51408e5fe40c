/*
 * Android launcher activity; single-top launch and the handled configuration changes keep one
 * instance instead of recreating it on rotation or resize.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace SaccoMobileApp;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
}
