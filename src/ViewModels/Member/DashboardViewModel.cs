using SaccoMobileApp.Services;
using System.Windows.Input;

namespace SaccoMobileApp.ViewModels.Member;

/// <summary>
/// The first tab: the Sacco's name, the member's number and the ways into the inner pages.
/// </summary>
public class DashboardViewModel : BaseViewModel
{
    private readonly SecureStorageService _secureStorage;
    private string _memberNo = string.Empty;

    public DashboardViewModel(BrandService brandService, SecureStorageService secureStorage)
    {
        BrandService = brandService;
        _secureStorage = secureStorage;

        GoToStatementCommand = new Command(async () => await GoToAsync("statement"));
        GoToApplyLoanCommand = new Command(async () => await GoToAsync("applyloan"));
        GoToMpesaPaymentCommand = new Command(async () => await GoToAsync("mpesapayment"));
    }

    /// <summary>
    /// Exposed whole so the page follows CompanyName when the brand changes.
    /// </summary>
    public BrandService BrandService { get; }

    public string MemberNo
    {
        get => _memberNo;
        set => SetProperty(ref _memberNo, value);
    }

    public ICommand GoToStatementCommand { get; }
    public ICommand GoToApplyLoanCommand { get; }
    public ICommand GoToMpesaPaymentCommand { get; }

    public async Task LoadAsync()
    {
        MemberNo = await _secureStorage.GetMemberNoAsync() ?? string.Empty;
    }

    private static async Task GoToAsync(string route)
    {
        try
        {
            await Shell.Current.GoToAsync(route);
        }
        catch (Exception)
        {
        }
    }
}
