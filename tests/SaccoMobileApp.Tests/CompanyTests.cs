/*
 * Drives the shared app from the phone-number page to a Sacco's Welcome page and on to its login
 * page. Each test checks the page type, the text on screen and the Sacco id kept in secure
 * storage. A number known to one Sacco skips the list, one known to two shows it first, and an
 * empty number stays put.
 */
using SaccoMobileApp.Views.Company;
using SaccoMobileApp.Views.Login;
using Xunit;

namespace SaccoMobileApp.Tests;

/// <summary>Issue 5: choosing a Sacco, from the first page to its Welcome page and on to the login page.</summary>
[Collection("App")]
public class CompanyTests(AppFixture app)
{
    /// <summary>
    /// The id the app must store once Tujenge Sacco is chosen, whether it was picked from the list
    /// or reached directly.
    /// </summary>
    private const string Tujenge = "5acc0002-0000-4000-8000-000000000002";

    [Fact]
    public async Task PhoneInOneSacco_LandsOnItsWelcome_AndLogInShowsThePhone()
    {
        await app.ContinueWith("0755000444");

        Assert.IsType<CompanyProfilePage>(app.Phone.CurrentPage);
        app.Phone.Find("Welcome to Tujenge Sacco"); // Find fails when nothing on the page says it
        Assert.Equal(Tujenge, app.Stored(s => s.GetCompanyIdAsync()));

        await app.Tap("button \"Log in\"");
        Assert.IsType<MemberLoginPage>(app.Phone.CurrentPage);
        app.Phone.Find("0755000444");
    }

    [Fact]
    public async Task PhoneInTwoSaccos_ListsThem_AndTheOnePickedIsWelcomed()
    {
        // This number belongs to members of both seeded Saccos, so the app stops on the list.
        await app.ContinueWith("0712345678");

        Assert.IsType<SelectSaccoPage>(app.Phone.CurrentPage);
        app.Phone.Find("item: Umoja Sacco");
        await app.Tap("item: Tujenge Sacco");

        Assert.IsType<CompanyProfilePage>(app.Phone.CurrentPage);
        app.Phone.Find("Welcome to Tujenge Sacco");
        Assert.Equal(Tujenge, app.Stored(s => s.GetCompanyIdAsync()));

        await app.Tap("button \"Log in\"");
        Assert.IsType<MemberLoginPage>(app.Phone.CurrentPage);
        app.Phone.Find("0712345678");
    }

    [Fact]
    public async Task EmptyPhone_ShowsTheMessage_AndNothingIsLookedUpOrStored()
    {
        // Read first because earlier tests leave values stored; an empty number must change
        // neither.
        var phoneBefore = app.Stored(s => s.GetPhoneNumberAsync());
        var saccoBefore = app.Stored(s => s.GetCompanyIdAsync());

        await app.ContinueWith("");

        Assert.IsType<IdentifyMemberPage>(app.Phone.CurrentPage);
        app.Phone.Find("Please enter your phone number.");
        Assert.Equal(phoneBefore, app.Stored(s => s.GetPhoneNumberAsync()));
        Assert.Equal(saccoBefore, app.Stored(s => s.GetCompanyIdAsync()));
    }
}
