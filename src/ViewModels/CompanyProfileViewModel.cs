/*
 * Backs the Welcome page. Logging in opens the relative memberlogin route with the stored phone
 * number, while joining and changing Sacco jump to absolute routes.
 */
using System.Windows.Input;
using SaccoMobileApp.Services;

namespace SaccoMobileApp.ViewModels;

/// <summary>
/// The chosen Sacco's Welcome page: log in, join, or choose another Sacco.
/// </summary>
public class CompanyProfileViewModel : BaseViewModel
{
    private readonly SecureStorageService _secureStorage;

    /// <summary>
    /// Public so the page can bind brand data and call LoadBrandIfNeededAsync when it appears.
    /// </summary>
    public BrandService BrandService { get; }

    public ICommand LoginCommand { get; }
    public ICommand JoinCommand { get; }
    public ICommand ChangeSaccoCommand { get; }

    public CompanyProfileViewModel(SecureStorageService secureStorage, BrandService brandService)
    {
        _secureStorage = secureStorage;
        BrandService = brandService;
        LoginCommand = new Command(async () =>
        {
            var phone = await _secureStorage.GetPhoneNumberAsync() ?? string.Empty;
            // Escaped so that a '+' or a space survives as a query value; with no stored number,
            // an empty parameter is sent.
            await Shell.Current.GoToAsync($"memberlogin?phone={Uri.EscapeDataString(phone)}");
        });
        JoinCommand = new Command(async () => await Shell.Current.GoToAsync("//RegisterPage"));
        ChangeSaccoCommand = new Command(async () => await Shell.Current.GoToAsync("//IdentifyMemberPage"));
    }
}
