/*
 * Checks, through the shared App fixture, that the app starts on the member identification page
 * and that an incoming code SMS completes OTP verification.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using SaccoMobileApp.ViewModels.Login;
using SaccoMobileApp.Views.Company;
using SaccoMobileApp.Views.Login;
using SaccoMobileApp.Views.Member;
using Xunit;

namespace SaccoMobileApp.Tests;

[Collection("App")]
public class StartTests(AppFixture app)
{
    [Fact]
    public void StartedThroughMainApplicationAndMainActivity_ShowsIdentifyMemberPage()
    {
        Assert.IsType<MainApplication>(app.Phone.Android.Application);
        // The running MainApplication must also be the instance MAUI reports as the current
        // platform application.
        Assert.Same(app.Phone.Android.Application, IPlatformApplication.Current);
        Assert.IsType<MainActivity>(app.Phone.Android.Activity);
        Assert.IsType<IdentifyMemberPage>(app.FirstPage);
    }

    [Fact]
    public async Task SmsWithTheCode_OnTheOtpPage_FillsItAndVerifiesIt()
    {
        await app.GoToOtpPageAsync("0712345678", "1234");
        var otp = Assert.IsType<OtpPage>(app.Phone.CurrentPage);
        var code = app.LastCode("0712345678");

        // Sends the last SMS recorded for this number to the phone as an sms command, with no
        // typing; Do must return null.
        Assert.Null(await app.Phone.Do($"sms {app.LastSms("0712345678")}"));

        Assert.Equal(code, app.Phone.Run(() => ((OtpViewModel)otp.BindingContext).OtpCode));
        Assert.IsType<DashboardPage>(app.Phone.CurrentPage);
        // Verification must route to the MemberDashboard shell location.
        Assert.StartsWith("//MemberDashboard", app.Phone.Run(() => Shell.Current.CurrentState.Location.ToString()));
    }
}
