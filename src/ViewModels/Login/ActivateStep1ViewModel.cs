/*
 * Runs the first activation step, where the member enters a member number and an ID number. The
 * verify command posts both, with the stored company ID, to the unauthenticated onboarding
 * initiate endpoint. Setting ErrorMessage raises a change for HasError, and setting IsBusy raises
 * one for IsNotBusy, so bound labels and indicators follow. On a success status it navigates to
 * activatestep2 and passes the member number as the memberNo query value. On any failure it stays
 * on the page and shows a message.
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
    public class ActivateStep1ViewModel : INotifyPropertyChanged
    {
        private readonly ApiClient _apiClient;
        private readonly SecureStorageService _secureStorage;

        public event PropertyChangedEventHandler? PropertyChanged;

        private string _memberNo = string.Empty;
        private string _idNo = string.Empty;
        private string _errorMessage = string.Empty;
        private bool _isBusy;

        public ActivateStep1ViewModel(ApiClient apiClient, SecureStorageService secureStorage)
        {
            _apiClient = apiClient;
            _secureStorage = secureStorage;

            // The command runs DoVerificationAsync and its can-execute reads IsBusy, but the guard
            // at the top of that method is what turns away a second tap while a request is
            // running.
            VerifyCommand = new Command(async () => await DoVerificationAsync(), () => !IsBusy);
        }

        public string MemberNo
        {
            get => _memberNo;
            set { _memberNo = value; OnPropertyChanged(); }
        }

        public string IdNo
        {
            get => _idNo;
            set { _idNo = value; OnPropertyChanged(); }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set { _errorMessage = value; OnPropertyChanged(); OnPropertyChanged(nameof(HasError)); }
        }

        public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

        public bool IsBusy
        {
            get => _isBusy;
            set { _isBusy = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsNotBusy)); }
        }

        public bool IsNotBusy => !IsBusy;

        public ICommand VerifyCommand { get; }

        private async Task DoVerificationAsync()
        {
            if (IsBusy) return;
            IsBusy = true;
            ErrorMessage = string.Empty;

            try
            {
                // A company ID must already be in secure storage; without one no request is sent
                // and the user is asked to restart.
                var companyId = await _secureStorage.GetCompanyIdAsync();
                if (string.IsNullOrEmpty(companyId))
                {
                    ErrorMessage = "Sacco not selected. Please restart the app.";
                    IsBusy = false;
                    return;
                }

                var request = new MemberActivationRequest
                {
                    MemberNo = MemberNo,
                    IdNo = IdNo,
                    CompanyId = companyId
                };

                HttpResponseMessage response = await _apiClient.PostAsync(
                    "auth/onboarding/member/initiate", request, requiresAuth: false);

                // For a non-success status the body is read as ApiResponse, and the fixed Member
                // No and ID No hint is shown when that gives no object or no message.
                if (!response.IsSuccessStatusCode)
                {
                    var errorData = await response.ReadJsonAsync<ApiResponse>();
                    ErrorMessage = errorData?.Message ?? "Verification failed. Check your Member No and ID No.";
                    IsBusy = false;
                    return;
                }

                await Shell.Current.GoToAsync($"activatestep2?memberNo={MemberNo}");
            }
            catch (Exception ex)
            {
                // Exceptions from storage, the request, reading the body or navigation all end
                // here and show their message after a fixed prefix.
                ErrorMessage = "An error occurred: " + ex.Message;
            }
            finally
            {
                // Runs on every exit, including the early returns, so the page does not stay busy.
                IsBusy = false;
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
