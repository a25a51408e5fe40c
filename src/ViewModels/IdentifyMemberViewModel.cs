using System.Windows.Input;
using SaccoMobileApp.Helpers;
using SaccoMobileApp.Models;
using SaccoMobileApp.Services;

namespace SaccoMobileApp.ViewModels;

/// <summary>
/// First screen: finds the Saccos that the typed phone number belongs to. One Sacco opens its
/// Welcome page; several are listed on the select page.
/// </summary>
public class IdentifyMemberViewModel : BaseViewModel
{
    private readonly ApiClient _apiClient;
    private readonly SecureStorageService _secureStorage;
    private readonly BrandService _brandService;
    private readonly SaccoDataService _saccoDataService;

    private string _phoneNumber = string.Empty;
    public string PhoneNumber { get => _phoneNumber; set => SetProperty(ref _phoneNumber, value); }

    public ICommand ContinueCommand { get; }

    public IdentifyMemberViewModel(ApiClient apiClient, SecureStorageService secureStorage, BrandService brandService, SaccoDataService saccoDataService)
    {
        _apiClient = apiClient;
        _secureStorage = secureStorage;
        _brandService = brandService;
        _saccoDataService = saccoDataService;
        ContinueCommand = new Command(async () => await IdentifyAsync(), () => !IsBusy);
    }

    private async Task IdentifyAsync()
    {
        if (IsBusy) return;
        ErrorMessage = string.Empty;

        // No Sacco is chosen yet, so nothing is sent without a number to look up.
        var phone = PhoneNumber.Trim();
        if (string.IsNullOrEmpty(phone))
        {
            SetError("Please enter your phone number.");
            return;
        }

        SetBusy(true);
        try
        {
            // Public call without the tenant header: the answer names the Saccos to choose from.
            var response = await _apiClient.PostPublicAsync("auth/member/identify", new { PhoneNumber = phone });
            var result = await response.ReadJsonAsync<ApiResponse<List<SaccoChoiceDto>>>();

            if (!response.IsSuccessStatusCode || result?.Success != true || result.Data == null || result.Data.Count == 0)
            {
                SetError(result?.Message ?? "No Sacco was found for this phone number.");
                return;
            }

            await _secureStorage.SavePhoneNumberAsync(phone);

            if (result.Data.Count == 1)
            {
                var sacco = result.Data[0];
                await _secureStorage.SaveCompanyIdAsync(sacco.CompanyId);
                _brandService.LoadBrand(sacco);
                await Shell.Current.GoToAsync("//CompanyProfile");
            }
            else
            {
                _saccoDataService.SaccoChoices = result.Data;
                await Shell.Current.GoToAsync("selectsacco");
            }
        }
        catch (Exception ex)
        {
            SetError("An error occurred: " + ex.Message);
        }
        finally
        {
            SetBusy(false);
        }
    }
}
