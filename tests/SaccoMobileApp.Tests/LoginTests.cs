/*
 * Walks the login flows on the shared app against the in-memory server: PIN then SMS code, a wrong
 * PIN or code, activation, PIN reset and joining with a fee prompt. Codes are read from the
 * server's outbox. The activation and reset tests end by reaching the OTP page with the new PIN,
 * which shows the server now accepts it.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using SaccoApi;
using SaccoMobileApp.Views.Company;
using SaccoMobileApp.Views.Login;
using SaccoMobileApp.Views.Member;
using Xunit;

namespace SaccoMobileApp.Tests;

/// <summary>Issue 6: logging in with a PIN and an SMS code, activating an account, resetting a PIN and joining.</summary>
[Collection("App")]
public class LoginTests(AppFixture app)
{

    /// <summary>From the first page to the login page of the phone's only Sacco.</summary>
    private async Task OpenLoginPage(string phone)
    {
        // ContinueWith goes to the first page itself, so this works from whichever page the
        // previous test left.
        await app.ContinueWith(phone);
        await app.Tap("button \"Log in\"");
    }

    /// <summary>
    /// Only MemberNo is bound and the profile's other fields are ignored; the web defaults
    /// GetFromJsonAsync uses match the camel-case name.
    /// </summary>
    private sealed record Profile(string MemberNo);

    [Fact]
    public async Task LogIn_PinThenSmsCode_OpensTheDashboardTabWithTokenAndMemberNoSaved()
    {
        // Logged in before and left on another tab; then in again, to her other Sacco.
        await app.LogInAsync();
        await app.Phone.Do("go //MyProfilePage");
        // Same phone, its second Sacco and that Sacco's own PIN; the phone is in both, so
        // GoToOtpPageAsync taps the Sacco on the list.
        await app.LogInAsync("0712345678", "4321", "Tujenge Sacco");

        Assert.IsType<DashboardPage>(app.Phone.CurrentPage);
        app.Phone.Find("Member No: T010");
        Assert.Equal("T010", app.Stored(s => s.GetMemberNoAsync()));
        // The saved token is the server's own: it opens Jane's Tujenge profile.
        using var http = new HttpClient();
        // SessionFor takes the text after "Bearer " and looks it up among issued tokens, so a T010
        // profile proves the stored token names that Tujenge member.
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", app.Stored(s => s.GetTokenAsync()));
        var profile = await http.GetFromJsonAsync<Profile>(SaccoServer.ApiBase(app.Server) + "member-app/profile");
        Assert.Equal("T010", profile!.MemberNo);
    }

    [Fact]
    public async Task WrongPin_ShowsTheServersMessage_AndClearsThePin()
    {
        // 2223 is one off the 2222 that the next test shows reaching the OTP page, so here the
        // flow stops on the login page.
        await app.GoToOtpPageAsync("0733000222", "2223");

        Assert.IsType<MemberLoginPage>(app.Phone.CurrentPage);
        app.Phone.Find("Invalid phone number or PIN.");
        Assert.DoesNotContain("●", app.Phone.Show());
    }

    [Fact]
    public async Task WrongCode_ShowsTheMessage_AndEmptiesTheBoxes()
    {
        await app.GoToOtpPageAsync("0733000222", "2222");
        // Codes run from 000000 to 999999, so the wrong value is chosen to differ from the one
        // sent.
        var wrong = app.LastCode("0733000222") == "000000" ? "111111" : "000000";

        // Worded like the server's texts so the app reads the code from it; a wrong code adds one
        // try and, short of five, leaves the code in place.
        await app.Phone.Do($"sms <#> Your Umoja Sacco code is {wrong}");

        Assert.IsType<OtpPage>(app.Phone.CurrentPage);
        app.Phone.Find("Invalid or expired code.");
        var screen = app.Phone.Show();
        Assert.DoesNotContain("tappable: ", screen); // the six boxes show no digit
        Assert.Contains("entry: \n", screen);
    }

    [Fact]
    public async Task Activate_MemberAndIdThenCodeAndNewPin_TheNewPinLogsIn()
    {
        await OpenLoginPage("0744000333");
        await app.Tap("button \"Activate account\"");
        await app.Type("Member No", "M004");
        await app.Type("ID No", "26789012");
        await app.Tap("button \"Verify\"");
        Assert.IsType<ActivateStep2Page>(app.Phone.CurrentPage);
        app.Phone.Find("Member No: M004");

        // Mismatched PINs are refused before any call: the code is still good afterwards.
        await app.Type("Verification Code", app.LastCode("0744000333"));
        await app.Type("New PIN", "5678");
        await app.Type("Confirm New PIN", "5679");
        await app.Tap("button \"Activate\"");
        app.Phone.Find("Your new PINs do not match.");

        // The login keypad takes four digits, so a longer PIN is refused too.
        await app.Type("New PIN", "56789");
        await app.Type("Confirm New PIN", "56789");
        await app.Tap("button \"Activate\"");
        app.Phone.Find("Your PIN must be 4 digits.");

        await app.Type("New PIN", "5678");
        await app.Type("Confirm New PIN", "5678");
        await app.Tap("button \"Activate\"");
        app.Phone.Find("Account activated successfully!");
        // The app leaves for the Welcome page by itself after the message; the wait lets that
        // happen before the page type is checked.
        await app.Phone.Do("wait 3");
        Assert.IsType<CompanyProfilePage>(app.Phone.CurrentPage);

        await app.GoToOtpPageAsync("0744000333", "5678");
        Assert.IsType<OtpPage>(app.Phone.CurrentPage);
    }

    [Fact]
    public async Task ResetPin_CodeToTheStoredPhoneThenNewPin_TheNewPinLogsIn()
    {
        await OpenLoginPage("0755000444");
        await app.Tap("button \"Forgot PIN?\"");
        app.Phone.Find("registered phone number: 0755000444");
        await app.Tap("button \"Send code\"");

        Assert.IsType<PinResetStep2Page>(app.Phone.CurrentPage);
        await app.Type("Verification Code", app.LastCode("0755000444"));
        // Five digits first, so the four-digit rule is checked on the reset page too.
        await app.Type("New PIN", "55555");
        await app.Type("Confirm New PIN", "55555");
        await app.Tap("button \"Reset PIN\"");
        app.Phone.Find("Your PIN must be 4 digits.");
        await app.Type("New PIN", "5555");
        await app.Type("Confirm New PIN", "5555");
        await app.Tap("button \"Reset PIN\"");
        app.Phone.Find("Your PIN has been reset!");
        await app.Phone.Do("wait 3");
        Assert.IsType<CompanyProfilePage>(app.Phone.CurrentPage);

        await app.GoToOtpPageAsync("0755000444", "5555");
        Assert.IsType<OtpPage>(app.Phone.CurrentPage);
    }

    [Fact]
    public async Task Join_FormThenFeePage_PayNowIsAcceptedAndPayLaterReturnsToWelcome()
    {
        await app.Phone.Do("go //IdentifyMemberPage");
        await app.Type("Phone number", "0768000555");
        await app.Tap("button \"Continue\"");
        await app.Tap("item: Umoja Sacco");
        await app.Tap("button \"Join\"");

        Assert.IsType<RegisterPage>(app.Phone.CurrentPage);
        await app.Type("Enter first name", "Grace");
        await app.Type("Enter last name", "Muthoni");
        await app.Type("Enter national ID", "31234567");
        // Submit stays disabled until the phone field is filled, which the next step does.
        app.Phone.Find("button \"Submit Application\" (disabled)");
        await app.Type("e.g 0712345678", "0768000555");
        Assert.Null(await app.Tap("button \"Submit Application\""));

        Assert.IsType<RegistrationPaymentPage>(app.Phone.CurrentPage);
        app.Phone.Find("1,000.00 KES");
        await app.Tap("button \"Pay Now\"");
        app.Phone.Find("M-Pesa prompt sent.");

        // Pay Later still works after Pay Now and leads back to the chosen Sacco's Welcome page.
        await app.Tap("button \"Pay Later\"");
        Assert.IsType<CompanyProfilePage>(app.Phone.CurrentPage);
        app.Phone.Find("Welcome to Umoja Sacco");
    }
}
