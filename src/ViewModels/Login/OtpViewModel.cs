/*
 * Collects a six-character OTP and verifies it with the backend to finish member login. Text put
 * into OtpCode is mirrored into six single-character properties for the per-box display, and
 * reaching exactly six characters runs VerifyCommand, which calls VerifyAsync. VerifyAsync reads
 * the company id and phone number already held by SecureStorageService, posts them with the code,
 * and on success stores the returned token, member number and company id before navigating to the
 * dashboard. Failures set ErrorMessage, and server rejections also clear the code so entry starts
 * again.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using SaccoMobileApp.Helpers;
using SaccoMobileApp.Models;
using SaccoMobileApp.Services;
using Command = Microsoft.Maui.Controls.Command;

namespace SaccoMobileApp.ViewModels.Login;

/// <summary>
/// OTP Verification ViewModel - matches React useLoginController OTP phase logic.
/// </summary>
public class OtpViewModel : System.ComponentModel.INotifyPropertyChanged
{
    private readonly ApiClient   _apiClient;
    private readonly SecureStorageService _secureStorage;
    private bool _isBusy;
    private string _otp1 = null!;
    private string _otp2 = null!;
    private string _otp3 = null!;
    private string _otp4 = null!;
    private string _otp5 = null!;
    private string _otp6 = null!;

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    private string _otpCode    = string.Empty;
    private string _errorMessage = string.Empty;

    public OtpViewModel(ApiClient apiClient, SecureStorageService secureStorage)
    {
        _apiClient    = apiClient;
        _secureStorage = secureStorage;
        VerifyCommand = new Command(async () => await VerifyAsync(), () => !IsBusy);
    }

    public bool IsBusy { get => _isBusy; set { _isBusy = value; OnPropertyChanged(nameof(IsBusy)); OnPropertyChanged(nameof(IsNotBusy)); } }
    public bool IsNotBusy => !IsBusy;
    public string ErrorMessage { get => _errorMessage; set { _errorMessage = value; OnPropertyChanged(nameof(ErrorMessage)); OnPropertyChanged(nameof(HasError)); } }
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);
    public ICommand VerifyCommand { get; }

    public string OtpCode
    {
        get => _otpCode;
        set
        {
            // Assigning the same text again raises no notification and does not re-trigger
            // verification; clearing to empty after a failure still refreshes the boxes because
            // the old value differed.
            if (_otpCode == value) return;
            _otpCode = value;
            OnPropertyChanged(nameof(OtpCode));
            UpdateOtpDisplay();
            
            // Auto-verify when 6 digits are entered
            if (!string.IsNullOrEmpty(_otpCode) && _otpCode.Length == 6)
            {
                VerifyCommand.Execute(null);
            }
        }
    }

    public string Otp1 { get => _otp1; set { _otp1 = value; OnPropertyChanged(nameof(Otp1)); } }
    public string Otp2 { get => _otp2; set { _otp2 = value; OnPropertyChanged(nameof(Otp2)); } }
    public string Otp3 { get => _otp3; set { _otp3 = value; OnPropertyChanged(nameof(Otp3)); } }
    public string Otp4 { get => _otp4; set { _otp4 = value; OnPropertyChanged(nameof(Otp4)); } }
    public string Otp5 { get => _otp5; set { _otp5 = value; OnPropertyChanged(nameof(Otp5)); } }
    public string Otp6 { get => _otp6; set { _otp6 = value; OnPropertyChanged(nameof(Otp6)); } }

    private void UpdateOtpDisplay()
    {
        // PadRight fills with spaces up to six, so "12" becomes "12    " and boxes three to six
        // show a space; longer text is shown only up to its sixth character and, not being length
        // six, never auto-verifies.
        var padded = _otpCode.PadRight(6);
        Otp1 = padded[0].ToString();
        Otp2 = padded[1].ToString();
        Otp3 = padded[2].ToString();
        Otp4 = padded[3].ToString();
        Otp5 = padded[4].ToString();
        Otp6 = padded[5].ToString();
    }

    private async Task VerifyAsync()
    {
        // IsBusy stays true from here until the finally block, which also runs after each early
        // return below, so a second run started while one is in flight returns at once.
        if (IsBusy) return;
        IsBusy = true;
        ErrorMessage = string.Empty;

        try
        {
            var companyId  = await _secureStorage.GetCompanyIdAsync();
            var phoneNumber = await _secureStorage.GetPhoneNumberAsync();

            if (string.IsNullOrEmpty(companyId) || string.IsNullOrEmpty(phoneNumber))
            {
                ErrorMessage = "Session expired. Please restart the app.";
                IsBusy = false;
                return;
            }

            // Matches React validateOtp() - POST /auth/login/member/verify
            var otpRequest = new OtpVerificationRequest
            {
                PhoneNumber = phoneNumber,
                Otp         = OtpCode,
                CompanyId   = companyId
            };

            // No token is attached; a token is only saved later, from this call's response.
            var response = await _apiClient.PostAsync("auth/login/member/verify", otpRequest, requiresAuth: false);

            if (!response.IsSuccessStatusCode)
            {
                var err = await response.ReadJsonAsync<ApiResponse>();
                // Prefers the server's own message; without one the text names the HTTP status
                // enum, e.g. "Verification failed: API returned Unauthorized".
                ErrorMessage = err?.Message ?? $"Verification failed: API returned {response.StatusCode}";
                IsBusy = false;
                // Clearing the code blanks all six boxes through UpdateOtpDisplay, and because the
                // new length is zero it does not start another verification.
                OtpCode = string.Empty;
                return;
            }

            var body = await response.ReadJsonAsync<ApiResponse<JwtResponse>>();

            if (body == null || !body.Success || body.Data == null)
            {
                ErrorMessage = body?.Message ?? "Verification failed.";
                IsBusy = false;
                OtpCode = string.Empty;
                return;
            }

            // OTP verified - persist credentials, go to dashboard
            await _secureStorage.SaveTokenAsync(body.Data.Token);
            await _secureStorage.SaveMemberNoAsync(body.Data.MemberNo);
            await _secureStorage.SaveCompanyIdAsync(companyId);
            
            // Every member goes to the same dashboard
            await Shell.Current.GoToAsync("//DashboardPage");
        }
        catch (Exception ex)
        {
            // Storage, network, parsing and navigation exceptions all end here; unlike the
            // rejections above, the entered code is not cleared.
            ErrorMessage = $"An error occurred: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
}
