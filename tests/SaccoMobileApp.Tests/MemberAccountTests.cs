/*
 * Covers a logged-in member's account screens on the shared app: the savings statement over a date
 * range, M-Pesa deposit requests, editing the profile and logging out. Controls are reached
 * through Phone.Find, which fails the test when the text is absent. After targets the element one
 * line below a label.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using SaccoApi;
using SaccoMobileApp.ViewModels.Member;
using SaccoMobileApp.Services;
using SaccoMobileApp.Views.Company;
using SaccoMobileApp.Views.Member;
using Xunit;

namespace SaccoMobileApp.Tests;

/// <summary>
/// Member screens, accounts: a statement, M-Pesa deposits, the profile and logging out. Jane
/// (M001) logs in for each test.
/// </summary>
[Collection("App")]
public class MemberAccountTests(AppFixture app)
{

    /// <summary>The element on the line after the label, e.g. the entry under "Email".</summary>
    private Task After(string label, string verb, string value) => app.Phone.Do($"{verb} {app.Phone.Find(label) + 1} {value}");

    /// <summary>Logs Jane in, opens Statement and loads her Savings from a week before two months ago up to today.</summary>
    private async Task LoadSavingsStatement()
    {
        await app.LogInAsync();
        await app.Tap("button \"Statement\"");
        await app.Phone.Do($"pick {app.Phone.Find("picker \"Select account\"")} 0");
        // Seed entries are dated by months and days back from the day the server loaded, so a From
        // date relative to today always covers the same rows; the end of the range is left as the
        // page has it.
        await After("From", "date", $"{DateTime.Today.AddMonths(-2).AddDays(-7):yyyy-MM-dd}");
        Assert.Null(await app.Tap("button \"Load\""));
    }

    [Fact]
    public async Task Statement_DateRange_ShowsTheRowsWithOpeningAndClosingBalances()
    {
        await LoadSavingsStatement();

        // Savings: 2,000 before the range; in it 2,000 in, 2,000 in, 1,500 out.
        Assert.Equal(4, app.Phone.Show().Split('\n').Count(l => l.Contains("item: ")));
        // Four rows: the opening row plus the three entries in range.
        app.Phone.Find("Opening balance: 2,000.00");
        app.Phone.Find("Opening Balance | Debit: 0.00 | Credit: 0.00 | Balance: 2,000.00");
        // Balances run 2,000, 4,000, 6,000, 4,500; matching 6,000 picks out the second deposit,
        // since Find takes the first line holding the text.
        app.Phone.Find("Savings deposit | Debit: 0.00 | Credit: 2,000.00 | Balance: 6,000.00");
        app.Phone.Find("Savings withdrawal | Debit: 1,500.00 | Credit: 0.00 | Balance: 4,500.00");
        app.Phone.Find("Closing balance: 4,500.00");
    }

    [Fact]
    public async Task Statement_StartAfterEnd_ShowsTheErrorAndNoStatementLeftFromBefore()
    {
        await LoadSavingsStatement();

        // From moves to tomorrow while the end stays today, so the server refuses the range.
        await After("From", "date", $"{DateTime.Today.AddDays(1):yyyy-MM-dd}");
        await app.Tap("button \"Load\"");

        app.Phone.Find("API Error: BadRequest");
        var page = app.Phone.Show();
        // Neither the rows nor the closing balance of the first load may survive the failed one.
        Assert.DoesNotContain("item: ", page);
        Assert.DoesNotContain("Closing balance", page);
    }

    [Fact]
    public async Task MpesaDeposit_AccountAmountAndStoredPhone_ShowsThePromptMessage()
    {
        await app.LogInAsync();
        await app.Tap("button \"Pay by M-Pesa\"");

        // Account 004 (Deposits) is left out of this page.
        app.Phone.Find("picker \"Select account\": Savings  [0 Savings, 1 Share Capital]");
        // The phone entry starts filled with the stored login phone.
        app.Phone.Find("entry \"Phone number\": 0712345678");
        await app.Type("Amount", "500");

        // A plus number of the wrong length is the app's to refuse, before any request.
        await app.Type("Phone number", "+25471234");
        await app.Tap("button \"Pay\"");
        app.Phone.Find("Enter a valid Safaricom M-Pesa number.");

        await app.Type("Phone number", "0712345678");
        Assert.Null(await app.Tap("button \"Pay\""));

        app.Phone.Find("Success. Request accepted for processing");
    }

    [Fact]
    public async Task MpesaDeposit_ForAnotherMember_SendsTheirMemberNo()
    {
        await app.LogInAsync();
        await app.Tap("button \"Pay by M-Pesa\"");
        await app.Type("Amount", "500");

        // Switched off, the deposit is for someone else, and Pay stays disabled until a member
        // number is typed.
        await app.Tap("switch off");
        app.Phone.Find("button \"Pay\" (disabled)");
        await app.Type("Member no", "M009");
        await app.Tap("button \"Pay\"");
        app.Phone.Find("M009 is not a member of Umoja Sacco.");

        await app.Type("Member no", "M003");
        await app.Tap("button \"Pay\"");
        app.Phone.Find("Success. Request accepted for processing");
        // The later success replaces the earlier refusal on the page.
        Assert.DoesNotContain("M009 is not", app.Phone.Show());
    }

    [Fact]
    public async Task Profile_EditAndSave_TheSavedValuesComeBackOnTheNextLoad()
    {
        await app.LogInAsync();
        await app.Phone.Do("go //MyProfilePage");
        app.Phone.Find("Jane Wanjiku");
        await app.Tap("toolbar \"Edit\"");

        await After("ID Number", "type", "23456700");
        await After("Email", "type", "jane.w@example.org");
        await After("Date of Birth", "date", "1990-05-20");
        // Index 2 of the gender picker shows as Other after the reload.
        await After("Gender", "pick", "2");
        // Meanwhile her other phone sends a photo: the reload after the save shows it.
        using (var http = new HttpClient())
        {
            // A second client acts for the same member with the app's own token, posting her
            // original ID number and a photo while the edit is open.
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer",
                app.Phone.Run(() => MauiProgram.Services.GetRequiredService<SecureStorageService>().GetTokenAsync().Result));
            (await http.PostAsJsonAsync(SaccoServer.ApiBase(app.Server) + "member-app/profile/update",
                new { IdNo = "23456789", PhotoBase64 = "AAAA" })).EnsureSuccessStatusCode();
        }
        // The save sends 23456700, so after the reload the ID comes from this save and the photo
        // from the other client.
        await app.Tap("button \"Save Profile\"");
        await app.Phone.Do("wait 1");
        app.Phone.Find("Profile updated.");
        // The photo the server now holds shows as a stream image source on the profile view model.
        Assert.IsType<StreamImageSource>(app.Phone.Run(() => ((MyProfileViewModel)app.Phone.CurrentPage!.BindingContext).PhotoSource));

        // Leaving the tab and returning makes the profile load again from the server.
        await app.Phone.Do("go //DashboardPage");
        await app.Phone.Do("go //MyProfilePage");
        var page = app.Phone.Show();
        // Edit on the toolbar again means the page has left edit mode.
        foreach (var saved in new[] { "23456700", "jane.w@example.org", "20-May-1990", "Other", "toolbar \"Edit\"" })
            Assert.Contains(saved, page);

        // Puts her ID number back: other jobs (activation, joining) check it.
        await app.Tap("toolbar \"Edit\"");
        await After("ID Number", "type", "23456789");
        await app.Tap("button \"Save Profile\"");
        app.Phone.Find("Profile updated.");
    }

    [Fact]
    public async Task Profile_AnotherMembersIdNo_IsRefusedAndStaysEditable()
    {
        await app.LogInAsync();
        await app.Phone.Do("go //MyProfilePage");
        await app.Tap("toolbar \"Edit\"");

        // An ID number another seeded member already holds.
        await After("ID Number", "type", "24567890");
        await app.Tap("button \"Save Profile\"");

        app.Phone.Find("Another member already has this ID number.");
        // The typed value is kept, and Save on the toolbar shows the page is still in edit mode.
        app.Phone.Find("entry: 24567890");
        app.Phone.Find("toolbar \"Save\"");
    }

    [Fact]
    public async Task LogOut_BackToTheFirstPage_WithStorageAndBrandCleared()
    {
        await app.LogInAsync();
        await app.Phone.Do("go //MyProfilePage");

        await app.Tap("button \"Log Out\"");

        Assert.IsType<IdentifyMemberPage>(app.Phone.CurrentPage);
        var storage = MauiProgram.Services.GetRequiredService<SecureStorageService>();
        // Storage is read through Phone.Run, as the app's own calls are.
        Assert.Null(app.Phone.Run(() => storage.GetTokenAsync().Result));
        Assert.Null(app.Phone.Run(() => storage.GetCompanyIdAsync().Result));
        Assert.Null(app.Phone.Run(() => storage.GetMemberNoAsync().Result));
        Assert.False(app.Phone.Run(() => MauiProgram.Services.GetRequiredService<BrandService>().IsBranded));
    }
}
