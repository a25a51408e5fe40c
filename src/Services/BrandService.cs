using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using SaccoMobileApp.Helpers;
using SaccoMobileApp.Models;
using SaccoMobileApp.Services;

namespace SaccoMobileApp.Services;

/// <summary>
/// BrandService - Manages dynamic Sacco branding (logo & name) across all pages.
/// After a user selects their Sacco, this service holds the branding globally
/// so every page can display the Sacco's logo and name.
/// </summary>
public class BrandService : System.ComponentModel.INotifyPropertyChanged
{
    private readonly ApiClient _apiClient;
    private readonly SecureStorageService _secureStorage;
    private string _companyName    = "Sacco App";
    private ImageSource? _logoSource;

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public BrandService(ApiClient apiClient, SecureStorageService secureStorage)
    {
        _apiClient = apiClient;
        _secureStorage = secureStorage;
    }

    public string CompanyName
    {
        get => _companyName;
        set
        {
            // IsBranded is derived from the name, so every name change also notifies it.
            _companyName = value;
            OnPropertyChanged(nameof(CompanyName));
            OnPropertyChanged(nameof(IsBranded));
        }
    }

    public ImageSource? LogoSource
    {
        get => _logoSource;
        set
        {
            _logoSource = value;
            OnPropertyChanged(nameof(LogoSource));
        }
    }

    /// <summary>True when a Sacco has been selected and branding is active.</summary>
    public bool IsBranded => CompanyName != "Sacco App";

    /// <summary>
    /// Load brand data from backend for a specific companyId.
    /// </summary>
    public async Task LoadBrandAsync(string companyId)
    {
        // Only an exception resets to default branding. A non-success status or an unsuccessful
        // body leaves the current branding as it is.
        try
        {
            // Call the public company profile endpoint with companyId header
            using var response = await _apiClient.GetPublicWithCompanyAsync("company/profile", companyId);
            if (response.IsSuccessStatusCode)
            {
                var body = await response.ReadJsonAsync<ApiResponse<CompanyProfileDto>>();
                if (body != null && body.Success && body.Data != null)
                {
                    // Converted to SaccoChoiceDto so both loading paths apply branding through
                    // LoadBrand.
                    var sacco = new SaccoChoiceDto
                    {
                        CompanyId    = body.Data.CompanyId.ToString(),
                        CompanyName  = body.Data.CompanyName,
                        LogoBase64   = body.Data.LogoBase64
                    };
                    LoadBrand(sacco);
                }
            }
        }
        catch
        {
            // Fall back to default branding
            ClearBrand();
        }
    }

    /// <summary>
    /// Fetches the stored Sacco's brand only when none is loaded and a company id is stored;
    /// otherwise does nothing. Pages that can be landed on directly call this.
    /// </summary>
    public async Task LoadBrandIfNeededAsync()
    {
        if (IsBranded) return;
        var companyId = await _secureStorage.GetCompanyIdAsync();
        if (!string.IsNullOrEmpty(companyId))
            await LoadBrandAsync(companyId);
    }

    /// <summary>
    /// Load brand from a SaccoChoiceDto - applies name + logo globally.
    /// </summary>
    public void LoadBrand(SaccoChoiceDto sacco)
    {
        // The name is set before the logo is decoded, so an undecodable logo still leaves the new
        // name shown.
        CompanyName = sacco.CompanyName;

        if (!string.IsNullOrEmpty(sacco.LogoBase64))
        {
            try
            {
                var logoBytes = Convert.FromBase64String(sacco.LogoBase64);
                // The factory builds a new stream over the same decoded bytes on each call, so the
                // image can be loaded more than once.
                LogoSource = ImageSource.FromStream(() => new System.IO.MemoryStream(logoBytes));
            }
            catch
            {
                // If decoding fails, clear logo
                LogoSource = null;
            }
        }
        else
        {
            LogoSource = null;
        }
    }

    /// <summary>
    /// Reset branding back to default (no Sacco selected).
    /// </summary>
    public void ClearBrand()
    {
        // Must match the literal in IsBranded and the field's initial value. A Sacco actually
        // named "Sacco App" also reads as unbranded.
        CompanyName = "Sacco App";
        LogoSource  = null;
    }

    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
}
