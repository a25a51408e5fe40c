/*
 * Completes member activation: the member number arrives from the first step through the memberNo
 * query value, and the user types the OTP and the new PIN twice. The activate command checks the
 * two PINs locally before setting the busy state or calling the network. It then posts member
 * number, OTP, new PIN and the stored company ID to the unauthenticated onboarding complete
 * endpoint. A success shows a confirmation for two seconds and then goes to the company profile
 * route, while a failure stays on the page with a message. ErrorMessage and SuccessMessage each
 * raise a change for their Has flag so bound labels appear and hide.
 */
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using SaccoMobileApp.Helpers;
using SaccoMobileApp.Models;
using SaccoMobileApp.Services;

namespace SaccoMobileApp.ViewModels.Login
{
    /// <summary>
    /// Shell sets MemberNo from the memberNo value in the route query that the first activation
    /// step builds when it navigates here.
    /// </summary>
    [QueryProperty(nameof(MemberNo), "memberNo")]
    public class ActivateStep2ViewModel : INotifyPropertyChanged
    {
        private readonly ApiClient _apiClient;
        private readonly SecureStorageService _secureStorage;

        public event PropertyChangedEventHandler? PropertyChanged;

        private string _memberNo = string.Empty;
        private string _otpCode = string.Empty;
        private string _newPin = string.Empty;
        private string _confirmNewPin = string.Empty;
        private string _errorMessage = string.Empty;
        private string _successMessage = string.Empty;
        private bool _isBusy;

        public ActivateStep2ViewModel(ApiClient apiClient, SecureStorageService secureStorage)
        {
            _apiClient = apiClient;
            _secureStorage = secureStorage;

            ActivateCommand = new Command(async () => await DoActivationAsync(), () => !IsBusy);
        }

        public string MemberNo
        {
            get => _memberNo;
            set { _memberNo = value; OnPropertyChanged(); }
        }

        public string OtpCode
        {
            get => _otpCode;
            set { _otpCode = value; OnPropertyChanged(); }
        }

        public string NewPin
        {
            get => _newPin;
            set { _newPin = value; OnPropertyChanged(); }
        }

        public string ConfirmNewPin
        {
            get => _confirmNewPin;
            set { _confirmNewPin = value; OnPropertyChanged(); }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set { _errorMessage = value; OnPropertyChanged(); OnPropertyChanged(nameof(HasError)); }
        }

        public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

        public string SuccessMessage
        {
            get => _successMessage;
            set { _successMessage = value; OnPropertyChanged(); OnPropertyChanged(nameof(HasSuccess)); }
        }

        public bool HasSuccess => !string.IsNullOrWhiteSpace(SuccessMessage);

        public bool IsBusy
        {
            get => _isBusy;
            set { _isBusy = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsNotBusy)); }
        }

        public bool IsNotBusy => !IsBusy;

        public ICommand ActivateCommand { get; }

        private async Task DoActivationAsync()
        {
            // Returns while a request or the post-success pause is running, since IsBusy stays
            // true through both.
            if (IsBusy) return;

            // The match is tested before the length, so NewPin "12" with confirmation "123"
            // reports the mismatch, while "12" typed twice reaches the length check. Both early
            // returns leave IsBusy untouched because it has not been set yet.
            if (NewPin != ConfirmNewPin)
            {
                ErrorMessage = "Your new PINs do not match.";
                return;
            }
            // Exactly four, as the login keypad takes: "123" and "123456" fail, "1234" passes.
            if (string.IsNullOrWhiteSpace(NewPin) || NewPin.Length != 4)
            {
                ErrorMessage = "Your PIN must be 4 digits.";
                return;
            }

            IsBusy = true;
            ErrorMessage = string.Empty;
            // Both messages are cleared so that neither an old error nor an earlier success text
            // shows beside the new result.
            SuccessMessage = string.Empty;

            try
            {
                var companyId = await _secureStorage.GetCompanyIdAsync();
                if (string.IsNullOrEmpty(companyId))
                {
                    ErrorMessage = "Sacco not selected. Please restart the app.";
                    IsBusy = false;
                    return;
                }

                var request = new CompleteActivationRequest
                {
                    MemberNo = MemberNo,
                    Otp = OtpCode,
                    NewPin = NewPin,
                    CompanyId = companyId
                };

                HttpResponseMessage response = await _apiClient.PostAsync(
                    "auth/onboarding/member/complete", request, requiresAuth: false);

                // A non-success status shows the server's message when the body gives one, and
                // otherwise the fixed OTP hint.
                if (!response.IsSuccessStatusCode)
                {
                    var errorData = await response.ReadJsonAsync<ApiResponse>();
                    ErrorMessage = errorData?.Message ?? "Activation failed. Please check your OTP and try again.";
                    IsBusy = false;
                    return;
                }

                SuccessMessage = "Account activated successfully! You can now log in.";

                // IsBusy stays true during this pause, so the success message shows for two
                // seconds and further taps return at the guard. After the pause the absolute "//"
                // route leaves the activation pages.
                await Task.Delay(2000);
                await Shell.Current.GoToAsync("//CompanyProfile");
            }
            catch (Exception ex)
            {
                ErrorMessage = "An error occurred: " + ex.Message;
            }
            finally
            {
                // Clears the busy state on every exit, including after navigation has already left
                // the page.
                IsBusy = false;
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
