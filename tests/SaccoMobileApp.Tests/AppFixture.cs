using Device;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using SaccoApi;
using SaccoMobileApp.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SaccoMobileApp.Tests;

[CollectionDefinition("App", DisableParallelization = true)]
public sealed class AppCollection : ICollectionFixture<AppFixture>;

/// <summary>
/// One stand-in server on 127.0.0.1 (a free port) and one app on the phone stand-in for the whole
/// test run: the app is started once per process, as the phone does, with SACCO_API_URL set first.
/// Tests share the running app, so each one navigates to where it starts.
/// </summary>
public sealed class AppFixture : IDisposable
{
    public AppFixture()
    {
        Server = SaccoServer.Build(["--urls", "http://127.0.0.1:0"]);
        Server.StartAsync().GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("SACCO_API_URL", SaccoServer.ApiBase(Server));
        Phone = Phone.Start();
        FirstPage = Phone.CurrentPage;
    }

    public WebApplication Server { get; }
    public Phone Phone { get; }

    /// <summary>The page the app showed when it had started.</summary>
    public Page? FirstPage { get; }

    /// <summary>The last SMS the server sent to that phone, as the phone receives it.</summary>
    public string LastSms(string phone) =>
        SmsOutbox.Messages.LastOrDefault(m => Store.SamePhone(m.Phone, phone))?.Text ?? throw new InvalidOperationException($"No SMS was sent to {phone}.");

    /// <summary>The 6-digit code in the last SMS the server sent to that phone.</summary>
    public string LastCode(string phone) =>
        SmsOutbox.LastCodeFor(phone) ?? throw new InvalidOperationException($"No code was sent to {phone}.");

    /// <summary>Taps the first line of the page that holds the text.</summary>
    public Task<string?> Tap(string text) => Phone.Do($"tap {Phone.Find(text)}");

    /// <summary>Types into the entry whose placeholder starts with field.</summary>
    public Task Type(string field, string text) => Phone.Do($"type {Phone.Find($"entry \"{field}")} {text}");

    /// <summary>A value the app keeps in the phone's secure store.</summary>
    public string? Stored(Func<SecureStorageService, Task<string?>> get) =>
        Phone.Run(() => get(MauiProgram.Services.GetRequiredService<SecureStorageService>()).Result);

    /// <summary>The first page with the phone number typed and Continue tapped.</summary>
    public async Task ContinueWith(string phone)
    {
        await Phone.Do("go //IdentifyMemberPage");
        await Type("Phone number", phone);
        await Tap("button \"Continue\"");
    }

    /// <summary>From the first page, as a member would: phone number, their Sacco, Log in, the PIN; ends on the OTP page.</summary>
    public async Task GoToOtpPageAsync(string phone = "0712345678", string pin = "1234", string sacco = "Umoja Sacco")
    {
        await ContinueWith(phone);
        if (Phone.CurrentPage is not Views.Company.CompanyProfilePage)
            await Tap(sacco);
        await Tap("Log in");
        foreach (var digit in pin)
            await Tap($"button \"{digit}\"");
    }

    /// <summary>Logs the member in: to the OTP page, then the code arrives by SMS; ends on the dashboard.</summary>
    public async Task LogInAsync(string phone = "0712345678", string pin = "1234", string sacco = "Umoja Sacco")
    {
        await GoToOtpPageAsync(phone, pin, sacco);
        await Phone.Do($"sms {LastSms(phone)}");
    }

    public void Dispose() => Server.StopAsync().GetAwaiter().GetResult();
}
