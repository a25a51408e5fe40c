/*
 * Drives the two screens of a member PIN reset. Step 1 asks the backend to send a verification
 * code to the phone number already saved in SecureStorageService, then moves to the step 2 route;
 * step 2 checks the new PIN locally, sends it with the code and, after showing a success message
 * for two seconds, returns to the company profile page. The two view models share no fields: each
 * reads the company id and phone number from secure storage on every attempt, so step 2 depends on
 * those values still being stored. Each guards its command with IsBusy and reports failures
 * through ErrorMessage.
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
/// PIN Reset Step 1 - Request OTP.
/// Matches React usePinResetController step 1.
/// </summary>
public class PinResetStep1ViewModel : System.ComponentModel.INotifyPropertyChanged
{
    private readonly ApiClient   _apiClient;
    private readonly SecureStorageService _secureStorage;
    private bool _isBusy;

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    private string _phoneNumber = string.Empty;
    private string _errorMessage = string.Empty;
    /// <summary>
    /// Shown until LoadPhoneNumberAsync replaces it with text naming the stored number.
    /// </summary>
    private string _message = "We will send a verification code to your registered phone number.";

    public PinResetStep1ViewModel(ApiClient apiClient, SecureStorageService secureStorage)
    {
        _apiClient    = apiClient;
        _secureStorage = secureStorage;
        SendOtpCommand = new Command(async () => await DoSendOtpAsync(), () => !IsBusy);
    }

    /// <summary>
    /// PhoneNumber is for display only; DoSendOtpAsync reads the number from storage again instead
    /// of using this property.
    /// </summary>
    public string PhoneNumber { get => _phoneNumber; set { _phoneNumber = value; OnPropertyChanged(nameof(PhoneNumber)); } }
    public string ErrorMessage { get => _errorMessage; set { _errorMessage = value; OnPropertyChanged(nameof(ErrorMessage)); OnPropertyChanged(nameof(HasError)); } }
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);
    public string Message { get => _message; set { _message = value; OnPropertyChanged(nameof(Message)); } }
    public bool IsBusy { get => _isBusy; set { _isBusy = value; OnPropertyChanged(nameof(IsBusy)); OnPropertyChanged(nameof(IsNotBusy)); } }
    public bool IsNotBusy => !IsBusy;
    public ICommand SendOtpCommand { get; }

    public async Task LoadPhoneNumberAsync()
    {
        var phone = await _secureStorage.GetPhoneNumberAsync();
        // Only a null result is replaced, since ?? leaves an empty string as is; with nothing
        // stored the message ends "registered phone number: your phone".
        PhoneNumber = phone ?? "your phone";
        Message = $"We will send a verification code to your registered phone number: {PhoneNumber}";
    }

    private async Task DoSendOtpAsync()
    {
        // IsBusy stays true until the finally block, which also runs after the early returns
        // below, so a repeated tap during a request returns at once.
        if (IsBusy) return;
        IsBusy = true;
        ErrorMessage = string.Empty;

        try
        {
            var companyId   = await _secureStorage.GetCompanyIdAsync();
            var phoneNumber = await _secureStorage.GetPhoneNumberAsync();

            if (string.IsNullOrEmpty(companyId) || string.IsNullOrEmpty(phoneNumber))
            {
                ErrorMessage = "Sacco not selected. Please restart the app.";
                IsBusy = false;
                return;
            }

            // Matches React handleInitRequest() - POST /auth/member/pin-reset/initiate
            var request = new PinResetInitiateRequest
            {
                PhoneNumber = phoneNumber,
                CompanyId   = companyId
            };

            // No token is attached; the member is identified only by the stored phone number and
            // company id.
            var response = await _apiClient.PostAsync("auth/member/pin-reset/initiate", request, requiresAuth: false);

            if (!response.IsSuccessStatusCode)
            {
                var err = await response.ReadJsonAsync<ApiResponse>();
                // On failure the user stays on this screen and can send the request again.
                ErrorMessage = err?.Message ?? "Failed to send code. Please try again.";
                IsBusy = false;
                return;
            }

            // OTP sent successfully - move to step 2
            await Shell.Current.GoToAsync("pinresetstep2");
        }
        catch (Exception ex)
        {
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

/// <summary>
/// PIN Reset Step 2 - Enter OTP and new PIN.
/// Matches React usePinResetController step 2.
/// </summary>
public class PinResetStep2ViewModel : System.ComponentModel.INotifyPropertyChanged
{
    private readonly ApiClient   _apiClient;
    private readonly SecureStorageService _secureStorage;
    private bool _isBusy;

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    private string _otpCode       = string.Empty;
    private string _newPin        = string.Empty;
    private string _confirmNewPin = string.Empty;
    private string _errorMessage  = string.Empty;
    private string _successMessage = string.Empty;

    public PinResetStep2ViewModel(ApiClient apiClient, SecureStorageService secureStorage)
    {
        _apiClient    = apiClient;
        _secureStorage = secureStorage;
        ResetPinCommand = new Command(async () => await DoResetAsync(), () => !IsBusy);
    }

    public string OtpCode { get => _otpCode; set { _otpCode = value; OnPropertyChanged(nameof(OtpCode)); } }
    public string NewPin { get => _newPin; set { _newPin = value; OnPropertyChanged(nameof(NewPin)); } }
    public string ConfirmNewPin { get => _confirmNewPin; set { _confirmNewPin = value; OnPropertyChanged(nameof(ConfirmNewPin)); } }
    public string ErrorMessage { get => _errorMessage; set { _errorMessage = value; OnPropertyChanged(nameof(ErrorMessage)); OnPropertyChanged(nameof(HasError)); } }
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);
    public string SuccessMessage { get => _successMessage; set { _successMessage = value; OnPropertyChanged(nameof(SuccessMessage)); OnPropertyChanged(nameof(HasSuccess)); } }
    public bool HasSuccess => !string.IsNullOrWhiteSpace(SuccessMessage);
    public bool IsBusy { get => _isBusy; set { _isBusy = value; OnPropertyChanged(nameof(IsBusy)); OnPropertyChanged(nameof(IsNotBusy)); } }
    public bool IsNotBusy => !IsBusy;
    public ICommand ResetPinCommand { get; }

    private async Task DoResetAsync()
    {
        // Only the in-flight guard comes before validation; the checks below return before IsBusy
        // is set, so a bad entry shows its message without any network call or busy state.
        if (IsBusy) return;

        // Mismatch is checked first, so "123" against "124" reports a mismatch rather than the
        // length rule, while an empty pair passes here and fails at the next check.
        if (NewPin != ConfirmNewPin)
        {
            ErrorMessage = "Your new PINs do not match.";
            return;
        }

        // Length counts characters and must be the login keypad's four: "1234" passes, "123" and
        // "12345" fail. Four spaces fail through IsNullOrWhiteSpace. OtpCode is sent without any
        // check here.
        if (string.IsNullOrWhiteSpace(NewPin) || NewPin.Length != 4)
        {
            ErrorMessage = "Your PIN must be 4 digits.";
            return;
        }

        IsBusy = true;
        ErrorMessage = string.Empty;
        // Clearing SuccessMessage as well keeps a message from an earlier attempt from remaining
        // on screen.
        SuccessMessage = string.Empty;

        try
        {
            var companyId   = await _secureStorage.GetCompanyIdAsync();
            var phoneNumber = await _secureStorage.GetPhoneNumberAsync();

            // Both values come from storage, not from the step 1 view model.
            if (string.IsNullOrEmpty(companyId) || string.IsNullOrEmpty(phoneNumber))
            {
                ErrorMessage = "Sacco not selected. Please restart the app.";
                IsBusy = false;
                return;
            }

            // Matches React handleResetComplete() - POST /auth/member/pin-reset/complete
            var request = new PinResetCompleteRequest
            {
                PhoneNumber = phoneNumber,
                Otp         = OtpCode,
                NewPin      = NewPin,
                CompanyId   = companyId
            };

            var response = await _apiClient.PostAsync("auth/member/pin-reset/complete", request, requiresAuth: false);

            if (!response.IsSuccessStatusCode)
            {
                var err = await response.ReadJsonAsync<ApiResponse>();
                // The OTP and PIN fields keep their text after a rejection, so the user can
                // correct only the wrong one.
                ErrorMessage = err?.Message ?? "PIN reset failed. Please check your OTP and try again.";
                IsBusy = false;
                return;
            }

            // IsBusy is still true here and through the two-second wait, so running the command
            // again before navigation returns at once; the absolute //CompanyProfile route then
            // replaces both reset pages.
            SuccessMessage = "Your PIN has been reset! You can now log in.";

            // After short delay, go to login
            await Task.Delay(2000);

            // Go back to CompanyProfile (the landing page)
            await Shell.Current.GoToAsync("//CompanyProfile");
        }
        catch (Exception ex)
        {
            // Storage, network and navigation exceptions land here; if only the final navigation
            // throws, the success message set above stays visible alongside this error.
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
