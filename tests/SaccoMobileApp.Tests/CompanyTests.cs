using Microsoft.Extensions.DependencyInjection;
using SaccoMobileApp.Services;
using SaccoMobileApp.Views.Company;
using SaccoMobileApp.Views.Login;
using Xunit;

namespace SaccoMobileApp.Tests;

/// <summary>Issue 5: choosing a Sacco, from the first page to its Welcome page and on to the login page.</summary>
[Collection("App")]
public class CompanyTests(AppFixture app)
{
    private const string Tujenge = "5acc0002-0000-4000-8000-000000000002";

    private Task Tap(string text) => app.Phone.Do($"tap {app.Phone.Find(text)}");

    private async Task ContinueWith(string phone)
    {
        await app.Phone.Do("go //IdentifyMemberPage");
        await app.Phone.Do($"type {app.Phone.Find("entry \"Phone number")} {phone}");
        await Tap("button \"Continue\"");
    }

    private SecureStorageService Storage => MauiProgram.Services.GetRequiredService<SecureStorageService>();

    private string? Stored(Func<SecureStorageService, Task<string?>> get) => app.Phone.Run(() => get(Storage).Result);

    [Fact]
    public async Task PhoneInOneSacco_LandsOnItsWelcome_AndLogInShowsThePhone()
    {
        await ContinueWith("0755000444");

        Assert.IsType<CompanyProfilePage>(app.Phone.CurrentPage);
        app.Phone.Find("Welcome to Tujenge Sacco"); // Find fails when nothing on the page says it
        Assert.Equal(Tujenge, Stored(s => s.GetCompanyIdAsync()));

        await Tap("button \"Log in\"");
        Assert.IsType<MemberLoginPage>(app.Phone.CurrentPage);
        app.Phone.Find("0755000444");
    }

    [Fact]
    public async Task PhoneInTwoSaccos_ListsThem_AndTheOnePickedIsWelcomed()
    {
        await ContinueWith("0712345678");

        Assert.IsType<SelectSaccoPage>(app.Phone.CurrentPage);
        app.Phone.Find("item: Umoja Sacco");
        await Tap("item: Tujenge Sacco");

        Assert.IsType<CompanyProfilePage>(app.Phone.CurrentPage);
        app.Phone.Find("Welcome to Tujenge Sacco");
        Assert.Equal(Tujenge, Stored(s => s.GetCompanyIdAsync()));

        await Tap("button \"Log in\"");
        Assert.IsType<MemberLoginPage>(app.Phone.CurrentPage);
        app.Phone.Find("0712345678");
    }

    [Fact]
    public async Task EmptyPhone_ShowsTheMessage_AndNothingIsLookedUpOrStored()
    {
        var phoneBefore = Stored(s => s.GetPhoneNumberAsync());
        var saccoBefore = Stored(s => s.GetCompanyIdAsync());

        await ContinueWith("");

        Assert.IsType<IdentifyMemberPage>(app.Phone.CurrentPage);
        app.Phone.Find("Please enter your phone number.");
        Assert.Equal(phoneBefore, Stored(s => s.GetPhoneNumberAsync()));
        Assert.Equal(saccoBefore, Stored(s => s.GetCompanyIdAsync()));
    }
}
