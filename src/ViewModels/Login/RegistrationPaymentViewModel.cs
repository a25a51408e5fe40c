/*
 * Receives an application id and phone number as Shell query parameters and starts payment of a
 * fixed fee for that application. PayFeeAsync checks that the id parses as a Guid and rewrites the
 * phone into twelve-digit form. It then posts a payment request with no bearer token and reports
 * the outcome through SetError or SetSuccess. Response bodies are read as text first, so an error
 * body that is not JSON can still be shown. GoToLoginAsync navigates to the CompanyProfile route.
 */
using System.Windows.Input;
using SaccoMobileApp.Models;
using SaccoMobileApp.Helpers;
using SaccoMobileApp.Services;
using System.Text.Json;

namespace SaccoMobileApp.ViewModels.Login;

/// <summary>
/// The id arrives as a string and is parsed only in PayFeeAsync, so a malformed value becomes an
/// error message rather than a navigation failure.
/// </summary>
[QueryProperty(nameof(ApplicationIdString), "ApplicationId")]
[QueryProperty(nameof(PhoneNumber), "PhoneNumber")]
public class RegistrationPaymentViewModel : BaseViewModel
{
    private readonly ApiClient _apiClient;
    private readonly SecureStorageService _secureStorage;

    public string ApplicationIdString { get; set; } = string.Empty;

    private string _phoneNumber = string.Empty;
    public string PhoneNumber { get => _phoneNumber; set => SetProperty(ref _phoneNumber, value); }

    /// <summary>
    /// Only this initializer sets the fee; with N2 it displays as "1,000.00 KES", with separators
    /// taken from the current culture.
    /// </summary>
    private decimal _paymentAmount = 1000.00m;

    public string PaymentAmountDisplay => $"{_paymentAmount:N2} KES";

    public ICommand PayRegistrationFeeCommand { get; }
    public ICommand GoToLoginCommand { get; }


    public RegistrationPaymentViewModel(ApiClient apiClient, SecureStorageService secureStorage)
    {
        _apiClient = apiClient;
        _secureStorage = secureStorage;
        PayRegistrationFeeCommand = new Command(async () => await PayFeeAsync(), () => !IsBusy);
        GoToLoginCommand = new Command(async () => await GoToLoginAsync(), () => !IsBusy);
    }

    private async Task PayFeeAsync()
    {

        // Busy is set before validation, so each early return must clear it itself, because the
        // finally block covers only the try below.
        SetBusy(true);

        if (!Guid.TryParse(ApplicationIdString, out var applicationId))
        {
            SetError("Invalid Application ID. Please contact support.");
            SetBusy(false);
            return;
        }

        var normalizedPhone = NormalizeKenyanPhone(PhoneNumber);
        if (string.IsNullOrEmpty(normalizedPhone))
        {
            SetError("Invalid phone number.");
            SetBusy(false);
            return;
        }

        try
        {
            var request = new StkPushRequestDto
            {
                Amount = _paymentAmount,
                PhoneNumber = normalizedPhone,
                Purpose = "REG_FEE",
                ApplicationId = applicationId,
                MemberNo = null // indicate registration fee
            };

            // Public endpoint
            var response = await _apiClient.PostAsync("payments/mpesa/register", request, requiresAuth: false);

            // The body is read once as a string so that both the error branch and the success
            // branch can deserialize from it.
            string content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                try
                {
                    // Case-insensitive matching lets camelCase JSON keys bind to the PascalCase
                    // model properties.
                    var errorResult = System.Text.Json.JsonSerializer.Deserialize<ApiResponse>(
                        content,
                        new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                    SetError(errorResult?.Message ?? $"API Error: {response.StatusCode}");
                }
                catch
                {
                    // When the error body is not valid JSON for ApiResponse, the raw text is shown
                    // alongside the status.
                    SetError($"API Error: {response.StatusCode}. Response: {content}");
                }
                return;
            }

            var result = System.Text.Json.JsonSerializer.Deserialize<ApiResponse<StkPushInitResultDto>>(
                content,
                new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            if (result?.Success == true)
            {
                // A server message is preferred, and the built-in text is used only when the
                // message is null.
                SetSuccess(result.Message ?? "STK Push sent! Please enter your PIN. You can now log in once approved.");
            }
            else
            {
                SetError(result?.Message ?? "Payment initiation failed.");
            }
        }
        catch (Exception ex)
        {
            SetError("An unexpected error occurred: " + ex.Message);
        }
        finally
        {
            SetBusy(false);
        }
    }

    public async Task GoToLoginAsync()
    {
        await Shell.Current.GoToAsync("//CompanyProfile");
    }

    private static string NormalizeKenyanPhone(string raw)
    {
        // An empty result is the caller's signal for an invalid number.
        if (string.IsNullOrWhiteSpace(raw)) return string.Empty;

        // Every non-digit is stripped first, so "+254 712 345 678" becomes "254712345678" and
        // passes the twelve-digit check.
        var d = new string(raw.Where(char.IsDigit).ToArray());

        // already in 2547xxxxxxxx or 2541xxxxxxxx format
        if (d.StartsWith("2547") && d.Length == 12) return d;
        if (d.StartsWith("2541") && d.Length == 12) return d;

        // local format: 07xxxxxxxx or 01xxxxxxxx
        if ((d.StartsWith("07") || d.StartsWith("01")) && d.Length == 10)
            return "254" + d[1..];

        return string.Empty;
    }
}
