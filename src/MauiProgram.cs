/*
 * Builds the app's dependency container at startup and keeps the built app in a static property,
 * so code that does not use constructor injection can still resolve services. It registers a named
 * HttpClient whose base address comes from an environment variable and combines that client with
 * secure storage in one shared ApiClient. It then registers the remaining services as singletons
 * and every view model and page as transient. Pages and view models get fresh instances on each
 * resolution, while all of them share one ApiClient, storage, brand and data service.
 */
using Microsoft.Extensions.Logging;
using SaccoMobileApp.Services;
using SaccoMobileApp.ViewModels;
using SaccoMobileApp.Views.Company;
using SaccoMobileApp.ViewModels.Login;
using SaccoMobileApp.ViewModels.Member;
using SaccoMobileApp.Views.Login;
using SaccoMobileApp.Views.Member;

namespace SaccoMobileApp;

public static class MauiProgram
{
    /// <summary>
    /// Stays null until CreateMauiApp assigns it, and it is set only there.
    /// </summary>
    public static MauiApp App { get; private set; }

    /// <summary>
    /// Reading this before CreateMauiApp has run throws a NullReferenceException, because App is
    /// still null.
    /// </summary>
    public static IServiceProvider Services => App.Services;

    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();

        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                // The second argument is the alias that styles use to refer to the font file.
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });

        // HttpClient
        builder.Services.AddHttpClient("SaccoApiClient", client =>
        {
            // The trailing slash matters: relative request paths are appended after "api/" instead
            // of replacing its last segment. SACCO_API_URL points the app at another server, such as
            // the stand-in on this machine.
            client.BaseAddress = new Uri(Environment.GetEnvironmentVariable("SACCO_API_URL") ?? "https://api.mobilebank.example/api/");
        });

        // Services
        builder.Services.AddSingleton(sp =>
        {
            // This factory runs on the first request for ApiClient, not at registration. So
            // SecureStorageService, which is registered below, still resolves, and the created
            // client is kept for the singleton's lifetime.
            var clientFactory = sp.GetRequiredService<IHttpClientFactory>();
            var client = clientFactory.CreateClient("SaccoApiClient");
            var storage = sp.GetRequiredService<SecureStorageService>();
            return new ApiClient(client, storage);
        });
        builder.Services.AddSingleton<SecureStorageService>();
        builder.Services.AddSingleton<BrandService>();
        builder.Services.AddSingleton<SaccoDataService>();

        // ViewModels
        builder.Services.AddTransient<IdentifyMemberViewModel>();
        // Transient, so every resolution builds a new instance and no view model state carries
        // over between resolutions.
        builder.Services.AddTransient<SelectSaccoViewModel>();
        builder.Services.AddTransient<CompanyProfileViewModel>();
        builder.Services.AddTransient<MemberLoginViewModel>();
        builder.Services.AddTransient<OtpViewModel>();
        builder.Services.AddTransient<DashboardViewModel>();
        builder.Services.AddTransient<StatementViewModel>();
        builder.Services.AddTransient<ApplyLoanViewModel>();
        builder.Services.AddTransient<ActivateStep1ViewModel>();
        builder.Services.AddTransient<ActivateStep2ViewModel>();
        builder.Services.AddTransient<PinResetStep1ViewModel>();
        builder.Services.AddTransient<PinResetStep2ViewModel>();
        builder.Services.AddTransient<MyLoansViewModel>();
        builder.Services.AddTransient<MpesaPaymentViewModel>();
        builder.Services.AddTransient<MyProfileViewModel>();
        builder.Services.AddTransient<LoanDetailViewModel>();
        builder.Services.AddTransient<RegisterViewModel>();
        builder.Services.AddTransient<RegistrationPaymentViewModel>();
        builder.Services.AddTransient<LoanTopUpViewModel>();

        // Pages
        builder.Services.AddTransient<IdentifyMemberPage>();
        // Pages are transient as well, so a page resolved twice gives two separate objects.
        builder.Services.AddTransient<SelectSaccoPage>();
        builder.Services.AddTransient<CompanyProfilePage>();
        builder.Services.AddTransient<MemberLoginPage>();
        builder.Services.AddTransient<OtpPage>();
        builder.Services.AddTransient<DashboardPage>();
        builder.Services.AddTransient<StatementPage>();
        builder.Services.AddTransient<ApplyLoanPage>();
        builder.Services.AddTransient<ActivateStep1Page>();
        builder.Services.AddTransient<ActivateStep2Page>();
        builder.Services.AddTransient<PinResetStep1Page>();
        builder.Services.AddTransient<PinResetStep2Page>();
        builder.Services.AddTransient<MyLoansPage>();
        builder.Services.AddTransient<MpesaPaymentPage>();
        builder.Services.AddTransient<MyProfilePage>();
        builder.Services.AddTransient<LoanDetailPage>();
        builder.Services.AddTransient<RegisterPage>();
        builder.Services.AddTransient<RegistrationPaymentPage>();
        builder.Services.AddTransient<LoanTopUpPage>();

        // Shell
        builder.Services.AddSingleton<AppShell>();

        // All registrations must come before Build, and App is assigned before returning so that
        // Services works for any code that runs afterwards.
        App = builder.Build();
        return App;
    }
}
