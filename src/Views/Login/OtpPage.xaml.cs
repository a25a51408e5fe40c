/*
 * Shows the OTP screen and fills the view model's code from Android SMS retrieval: listening
 * starts and the handler subscribes whenever the page appears, and unsubscribes when it
 * disappears.
 */
using SaccoMobileApp.ViewModels.Login;

namespace SaccoMobileApp.Views.Login;

public partial class OtpPage : ContentPage
{
    private readonly OtpViewModel _vm;

    public OtpPage(OtpViewModel vm)
    {
        InitializeComponent();
        _vm = vm;
        BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        Platforms.Android.OtpRetrieverService.StartListening();
        Platforms.Android.OtpSmsBroadcastReceiver.OnOtpReceived += HandleOtpReceived;
    }

    protected override void OnDisappearing()
    {
        // Removing the handler stops repeated appearances from stacking duplicate subscriptions on
        // the static event.
        Platforms.Android.OtpSmsBroadcastReceiver.OnOtpReceived -= HandleOtpReceived;
        base.OnDisappearing();
    }

    private void HandleOtpReceived(string otp)
    {
        // The receiver may raise the event off the UI thread, so the bound property is set on the
        // main thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _vm.OtpCode = otp;
        });
    }

    private void OnOtpGridTapped(object sender, TappedEventArgs e)
    {
        // Tapping the grid gives focus to the hidden entry, which takes the typed input.
        HiddenOtpEntry?.Focus();
    }
}
