// Stands in for Google Play services' SMS Retriever (Android.Gms.Auth.Api.Phone) and its status
// (Android.Gms.Common.Apis): once the app has started the retriever, the next SMS that arrives is
// broadcast to the app as SMS_RETRIEVED, with a success status and the message; then it stops.
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;

namespace Android.Gms.Auth.Api.Phone
{
    public static class SmsRetriever
    {
        public const string SmsRetrievedAction = "com.google.android.gms.auth.api.phone.SMS_RETRIEVED";
        public const string ExtraStatus = "com.google.android.gms.auth.api.phone.EXTRA_STATUS";
        public const string ExtraSmsMessage = "com.google.android.gms.auth.api.phone.EXTRA_SMS_MESSAGE";

        internal static bool Listening { get; set; }

        public static SmsRetrieverClient GetClient(Context context) => new();

        /// <summary>An SMS arrives: true when a started retriever passed it to the app.</summary>
        internal static bool Deliver(string message)
        {
            if (!Listening) return false;
            Listening = false;
            ActivityThread.Current!.SendBroadcast(new Intent(SmsRetrievedAction)
                .PutExtra(ExtraStatus, new Statuses(CommonStatusCodes.Success))
                .PutExtra(ExtraSmsMessage, message));
            return true;
        }
    }

    public sealed class SmsRetrieverClient
    {
        internal SmsRetrieverClient() { }

        public void StartSmsRetriever() => SmsRetriever.Listening = true;
    }
}

namespace Android.Gms.Common.Apis
{
    public sealed class Statuses(int statusCode)
    {
        public int StatusCode { get; } = statusCode;
    }

    public static class CommonStatusCodes
    {
        public const int Success = 0;
    }
}
