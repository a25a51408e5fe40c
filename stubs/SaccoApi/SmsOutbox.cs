// Stands in for the Sacco's server: its SMS gateway. Each text is kept here and printed on the
// console as "SMS to <phone>: <text>". One outbox per process, shared by every server built in it;
// tests read codes with LastCodeFor and may Clear it.
using System.Text.RegularExpressions;

namespace SaccoApi;

public static class SmsOutbox
{
    public sealed record Sms(string Phone, string Text, DateTimeOffset SentAt);

    private static readonly List<Sms> Sent = new();

    public static IReadOnlyList<Sms> Messages
    {
        get { lock (Sent) return Sent.ToList(); }
    }

    public static void Send(string phone, string text)
    {
        lock (Sent) Sent.Add(new Sms(phone, text, DateTimeOffset.UtcNow));
        Console.WriteLine($"SMS to {phone}: {text}");
        Console.Out.Flush();
    }

    // The 6-digit code in the last text to that phone (any spelling of it: 07..., 2547..., +254 7...).
    public static string? LastCodeFor(string phone)
    {
        lock (Sent)
        {
            var sms = Sent.LastOrDefault(s => Store.SamePhone(s.Phone, phone));
            return sms == null ? null : Regex.Match(sms.Text, @"\b\d{6}\b").Value;
        }
    }

    public static void Clear()
    {
        lock (Sent) Sent.Clear();
    }
}
