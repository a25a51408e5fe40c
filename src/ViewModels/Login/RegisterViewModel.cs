/*
 * Collects a new member's details, posts them to the member registration endpoint and, on success,
 * navigates to the payment page with the returned application id and phone number. The four
 * required text properties refresh the submit command's CanExecute whenever they change. The
 * button therefore enables only when first name, last name, id number and phone are all non-blank
 * and no submission is running. Submission needs a company id already saved in secure storage.
 * After navigation the form is reset to its defaults.
 */
using SaccoMobileApp.Models;
using SaccoMobileApp.Helpers;
using SaccoMobileApp.Services;
using System.Text.Json;
using System.Windows.Input;
using Microsoft.Maui.Networking;
using System.Net;

namespace SaccoMobileApp.ViewModels.Login;

public class RegisterViewModel : BaseViewModel
{
    private readonly ApiClient _apiClient;
    private readonly SecureStorageService _secureStorage;

    private string _firstName = string.Empty;
    /// <summary>
    /// The cast is needed because the property is typed ICommand, which has no ChangeCanExecute;
    /// Email, DateOfBirth and SelectedGender skip this refresh because CanSubmit does not read
    /// them.
    /// </summary>
    public string FirstName { get => _firstName; set { if (SetProperty(ref _firstName, value)) (SubmitRegistrationCommand as Command)?.ChangeCanExecute(); } }

    private string _lastName = string.Empty;
    public string LastName { get => _lastName; set { if (SetProperty(ref _lastName, value)) (SubmitRegistrationCommand as Command)?.ChangeCanExecute(); } }

    private string _idNo = string.Empty;
    public string IdNo { get => _idNo; set { if (SetProperty(ref _idNo, value)) (SubmitRegistrationCommand as Command)?.ChangeCanExecute(); } }

    private string _phoneNumber = string.Empty;
    public string PhoneNumber { get => _phoneNumber; set { if (SetProperty(ref _phoneNumber, value)) (SubmitRegistrationCommand as Command)?.ChangeCanExecute(); } }

    private string _email = string.Empty;
    public string Email { get => _email; set => SetProperty(ref _email, value); }

    private DateTime _dateOfBirth;
    public DateTime DateOfBirth { get => _dateOfBirth; set => SetProperty(ref _dateOfBirth, value); }

    public List<string> Genders { get; }

    private string _selectedGender;
    public string SelectedGender { get => _selectedGender; set => SetProperty(ref _selectedGender, value); }

    public ICommand SubmitRegistrationCommand { get; }

    public RegisterViewModel(ApiClient apiClient, SecureStorageService secureStorage)
    {
        _apiClient = apiClient;
        _secureStorage = secureStorage;
        SubmitRegistrationCommand = new Command(async () => await SubmitRegistrationAsync(), CanSubmit);

        Genders = new List<string> { "Male", "Female", "Other" };
        // The picker starts eighteen years before today, and a successful submit restores this
        // same default.
        DateOfBirth = DateTime.Today.AddYears(-18);
    }

    private bool CanSubmit() =>
        !IsBusy && !string.IsNullOrWhiteSpace(FirstName) && !string.IsNullOrWhiteSpace(LastName) &&
        !string.IsNullOrWhiteSpace(IdNo) && !string.IsNullOrWhiteSpace(PhoneNumber);

    private async Task SubmitRegistrationAsync()
    {
        // The guard is checked again because ICommand.Execute can be called without CanExecute
        // being consulted first.
        if (!CanSubmit()) return;

        SetBusy(true);

        try
        {
            // The same stored id is sent in the body here and also added as the X-Company-ID
            // header by ApiClient.
            var companyId = await _secureStorage.GetCompanyIdAsync();
            if (string.IsNullOrEmpty(companyId))
            {
                SetError("Sacco information is missing. Please restart the app.");
                return;
            }

            var request = new MemberRegistrationRequest
            {
                FirstName = FirstName,
                LastName = LastName,
                IdNo = IdNo,
                PhoneNumber = PhoneNumber,
                Email = Email,
                CompanyId = companyId,
                DateOfBirth = DateOfBirth,
                Gender = SelectedGender,
            };

            // No bearer token is attached, but ApiClient still adds the stored company header.
            var response = await _apiClient.PostAsync("Auth/register/member", request, requiresAuth: false);

            if (!response.IsSuccessStatusCode)
            {
                // If the error body has no message or cannot be read as ApiResponse, the status
                // name is shown instead, for example "Error: BadRequest".
                var errBody = await response.ReadJsonAsync<ApiResponse>();
                SetError(errBody?.Message ?? $"Error: {response.StatusCode}");
                return;
            }

            var result = await response.ReadJsonAsync<ApiResponse<SelfRegistrationResponse>>();

            if (result?.Success == true && result.Data != null)
            {
                var appId = result.Data.ApplicationId.ToString();
                // The phone is encoded because it goes into a query string, where a leading '+'
                // would otherwise be read as a space.
                var encodedPhone = WebUtility.UrlEncode(PhoneNumber);

                await Shell.Current.GoToAsync(
                    $"//{nameof(Views.Login.RegistrationPaymentPage)}?ApplicationId={appId}&PhoneNumber={encodedPhone}");

                // The chained assignment runs right to left; each setter raises its change
                // notification, and the four required ones also refresh the command so the button
                // disables.
                PhoneNumber = Email = FirstName = LastName = IdNo = string.Empty;
                SelectedGender = null;
                DateOfBirth = DateTime.Today.AddYears(-18);
            }
            else
            {
                SetError(result?.Message ?? "Registration failed.");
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
}
