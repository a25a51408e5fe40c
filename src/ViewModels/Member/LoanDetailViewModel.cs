/*
 * Drives a member's loan detail screen: it loads one loan's full statement from the API into
 * bindable properties and three observable collections, lets the member vet and queue new
 * guarantors, and starts an M-Pesa STK push repayment. Shell navigation supplies the loan id and
 * top-up flag through query properties, InitializePaymentDetailsAsync pulls the stored phone and
 * member number, and LoadLoanDetails fetches the statement. Most commands are enabled according to
 * shared state (IsBusy, the guarantor check flag, the payment fields, repayment availability), so
 * the setters of those properties and the SetBusy override call ChangeCanExecute to refresh the
 * buttons. Guarantor entry runs in order: check eligibility, add to the local list, then submit
 * the list, after which the statement is reloaded.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using SaccoMobileApp.Helpers;
using SaccoMobileApp.Models;
using SaccoMobileApp.Services;
using SaccoMobileApp.Views.Member;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SaccoMobileApp.ViewModels.Member
{
    /// <summary>
    /// Shell fills these from the navigation query: "loanId" sets LoanId, "focus" sets FocusSection
    /// and "IsTopUpEligible" sets IsTopUpEligible. LoanId must be set before LoadLoanDetails runs,
    /// because it goes into the statement, guarantor and payment requests.
    /// </summary>
    [QueryProperty(nameof(LoanId), "loanId")]
    [QueryProperty(nameof(FocusSection), "focus")]
    [QueryProperty(nameof(IsTopUpEligible), "IsTopUpEligible")]
    public class LoanDetailViewModel : BaseViewModel, INotifyPropertyChanged
    {
        private readonly ApiClient _apiClient;
        private readonly SecureStorageService _secureStorage;

        /// <summary>
        /// Part of PayLoanCommand's predicate; the setter refreshes that command so the pay button
        /// follows the result of the last LoadLoanDetails.
        /// </summary>
        public bool IsRepaymentAvailable
        {
            get => _isRepaymentAvailable;
            set
            {
                if (SetProperty(ref _isRepaymentAvailable, value))
                {
                    (PayLoanCommand as Command)?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Set true by LoadLoanDetails only when the statement has at least one transaction line;
        /// reset to false at the start of every load.
        /// </summary>
        public bool HasLoanStatementData
        {
            get => _hasLoanStatementData;
            set => SetProperty(ref _hasLoanStatementData, value);
        }

        public bool IsGuarantorAdditionAllowed
        {
            get => _isGuarantorAdditionAllowed;
            set => SetProperty(ref _isGuarantorAdditionAllowed, value);
        }

        /// <summary>
        /// Empty while guarantors may be added, otherwise a sentence naming the current loan
        /// status, built in LoadLoanDetails.
        /// </summary>
        public string GuarantorRestrictionMessage
        {
            get => _guarantorRestrictionMessage;
            set => SetProperty(ref _guarantorRestrictionMessage, value);
        }

        private string _loanTypeName = "Loan Details";
        private int _loanId;
        private decimal? _loanAmount;
        private string _loanStatus;
        private string _focusSection;
        private bool _isTopUpEligible;
        /// <summary>
        /// Copied from the last statement summary and read only by GoToTopUpAsync, which passes it
        /// to the top-up page.
        /// </summary>
        private decimal _currentBalance;
        /// <summary>
        /// Falls back to the loan type name when the summary has no product code.
        /// </summary>
        private string _loanProductCode;
        private bool _isRepaymentAvailable;
        private bool _hasLoanStatementData;
        private bool _isGuarantorAdditionAllowed;
        private string _guarantorRestrictionMessage = string.Empty;
        // --- GUARANTOR PROPERTIES ---
        private string _newGuarantorPhone = string.Empty;
        private decimal _newGuarantorAmount;
        private bool _isGuarantorCheckDone;
        private string _checkGuarantorSuccessMessage = string.Empty;
        private string _checkedGuarantorName; // Store results from check
        private string _checkedGuarantorMemberNo; // Store results from check
        private decimal _maxGuarantorshipAmount; // Store results from check

        // --- PAYMENT PROPERTIES ---
        private decimal _paymentAmount;
        private string _paymentPhoneNumber = string.Empty;
        /// <summary>
        /// Filled by InitializePaymentDetailsAsync and sent as MemberNo in the STK push request; it
        /// stays empty if that method was not called first.
        /// </summary>
        private string _loggedInMemberNo = string.Empty;
        private string _paymentSuccessMessage = string.Empty;
        private string _paymentErrorMessage = string.Empty;
        private bool _hasNewGuarantors;

        /// <summary>
        /// These collections are get-only and are cleared and refilled in place, so bound views
        /// keep the same instances across reloads.
        /// </summary>
        public ObservableCollection<LoanStatementGuarantorDto> ExistingGuarantors { get; } =
            new ObservableCollection<LoanStatementGuarantorDto>();
        /// <summary>
        /// Guarantors queued locally by AddGuarantorToList; nothing reaches the server until
        /// SubmitGuarantorsAsync posts the whole list.
        /// </summary>
        public ObservableCollection<GuarantorEntryDto> NewGuarantors { get; } =
            new ObservableCollection<GuarantorEntryDto>();
        public ObservableCollection<LoanStatementLineDto> LoanStatementLines { get; } =
            new ObservableCollection<LoanStatementLineDto>();

        /// <summary>
        /// Each command's second lambda is its CanExecute predicate. The UI re-reads a predicate
        /// only when ChangeCanExecute is raised, which is why every property those predicates read
        /// calls it on change.
        /// </summary>
        public LoanDetailViewModel(ApiClient apiClient, SecureStorageService secureStorage)
        {
            _apiClient = apiClient;
            _secureStorage = secureStorage;

            CheckGuarantorCommand = new Command(async () => { await CheckGuarantorEligibility(); }, () => !IsBusy && !string.IsNullOrWhiteSpace(NewGuarantorPhone));
            PickContactCommand = new Command(async () => { await PickContact(); });
            // Enabled only after a successful eligibility check and with a positive amount;
            // AddGuarantorToList still repeats its own checks.
            AddGuarantorToListCommand = new Command(AddGuarantorToList, () => IsGuarantorCheckDone && NewGuarantorAmount > 0);
            SubmitGuarantorsCommand = new Command(async () => { await SubmitGuarantorsAsync(); }, () => HasNewGuarantors && !IsBusy);
            // The same conditions are repeated in CanSubmitPayment, which PayLoanAsync checks
            // again; the two must stay in step.
            PayLoanCommand = new Command(async () => { await PayLoanAsync(); }, () => PaymentAmount > 0 && !string.IsNullOrWhiteSpace(PaymentPhoneNumber) && !IsBusy && IsRepaymentAvailable);
            GoToTopUpCommand = new Command(async () => { await GoToTopUpAsync(); }, () => IsTopUpEligible && !IsBusy);
        }

        // --- PUBLIC PROPERTIES ---
        public ICommand CheckGuarantorCommand { get; }
        public ICommand PickContactCommand { get; }
        public ICommand AddGuarantorToListCommand { get; }
        public ICommand SubmitGuarantorsCommand { get; }
        public ICommand PayLoanCommand { get; }
        public ICommand GoToTopUpCommand { get; }

        public int LoanId
        {
            get => _loanId;
            set => SetProperty(ref _loanId, value);
        }

        public string LoanTypeName
        {
            get => _loanTypeName;
            set => SetProperty(ref _loanTypeName, value);
        }

        public decimal? LoanAmount
        {
            get => _loanAmount;
            set => SetProperty(ref _loanAmount, value);
        }

        public string LoanStatus
        {
            get => _loanStatus;
            set => SetProperty(ref _loanStatus, value);
        }

        public string FocusSection
        {
            get => _focusSection;
            set => SetProperty(ref _focusSection, value);
        }

        public bool IsTopUpEligible
        {
            get => _isTopUpEligible;
            set
            {
                if (SetProperty(ref _isTopUpEligible, value))
                {
                    (GoToTopUpCommand as Command)?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Changing the phone invalidates any earlier check. The member number stored by that check
        /// is kept, but Add stays disabled until a new check succeeds.
        /// </summary>
        public string NewGuarantorPhone
        {
            get => _newGuarantorPhone;
            set
            {
                if (SetProperty(ref _newGuarantorPhone, value))
                {
                    IsGuarantorCheckDone = false; // Reset check if phone changes
                    CheckGuarantorSuccessMessage = string.Empty;
                    (CheckGuarantorCommand as Command)?.ChangeCanExecute();
                }
            }
        }

        public decimal NewGuarantorAmount
        {
            get => _newGuarantorAmount;
            set
            {
                if (SetProperty(ref _newGuarantorAmount, value))
                {
                    (AddGuarantorToListCommand as Command)?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// After the base class updates the busy state, the five commands with predicates are
        /// refreshed, so buttons disable while a request runs and re-enable when busy is released.
        /// </summary>
        public override void SetBusy(bool busy)
        {
            base.SetBusy(busy);
            (CheckGuarantorCommand as Command)?.ChangeCanExecute();
            (SubmitGuarantorsCommand as Command)?.ChangeCanExecute();
            (AddGuarantorToListCommand as Command)?.ChangeCanExecute();
            (PayLoanCommand as Command)?.ChangeCanExecute();
            (GoToTopUpCommand as Command)?.ChangeCanExecute();
        }

        public bool IsGuarantorCheckDone
        {
            get => _isGuarantorCheckDone;
            set
            {
                if (SetProperty(ref _isGuarantorCheckDone, value))
                {
                    // Re-evaluate the Add button
                    (AddGuarantorToListCommand as Command)?.ChangeCanExecute();
                }
            }
        }

        public string CheckGuarantorSuccessMessage
        {
            get => _checkGuarantorSuccessMessage;
            set => SetProperty(ref _checkGuarantorSuccessMessage, value);
        }

        /// <summary>
        /// Kept in step with NewGuarantors.Count by hand, in AddGuarantorToList and after a
        /// successful submit; it does not follow collection changes on its own.
        /// </summary>
        public bool HasNewGuarantors
        {
            get => _hasNewGuarantors;
            set
            {
                if (SetProperty(ref _hasNewGuarantors, value))
                {
                    (SubmitGuarantorsCommand as Command)?.ChangeCanExecute();
                }
            }
        }

        // --- PAYMENT PROPERTY ACCESSORS ---
        public decimal PaymentAmount
        {
            get => _paymentAmount;
            set
            {
                if (SetProperty(ref _paymentAmount, value))
                {
                    (PayLoanCommand as Command)?.ChangeCanExecute();
                }
            }
        }

        public string PaymentPhoneNumber
        {
            get => _paymentPhoneNumber;
            set
            {
                if (SetProperty(ref _paymentPhoneNumber, value))
                {
                    (PayLoanCommand as Command)?.ChangeCanExecute();
                }
            }
        }

        public string PaymentSuccessMessage
        {
            get => _paymentSuccessMessage;
            set => SetProperty(ref _paymentSuccessMessage, value);
        }

        public string PaymentErrorMessage
        {
            get => _paymentErrorMessage;
            set => SetProperty(ref _paymentErrorMessage, value);
        }

        /// <summary>
        /// Reads the saved phone into PaymentPhoneNumber as a default payer number and keeps the
        /// member number for the STK push; missing values become empty strings.
        /// </summary>
        public async Task InitializePaymentDetailsAsync()
        {
            var phone = await _secureStorage.GetPhoneNumberAsync();
            PaymentPhoneNumber = phone ?? string.Empty;
            var memberNo = await _secureStorage.GetMemberNoAsync();
            _loggedInMemberNo = memberNo ?? string.Empty;
        }

        public async Task LoadLoanDetails()
        {
            // A second load while busy returns silently; SubmitGuarantorsAsync releases busy
            // before reloading for this reason.
            if (IsBusy)
                return;

            SetBusy(true);
            // Reset before the request, so a failed load leaves repayment disabled and shows no
            // stale payment messages.
            IsRepaymentAvailable = false;
            HasLoanStatementData = false;
            ErrorMessage = string.Empty;
            PaymentSuccessMessage = string.Empty;
            PaymentErrorMessage = string.Empty;

            try
            {
                // Cleared inside the try before the request, so a failed load shows empty lists
                // rather than the previous loan's data.
                ExistingGuarantors.Clear();
                LoanStatementLines.Clear();

                var response = await _apiClient.GetAsync($"member-app/loans/{LoanId}/full-statement", requiresAuth: true);

                if (response.IsSuccessStatusCode)
                {
                    var apiResponse = await response.ReadJsonAsync<ApiResponse<LoanStatementDto>>();

                    if (apiResponse.Success && apiResponse.Data != null)
                    {
                        var statement = apiResponse.Data;

                        // When the summary is missing, the header fields, status and guarantor
                        // rule keep whatever values they had before.
                        if (statement.Summary != null)
                        {
                            var loan = statement.Summary;
                            LoanTypeName = loan.LoanType;
                            LoanAmount = loan.PrincipalAmount;
                            // A blank status is shown as "Disbursed", which also means guarantor
                            // addition is not allowed.
                            LoanStatus = string.IsNullOrWhiteSpace(loan.Status) ? "Disbursed" : loan.Status;
                            _currentBalance = loan.CurrentBalance;
                            _loanProductCode = string.IsNullOrWhiteSpace(loan.LoanProductCode)
                                ? loan.LoanType
                                : loan.LoanProductCode;
                            // Case-insensitive match, so "pendingguarantors" allows additions; a
                            // status of "Active" yields "Guarantors cannot be added because loan
                            // status is Active."
                            IsGuarantorAdditionAllowed = string.Equals(LoanStatus, "PendingGuarantors", StringComparison.OrdinalIgnoreCase);
                            GuarantorRestrictionMessage = IsGuarantorAdditionAllowed
                                ? string.Empty
                                : $"Guarantors cannot be added because loan status is {LoanStatus}.";
                        }

                        if (statement.Transactions != null && statement.Transactions.Any())
                        {
                            foreach (var line in statement.Transactions)
                            {
                                LoanStatementLines.Add(line);
                            }

                            HasLoanStatementData = true;
                        }

                        if (statement.Guarantors != null && statement.Guarantors.Any())
                        {
                            foreach (var guarantor in statement.Guarantors)
                            {
                                ExistingGuarantors.Add(guarantor);
                            }
                        }

                        // Repayment depends only on the summary balance, counted as 0 when the
                        // summary is missing. A balance of 1500 enables paying; 0 or less disables
                        // it and shows "No repayment required. Current status: ..." in
                        // PaymentSuccessMessage.
                        var balance = statement.Summary?.CurrentBalance ?? 0;
                        if (balance > 0)
                        {
                            IsRepaymentAvailable = true;
                            PaymentSuccessMessage = string.Empty;
                        }
                        else
                        {
                            IsRepaymentAvailable = false;
                            PaymentSuccessMessage = balance <= 0
                                ? $"No repayment required. Current status: {LoanStatus}."
                                : $"Repayment is not available because loan status is {LoanStatus}.";
                        }
                    }
                    else
                    {
                        // Reached when the HTTP call succeeded but the API reported failure or
                        // returned no data.
                        SetError(apiResponse.Message ?? "Failed to load loan details.");
                    }
                }
                else
                {
                    // On an HTTP error the body is read as a plain ApiResponse; without a message
                    // the text falls back to the status code name, for example "Error loading
                    // details: NotFound".
                    var error = await response.ReadJsonAsync<ApiResponse>();
                    SetError(error?.Message ?? $"Error loading details: {response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                SetError($"Error loading loan details: {ex.Message}");
            }
            finally
            {
                // Busy is released on every path, including exceptions, which re-enables the
                // commands.
                SetBusy(false);
                (PayLoanCommand as Command)?.ChangeCanExecute();
            }
        }

        // --- TOP UP METHOD ---
        private async Task GoToTopUpAsync()
        {
            // Nothing happens without a loan id. Balance and product code come from the last load,
            // so before any load they are 0 and null.
            if (LoanId == 0) return;
            try
            {
                await Shell.Current.GoToAsync($"{nameof(LoanTopUpPage)}?loanId={LoanId}&currentBalance={_currentBalance}&loanType={_loanProductCode}");
            }
            catch (Exception ex)
            {
                SetError($"Error navigating to top-up: {ex.Message}");
            }
        }

        /// <summary>
        /// Has no busy guard of its own and relies on CheckGuarantorCommand's predicate. The phone
        /// goes to the API exactly as held in NewGuarantorPhone, without normalisation.
        /// </summary>
        private async Task CheckGuarantorEligibility()
        {
            SetBusy(true);
            IsGuarantorCheckDone = false;
            CheckGuarantorSuccessMessage = string.Empty;

            var request = new CheckGuarantorRequestDto
            {
                LoanApplicationId = LoanId,
                PhoneNumber = NewGuarantorPhone
            };

            try
            {
                var endpoint = "member-app/loans/check-guarantor";
                var response = await _apiClient.PostAsync(endpoint, request, requiresAuth: true);

                if (response.IsSuccessStatusCode)
                {
                    var apiResponse = await response.ReadJsonAsync<ApiResponse<CheckGuarantorResponseDto>>();
                    var data = apiResponse.Data;

                    // Only an eligible result stores the member's identity and cap, for example
                    // "... is eligible to guarantee up to 50,000.00 KES."; an ineligible one
                    // leaves the check flag false, so Add stays disabled.
                    if (data != null && data.IsEligible)
                    {
                        _checkedGuarantorName = data.MemberName;
                        _checkedGuarantorMemberNo = data.MemberNo;
                        _maxGuarantorshipAmount = data.MaxGuarantorshipAmount;

                        CheckGuarantorSuccessMessage = $"{data.MemberName} ({data.MemberNo}) is eligible to guarantee up to {data.MaxGuarantorshipAmount:N2} KES.";
                        IsGuarantorCheckDone = true;
                    }
                    else
                    {
                        // Handle API-level eligibility failure message
                        SetError(data?.Message ?? "Eligibility check failed.");
                    }
                }
                else
                {
                    // The error body is read with the same typed shape, and the message inside
                    // Data is preferred over the top-level one.
                    var errorResponse = await response.ReadJsonAsync<ApiResponse<CheckGuarantorResponseDto>>();
                    SetError(errorResponse?.Data?.Message ?? errorResponse?.Message ?? "Eligibility check failed.");
                }
            }
            catch (Exception ex)
            {
                SetError("Error checking guarantor: " + ex.Message);
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>
        /// Runs the validations in order (positive amount, within the checked cap, a checked member
        /// present, not already a guarantor) and stops at the first one that fails, setting an
        /// error.
        /// </summary>
        private void AddGuarantorToList()
        {
            if (NewGuarantorAmount <= 0)
            {
                SetError("Please enter an amount greater than 0.");
                return;
            }
            // With a cap of 20000, an amount of 25000 is rejected and exactly 20000 is accepted.
            if (NewGuarantorAmount > _maxGuarantorshipAmount)
            {
                SetError($"Amount cannot exceed {_maxGuarantorshipAmount:N2} KES.");
                return;
            }
            if (string.IsNullOrEmpty(_checkedGuarantorMemberNo))
            {
                SetError("Please check eligibility first.");
                return;
            }

            // Check if already in the NEW list or already an EXISTING guarantor
            if (NewGuarantors.Any(g => g.GuarantorMemberNo == _checkedGuarantorMemberNo) ||
                ExistingGuarantors.Any(g => g.GuarantorId == _checkedGuarantorMemberNo))
            {
                // New entries are matched on GuarantorMemberNo, and existing guarantors on
                // GuarantorId against the checked member number.
                SetError("This member is already guaranteeing this loan or is in your new list.");
                return;
            }

            // Only the member number and amount are queued; the name and cap from the check are
            // not kept in the entry.
            NewGuarantors.Add(new GuarantorEntryDto
            {
                GuarantorMemberNo = _checkedGuarantorMemberNo,
                AmountGuaranteed = NewGuarantorAmount
            });

            // Reset form fields for next entry
            NewGuarantorPhone = string.Empty;
            NewGuarantorAmount = 0;
            IsGuarantorCheckDone = false;
            CheckGuarantorSuccessMessage = string.Empty;
            // Clearing the stored identity and cap means the next entry needs a fresh eligibility
            // check.
            _checkedGuarantorMemberNo = null;
            _checkedGuarantorName = null;
            _maxGuarantorshipAmount = 0;

            // Refreshes the submit button through the HasNewGuarantors setter.
            HasNewGuarantors = NewGuarantors.Count > 0;
        }

        /// <summary>
        /// Fills NewGuarantorPhone from a device contact after contacts permission is granted; the
        /// caller still has to run the eligibility check.
        /// </summary>
        private async Task PickContact()
        {
            try
            {
                var status = await CheckAndRequestContactPermission();
                if (status != PermissionStatus.Granted)
                {
                    SetError("Permission to read contacts was denied.");
                    return;
                }

                // A null contact means the picker was dismissed, which is not treated as an error.
                var contact = await Contacts.Default.PickContactAsync();
                if (contact == null)
                {
                    return; // User cancelled the picker
                }

                // Pick the first valid phone number from the contact
                var selectedPhone =
                    contact.Phones?
                    .Select(p => p?.PhoneNumber)
                    .Where(n => !string.IsNullOrWhiteSpace(n))
                    .Select(n => NormalizeKenyanPhone(n, false))
                    .FirstOrDefault(n => IsLikelyKenyanMobile(n));

                // Each number was first converted to the local 10-digit form, so "+254 712 345
                // 678" becomes "0712345678". Numbers that cannot be converted come back empty and
                // fail IsLikelyKenyanMobile, so this error means no number on the contact could be
                // converted.
                if (string.IsNullOrWhiteSpace(selectedPhone))
                {
                    SetError("Selected contact has no valid mobile number.");
                    return;
                }

                // Going through the property setter resets any earlier check and enables the check
                // command.
                NewGuarantorPhone = selectedPhone;
            }
            catch (System.Exception ex)
            {
                SetError("Failed to pick contact: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns at once if access is already granted. Otherwise it shows an explanation when the
        /// platform asks for one, then prompts the user and returns whatever status results.
        /// </summary>
        private async Task<PermissionStatus> CheckAndRequestContactPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.ContactsRead>();
            if (status == PermissionStatus.Granted)
            {
                return status;
            }

            if (Permissions.ShouldShowRationale<Permissions.ContactsRead>())
            {
                await Shell.Current.DisplayAlert("Permission Needed",
                    "We need permission to read your contacts to find guarantors.", "OK");
            }

            status = await Permissions.RequestAsync<Permissions.ContactsRead>();
            return status;
        }

        /// <summary>
        /// Accepts only the local 10-digit form starting 07 or 01, the form NormalizeKenyanPhone
        /// returns when toApiFormat is false.
        /// </summary>
        private bool IsLikelyKenyanMobile(string n)
        {
            if (string.IsNullOrWhiteSpace(n)) return false;
            return n.Length == 10 && (n.StartsWith("07") || n.StartsWith("01"));
        }

        /// <summary>
        /// Returns the 12-digit 254 form when toApiFormat is true, or the 10-digit local form
        /// otherwise, and an empty string for anything it cannot map.
        /// </summary>
        private string NormalizeKenyanPhone(string raw, bool toApiFormat = true)
        {
            if (string.IsNullOrWhiteSpace(raw)) return string.Empty;

            // Every non-digit is dropped, so spaces, dashes and a leading plus sign do not matter.
            var digits = new string(raw.Where(char.IsDigit).ToArray());
            // A country prefix is swapped for the leading zero: "254712345678" becomes
            // "0712345678".
            if (digits.StartsWith("254"))
            {
                digits = "0" + digits.Substring(3);
            }

            // A 9-digit number without its leading zero, such as "712345678", is given one; other
            // 9-digit numbers are left as they are and fail below.
            if (digits.Length == 9)
            {
                if (digits.StartsWith("7") || digits.StartsWith("1"))
                {
                    digits = "0" + digits;
                }
            }

            // "0712345678" yields "254712345678" in API form; any other length or prefix, for
            // example "0212345678", falls through to the empty result.
            if (digits.Length == 10 && (digits.StartsWith("07") || digits.StartsWith("01")))
            {
                return toApiFormat ? "254" + digits.Substring(1) : digits;
            }

            return string.Empty;
        }
        // Submit
        private async Task SubmitGuarantorsAsync()
        {
            // Posts every queued guarantor for this loan in one request. On success it clears the
            // queue and reloads the statement, so the accepted guarantors appear in
            // ExistingGuarantors.
            SetBusy(true);

            try
            {
                // The request gets its own List copy of the queue, taken before the request is
                // sent.
                var requestBody = new AddGuarantorsRequestDto
                {
                    Guarantors = new List<GuarantorEntryDto>(NewGuarantors)
                };

                var endpoint = $"member-app/loans/{LoanId}/guarantors";

                var response = await _apiClient.PostAsync(endpoint, requestBody, requiresAuth: true);

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.ReadJsonAsync<ApiResponse<LoanApplicationResponseDto>>();

                    // SetSuccess shows the server's message when one is present, otherwise a
                    // default text.
                    SetSuccess(result?.Message ?? "Guarantors submitted successfully.");
                    NewGuarantors.Clear();
                    HasNewGuarantors = false;

                    // Reload the page to show the new guarantors in the "Existing" list; the busy flag is
                    // released first, since LoadLoanDetails skips its load while it is set.
                    SetBusy(false);
                    await LoadLoanDetails();
                }
                else
                {
                    // Ensure error response is deserialized properly
                    var error = await response.ReadJsonAsync<ApiResponse>();
                    // On failure the queue is kept, so the member can retry without adding the
                    // guarantors again.
                    SetError(error?.Message ?? $"API Error: {response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                SetError("Failed to submit guarantors: " + ex.Message);
            }
            finally
            {
                SetBusy(false);
            }
        }
        // NOTE: This method only handles the STK Push trigger, not subtracting the balance.
        private async Task PayLoanAsync()
        {
            // Add defensive business-logic check here as a second layer of defense
            if (IsBusy || !CanSubmitPayment())
                return;

            // Starts an STK push for the entered amount. It never changes the displayed balance;
            // confirmation arrives outside this view model.
            SetBusy(true);
            PaymentSuccessMessage = string.Empty;
            PaymentErrorMessage = string.Empty;

            try
            {
                // Phone normalization is done here
                var normalizedPhone = NormalizeKenyanPhone(PaymentPhoneNumber, toApiFormat: true);
                // The entered phone is converted to the 254 form; a number that cannot be
                // converted stops the payment with a message and no request.
                if (string.IsNullOrEmpty(normalizedPhone))
                {
                    PaymentErrorMessage = "A valid Kenyan phone number (07... or 01...) is required.";
                    return;
                }

                // LoanApplicationId ties the payment to this loan, and MemberNo is empty unless
                // InitializePaymentDetailsAsync ran.
                var request = new StkPushRequestDto
                {
                    Amount = PaymentAmount,
                    PhoneNumber = normalizedPhone,
                    MemberNo = _loggedInMemberNo,
                    Purpose = "LOAN_REPAYMENT",
                    LoanApplicationId = LoanId
                };

                const string stkPushEndpoint = "payments/mpesa/stkpush";

                var response = await _apiClient.PostAsync(stkPushEndpoint, request, requiresAuth: true);

                // An HTTP failure shows the server's message, or the status code name when there
                // is none.
                if (!response.IsSuccessStatusCode)
                {
                    var apiResponse = await response.ReadJsonAsync<ApiResponse>();
                    PaymentErrorMessage = apiResponse?.Message ?? $"API Error: {response.StatusCode}";
                    return;
                }

                var stkResult = await response.ReadJsonAsync<ApiResponse<StkPushInitResultDto>>();

                // A 2xx response still fails here when the body is missing, marked unsuccessful or
                // has no data.
                if (stkResult == null || !stkResult.Success || stkResult.Data == null)
                {
                    PaymentErrorMessage = stkResult?.Message ?? "Failed to initiate payment.";
                    return;
                }

                // The message shows the phone as the member entered it, not the converted 254
                // form.
                PaymentSuccessMessage = $"STK Push for KES {PaymentAmount:N2} sent to {PaymentPhoneNumber}. Please enter your PIN to complete the payment.";
                // Resetting the amount disables the pay button until a new amount is entered,
                // which guards against a second push by accident.
                PaymentAmount = 0;

                // The success of the payment will be confirmed by the M-Pesa callback.
                // We don't update the UI balance here.
            }
            catch (Exception ex)
            {
                PaymentErrorMessage = "An error occurred: " + ex.Message;
            }
            finally
            {
                // Also runs after the early returns inside the try, so busy is always released.
                SetBusy(false);
            }
        }

        /// <summary>
        /// Same conditions as PayLoanCommand's predicate, checked again inside PayLoanAsync in case
        /// the method is reached while they no longer hold.
        /// </summary>
        private bool CanSubmitPayment() =>
            PaymentAmount > 0 && !string.IsNullOrWhiteSpace(PaymentPhoneNumber) && !IsBusy && IsRepaymentAvailable;
    }
}
