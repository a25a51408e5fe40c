/*
 * Drives member sign-in with a phone number and a four-digit PIN entered on an on-screen keypad.
 * The keypad commands only change Pin, and the Pin setter does the rest: it refreshes the four
 * masked dot properties, re-evaluates the keypad commands' can-execute, and starts the login when
 * the fourth digit lands. Login posts phone, PIN and the stored company ID to the unauthenticated
 * login initiate endpoint. On success it saves company ID and phone to secure storage and opens
 * the otp page; on failure it shows a message and empties the PIN.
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
    /// Shell assigns PhoneNumber from the phone value in the route query used to open this page.
    /// </summary>
    [QueryProperty(nameof(PhoneNumber), "phone")]
    public class MemberLoginViewModel : INotifyPropertyChanged
    {
        private readonly ApiClient _apiClient;
        private readonly SecureStorageService _secureStorage;

        public event PropertyChangedEventHandler? PropertyChanged;

        public BrandService BrandService { get; }

        // Phone + error state
        private string _phoneNumber = string.Empty;
        private string _pin = string.Empty;
        private string _errorMessage = string.Empty;
        private bool _isBusy;

        public MemberLoginViewModel(ApiClient apiClient, SecureStorageService secureStorage, BrandService brandService)
        {
            _apiClient = apiClient;
            _secureStorage = secureStorage;
            BrandService = brandService;

            SubmitPinCommand = new Command(async () => await DoLoginAsync(), () => !IsBusy);
            // Each keypad command's can-execute reads Pin.Length, which is why the Pin setter
            // calls ChangeCanExecute on all three; the digit argument reaches the predicate but is
            // not used there.
            AppendPinCommand = new Command<string>(OnAppendPin, (string digit) => Pin.Length < PinMaxLength && !IsBusy);
            DeletePinCommand = new Command(OnDeletePin, () => Pin.Length > 0 && !IsBusy);
            ClearPinCommand = new Command(OnClearPin, () => Pin.Length > 0 && !IsBusy);
            GoToActivateCommand = new Command(async () => await Shell.Current.GoToAsync("activatestep1"), () => !IsBusy);
            GoToPinResetCommand = new Command(async () => await Shell.Current.GoToAsync("pinresetstep1"), () => !IsBusy);
        }

        // Properties
        public string PhoneNumber
        {
            get => _phoneNumber;
            set { _phoneNumber = value; OnPropertyChanged(); }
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

        public ICommand GoToActivateCommand { get; }
        public ICommand GoToPinResetCommand { get; }

        public ICommand SubmitPinCommand { get; }
        public ICommand AppendPinCommand { get; }
        public ICommand DeletePinCommand { get; }
        public ICommand ClearPinCommand { get; }

        // PIN display properties
        private string _pin1;
        public string Pin1
        {
            get => _pin1;
            set
            {
                _pin1 = value;
                OnPropertyChanged();
            }
        }

        private string _pin2;
        public string Pin2
        {
            get => _pin2;
            set
            {
                _pin2 = value;
                OnPropertyChanged();
            }
        }

        private string _pin3;
        public string Pin3
        {
            get => _pin3;
            set
            {
                _pin3 = value;
                OnPropertyChanged();
            }
        }

        private string _pin4;
        public string Pin4
        {
            get => _pin4;
            set
            {
                _pin4 = value;
                OnPropertyChanged();
            }
        }

        public string Pin
        {
            get => _pin;
            set
            {
                // Skipping an equal value stops a repeated assignment, such as clearing a PIN that
                // is already empty, from raising events or submitting again.
                if (_pin == value)
                    return;

                _pin = value;
                OnPropertyChanged();

                // Update masked display after PIN changes
                UpdatePinDisplay();

                // Update command can-execute states
                (AppendPinCommand as Command)?.ChangeCanExecute();
                (DeletePinCommand as Command)?.ChangeCanExecute();
                (ClearPinCommand as Command)?.ChangeCanExecute();

                // Auto-submit if 4 digits entered
                if (!string.IsNullOrEmpty(_pin) && _pin.Length == PinMaxLength)
                {
                    // Tapping 1, 2, 3 and 4 makes Pin "1234" with length 4, so the login starts
                    // from inside this setter. After a rejected login, DoLoginAsync sets Pin back
                    // to empty, which comes through here with length 0 and does not resubmit.
                    SubmitPinCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Shared by the append guard and the auto-submit check, while the display always has
        /// exactly four dots.
        /// </summary>
        private const int PinMaxLength = 4;

        // Load brand if landing directly on member login
        public Task LoadBrandIfNeeded() => BrandService.LoadBrandIfNeededAsync();

        // --- Handlers ---

        private void OnAppendPin(string digit)
        {
            if (Pin.Length < PinMaxLength)
            {
                Pin += digit;
            }
        }

        private void OnDeletePin()
        {
            if (Pin.Length > 0)
            {
                // Drops the last digit, so "123" becomes "12"; an empty PIN never gets here
                // because of the guard and the command's can-execute.
                Pin = Pin.Substring(0, Pin.Length - 1);
            }
        }

        private void OnClearPin()
        {
            Pin = string.Empty;
        }

        // Update the individual dot fills based on actual PIN length
        private void UpdatePinDisplay()
        {
            // For Pin "12", Pin1 and Pin2 get a dot and Pin3 and Pin4 become empty.
            Pin1 = Pin.Length > 0 ? "●" : "";
            Pin2 = Pin.Length > 1 ? "●" : "";
            Pin3 = Pin.Length > 2 ? "●" : "";
            Pin4 = Pin.Length > 3 ? "●" : "";
        }

        private async Task DoLoginAsync()
        {
            // Turns away a second start from the submit command or from the fourth-digit
            // auto-submit while a login is running.
            if (IsBusy) return;

            IsBusy = true;
            ErrorMessage = string.Empty;

            try
            {
                var companyId = await _secureStorage.GetCompanyIdAsync();
                if (string.IsNullOrEmpty(companyId))
                {
                    ErrorMessage = "Sacco not selected. Please restart the app.";
                    IsBusy = false;
                    return;
                }

                var request = new MemberLoginRequest
                {
                    PhoneNumber = PhoneNumber,
                    Pin = Pin,
                    CompanyId = companyId
                };

                HttpResponseMessage response = await _apiClient.PostAsync(
                    "auth/login/member/initiate", request, requiresAuth: false);

                if (!response.IsSuccessStatusCode)
                {
                    var apiError = await response.ReadJsonAsync<ApiResponse>();
                    // Without a server message the text names the status, for example "Login
                    // failed: API returned Unauthorized" for a 401. IsBusy is cleared before Pin
                    // is emptied, so the keypad commands re-evaluate as not busy.
                    ErrorMessage = apiError?.Message ?? $"Login failed: API returned {response.StatusCode}";
                    IsBusy = false;
                    Pin = string.Empty;
                    return;
                }

                // A success status is not enough: the body must also parse and report Success, or
                // the message is shown and the PIN cleared.
                var apiResponse = await response.ReadJsonAsync<ApiResponse>();
                if (apiResponse == null || !apiResponse.Success)
                {
                    ErrorMessage = apiResponse?.Message ?? "Login failed.";
                    IsBusy = false;
                    Pin = string.Empty;
                    return;
                }

                // The company ID and phone are stored only after the server accepts the PIN, and
                // then the relative otp route is pushed.
                await _secureStorage.SaveCompanyIdAsync(companyId);
                await _secureStorage.SavePhoneNumberAsync(PhoneNumber);
                await Shell.Current.GoToAsync("otp");
            }
            catch (Exception ex)
            {
                ErrorMessage = "An error occurred: " + ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
