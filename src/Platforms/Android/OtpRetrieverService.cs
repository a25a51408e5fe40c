using Android.Gms.Auth.Api.Phone;

namespace SaccoMobileApp.Platforms.Android;

/// <summary>
/// Reads the login code from the SMS without the SMS permission: Google Play services' SMS Retriever
/// waits (up to five minutes) for one SMS meant for this app and hands it to OtpSmsBroadcastReceiver.
/// </summary>
public static class OtpRetrieverService
{
    public static void StartListening() =>
        SmsRetriever.GetClient(global::Android.App.Application.Context).StartSmsRetriever();
}
