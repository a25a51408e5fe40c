/*
 * Shows the choices that IdentifyMemberViewModel left in the shared SaccoDataService. On a tap, it
 * stores the chosen Sacco's id, loads its brand and opens its Welcome page.
 */
using System.Windows.Input;
using SaccoMobileApp.Models;
using SaccoMobileApp.Services;

namespace SaccoMobileApp.ViewModels;

/// <summary>
/// Lists the Saccos that the phone number belongs to; tapping one makes it the app's Sacco.
/// </summary>
public class SelectSaccoViewModel : BaseViewModel
{
    private readonly SecureStorageService _secureStorage;
    private readonly BrandService _brandService;
    private readonly SaccoDataService _saccoDataService;

    /// <summary>
    /// Reads through to the service each time and raises no change notification of its own.
    /// </summary>
    public List<SaccoChoiceDto> SaccoChoices => _saccoDataService.SaccoChoices;

    public ICommand SelectSaccoCommand { get; }

    public SelectSaccoViewModel(SecureStorageService secureStorage, BrandService brandService, SaccoDataService saccoDataService)
    {
        _secureStorage = secureStorage;
        _brandService = brandService;
        _saccoDataService = saccoDataService;
        SelectSaccoCommand = new Command<SaccoChoiceDto>(async sacco => await SelectSaccoAsync(sacco));
    }

    private async Task SelectSaccoAsync(SaccoChoiceDto sacco)
    {
        // A null parameter is ignored, and a second tap while busy is dropped.
        if (sacco == null || IsBusy) return;
        SetBusy(true);
        try
        {
            // Same order as the single-match path of IdentifyMemberViewModel: store the id, load
            // the brand, then navigate.
            await _secureStorage.SaveCompanyIdAsync(sacco.CompanyId);
            _brandService.LoadBrand(sacco);
            await Shell.Current.GoToAsync("//CompanyProfile");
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
