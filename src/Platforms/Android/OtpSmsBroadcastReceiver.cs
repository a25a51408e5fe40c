using System.Text.RegularExpressions;
using Android.Content;
using Android.Gms.Auth.Api.Phone;
using Android.Gms.Common.Apis;

namespace SaccoMobileApp.Platforms.Android;

/// <summary>
/// Receives the SMS that the SMS Retriever found and raises OnOtpReceived with its 6-digit code.
/// Exported, because Google Play services sends the broadcast.
/// </summary>
[BroadcastReceiver(Enabled = true, Exported = true)]
[IntentFilter(new[] { SmsRetriever.SmsRetrievedAction })]
public class OtpSmsBroadcastReceiver : BroadcastReceiver
{
    public static event Action<string>? OnOtpReceived;

    public override void OnReceive(Context? context, Intent? intent)
    {
        if (intent?.Action != SmsRetriever.SmsRetrievedAction || intent.Extras is not { } extras)
            return;

        // A timeout or any other status carries no message.
        if (extras.Get(SmsRetriever.ExtraStatus) is not Statuses { StatusCode: CommonStatusCodes.Success })
            return;

        var code = Regex.Match(extras.GetString(SmsRetriever.ExtraSmsMessage) ?? string.Empty, @"\b\d{6}\b");
        if (code.Success)
            OnOtpReceived?.Invoke(code.Value);
    }
}
