/*
 * Backs an M-Pesa payment screen that starts an STK push for either a deposit-style contribution
 * or a registration fee. InitializeAsync prefills the phone from secure storage and loads the
 * contribution accounts the user can pick from. Each input setter asks the submit command to
 * re-run CanSubmit, which enables the command only when the fields needed by the chosen type are
 * filled. SubmitPaymentAsync then turns the phone into its 254 form, builds a request shaped by
 * the type and posts it to the matching endpoint. The outcome is reported through SuccessMessage
 * and ErrorMessage.
 */
using SaccoMobileApp.Helpers;
using SaccoMobileApp.Models;
using SaccoMobileApp.Services;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace SaccoMobileApp.ViewModels.Member;

public sealed class MpesaPaymentViewModel : BaseViewModel
{
    private readonly ApiClient _apiClient;
    private readonly SecureStorageService _secureStorage;

    private PaymentType _selectedType;
    private decimal _amount;
    private string _phoneNumber = string.Empty;
    private bool _payForSomeoneElse;
    private string _targetMemberNo = string.Empty;
    /// <summary>
    /// An application id is needed only when SelectedType is RegistrationFee, both by CanSubmit and
    /// by the registration branch of the submit.
    /// </summary>
    private Guid? _registrationApplicationId;
    private string _successMessage = string.Empty;
    private string _errorMessage = string.Empty;
    private ContributionAccountDto? _selectedAccount;

    public MpesaPaymentViewModel(
        ApiClient apiClient,
        SecureStorageService secureStorage)
    {
        _apiClient = apiClient;
        _secureStorage = secureStorage;

        ContributionAccounts = new ObservableCollection<ContributionAccountDto>();

        SubmitPaymentCommand = new Command(async () => await SubmitPaymentAsync(), CanSubmit);
        TogglePayForSomeoneElseCommand = new Command(TogglePayForSomeoneElse);

        SelectedType = PaymentType.Savings;
        Amount = 0;
    }

    /// <summary>
    /// Changing the type changes which inputs apply, so both type flags are raised and the submit
    /// command is re-evaluated.
    /// </summary>
    public PaymentType SelectedType
    {
        get => _selectedType;
        set
        {
            if (SetProperty(ref _selectedType, value))
            {
                OnPropertyChanged(nameof(IsDepositType));
                OnPropertyChanged(nameof(IsRegistrationFee));
                (SubmitPaymentCommand as Command)?.ChangeCanExecute();
            }
        }
    }

    /// <summary>
    /// Deposit, Savings and Repayment all use the contribution-account request. Any other type
    /// except RegistrationFee is refused when submitted.
    /// </summary>
    public bool IsDepositType => SelectedType is PaymentType.Deposit or PaymentType.Savings or PaymentType.Repayment;
    public bool IsRegistrationFee => SelectedType == PaymentType.RegistrationFee;

    public decimal Amount
    {
        get => _amount;
        set
        {
            if (SetProperty(ref _amount, value))
            {
                (SubmitPaymentCommand as Command)?.ChangeCanExecute();
            }
        }
    }

    public string PhoneNumber
    {
        get => _phoneNumber;
        set
        {
            if (SetProperty(ref _phoneNumber, value))
            {
                (SubmitPaymentCommand as Command)?.ChangeCanExecute();
            }
        }
    }

    public bool PayForSomeoneElse
    {
        get => _payForSomeoneElse;
        set
        {
            if (SetProperty(ref _payForSomeoneElse, value))
            {
                (SubmitPaymentCommand as Command)?.ChangeCanExecute();
                OnPropertyChanged(nameof(ShowTargetMemberInput));
            }
        }
    }

    /// <summary>
    /// The member-number input is shown only for deposit-style payments, which build the only
    /// request that carries targetMemberNo.
    /// </summary>
    public bool ShowTargetMemberInput => PayForSomeoneElse && IsDepositType;

    public string TargetMemberNo
    {
        get => _targetMemberNo;
        set
        {
            if (SetProperty(ref _targetMemberNo, value))
            {
                (SubmitPaymentCommand as Command)?.ChangeCanExecute();
            }
        }
    }

    public Guid? RegistrationApplicationId
    {
        get => _registrationApplicationId;
        set
        {
            if (SetProperty(ref _registrationApplicationId, value))
            {
                (SubmitPaymentCommand as Command)?.ChangeCanExecute();
            }
        }
    }

    public ObservableCollection<ContributionAccountDto> ContributionAccounts { get; }

    /// <summary>
    /// The user picks this from ContributionAccounts, and its Id is sent as contributionAccountId
    /// in the deposit request.
    /// </summary>
    public ContributionAccountDto? SelectedAccount
    {
        get => _selectedAccount;
        set
        {
            if (SetProperty(ref _selectedAccount, value))
            {
                (SubmitPaymentCommand as Command)?.ChangeCanExecute();
            }
        }
    }

    public string SuccessMessage
    {
        get => _successMessage;
        set => SetProperty(ref _successMessage, value);
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        set => SetProperty(ref _errorMessage, value);
    }

    public ICommand SubmitPaymentCommand { get; }
    public ICommand TogglePayForSomeoneElseCommand { get; }

    private void TogglePayForSomeoneElse()
    {
        PayForSomeoneElse = !PayForSomeoneElse;
    }

    /// <summary>
    /// The checks run in order: not busy, a positive amount, a non-blank phone, then the fields for
    /// the type. Example: a Savings payment of 500 paid for someone else stays disabled until
    /// TargetMemberNo has text. Types outside both groups pass here and are turned away inside
    /// SubmitPaymentAsync.
    /// </summary>
    private bool CanSubmit()
    {
        if (IsBusy)
        {
            return false;
        }

        if (Amount <= 0)
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(PhoneNumber))
        {
            return false;
        }

        if (IsRegistrationFee)
        {
            return RegistrationApplicationId.HasValue;
        }

        if (IsDepositType)
        {
            return SelectedAccount is not null && (!PayForSomeoneElse || !string.IsNullOrWhiteSpace(TargetMemberNo));
        }

        return true;
    }

    /// <summary>
    /// The stored phone is applied before the busy state starts, so the field fills even when
    /// loading the accounts fails. The list is cleared before the reply is checked, so an empty or
    /// unsuccessful reply leaves no stale accounts.
    /// </summary>
    public async Task InitializeAsync()
    {
        var savedPhone = await _secureStorage.GetMemberMsisdnAsync();
        PhoneNumber = savedPhone ?? string.Empty;

        try
        {
            SetBusy(true);

            var response = await _apiClient.GetAsync("member-app/contributions/accounts");

            if (!response.IsSuccessStatusCode)
            {
                SetError("Unable to load contribution types.");
                return;
            }

            var result = await response.ReadJsonAsync<ApiResponse<List<ContributionAccountDto>>>();

            ContributionAccounts.Clear();

            var accountList = result?.Data;

            if (!result!.Success || accountList is null || !accountList.Any()) 
            {
                SetError(result?.Message ?? "No contribution accounts found.");
                ContributionAccounts.Clear();
                return;
            }

            // Accounts whose code is "004", compared ignoring case, are left out of the picker.
            // The first remaining account is preselected, or null when none remain.
            foreach (var account in accountList.Where(a => !string.Equals(a.Code, "004", StringComparison.OrdinalIgnoreCase)))
            {
                ContributionAccounts.Add(account);
            }

            SelectedAccount = ContributionAccounts.FirstOrDefault();
        }
        catch (Exception ex)
        {
            SetError($"Unable to load contribution types: {ex.Message}");
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async Task SubmitPaymentAsync()
    {
        // Both messages are cleared first, so a new attempt never shows the previous outcome next
        // to the new one.
        ErrorMessage = string.Empty;
        SuccessMessage = string.Empty;

        // The phone is checked before SetBusy, so a bad number returns without touching the busy
        // state or calling the server.
        var normalizedPhone = NormalizeKenyanPhone(PhoneNumber);
        if (string.IsNullOrWhiteSpace(normalizedPhone))
        {
            SetError("Enter a valid Safaricom M-Pesa number.\nExample: 0722000000 or 254722000000");
            return;
        }

        SetBusy(true);

        try
        {
            string endpoint;
            object request;

            // Deposit types are checked before the registration fee. The target member number is
            // trimmed and sent only when paying for someone else, and is null otherwise.
            if (IsDepositType)
            {
                if (SelectedAccount is null)
                {
                    SetError("Please select a contribution type.");
                    return;
                }

                request = new
                {
                    contributionAccountId = SelectedAccount.Id,
                    targetMemberNo = PayForSomeoneElse ? TargetMemberNo?.Trim() : null,
                    amount = Amount,
                    phoneNumber = normalizedPhone
                };
                endpoint = "member-app/billing/deposit/initiate";
            }
            else if (IsRegistrationFee)
            {
                if (!RegistrationApplicationId.HasValue)
                {
                    SetError("Registration application is required.");
                    return;
                }

                // The registration request carries the application id in place of a contribution
                // account and a target member.
                request = new
                {
                    registrationApplicationId = RegistrationApplicationId.Value,
                    amount = Amount,
                    phoneNumber = normalizedPhone
                };
                endpoint = "member-app/billing/registration/initiate";
            }
            else
            {
                SetError("Unsupported payment type.");
                return;
            }

            var response = await _apiClient.PostAsync(endpoint, request);

            if (!response.IsSuccessStatusCode)
            {
                // A failed status reads the error body for its Message, or falls back to a generic
                // failure text.
                var error = await response.ReadJsonAsync<ApiResponse>();
                SetError(error?.Message ?? "Payment request failed.");
                return;
            }

            var resultData = await response.ReadJsonAsync<ApiResponse<StkPushInitResultDto>>();

            var responseBody = resultData?.Data; 

            // Prefers the customer message from the STK push result and falls back to a fixed prompt
            // text; a body that reports no success, or none at all, is shown as an error.
            if (resultData?.Success == true && responseBody is not null)
                SuccessMessage = string.IsNullOrWhiteSpace(responseBody.CustomerMessage)
                    ? "M-Pesa prompt has been sent to your phone. Enter your M-Pesa PIN to complete payment."
                    : responseBody.CustomerMessage;
            else
                SetError(resultData?.Message ?? "Payment request failed.");
        }
        catch (Exception ex)
        {
            SetError(ex.Message);
        }
        finally
        {
            SetBusy(false);
        }
    }

    /// <summary>
    /// Within this class, calls to SetError resolve to this method. It writes ErrorMessage and
    /// clears SuccessMessage so that only one outcome is shown.
    /// </summary>
    private void SetError(string msg)
    {
        ErrorMessage = msg;
        SuccessMessage = string.Empty;
    }

    /// <summary>
    /// The input is reduced to its digits and accepted only in Kenyan mobile forms; the result is
    /// either the 12-digit 254 form or an empty string. Example: "0722 000 000" gives the digits
    /// 0722000000, which has length 10 and prefix 07, so the leading zero is replaced to give
    /// 254722000000. "+254 722 000 000" already yields 254722000000 at the first check.
    /// </summary>
    private static string NormalizeKenyanPhone(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return string.Empty;
        }

        // Keeping only the digits lets spaces, dashes and a leading plus sign through without any
        // further parsing.
        var digits = new string(raw.Where(char.IsDigit).ToArray());

        if (digits.StartsWith("2547") && digits.Length == 12)
        {
            return digits;
        }

        if (digits.StartsWith("2541") && digits.Length == 12)
        {
            return digits;
        }

        if ((digits.StartsWith("07") || digits.StartsWith("01")) && digits.Length == 10)
        {
            return "254" + digits.Substring(1);
        }

        // Only reached when the digit checks failed, such as a wrong length; a plus form passes
        // only with the twelve digits the checks above take, so a wrong length is rejected below.
        if ((raw.StartsWith("+2547") || raw.StartsWith("+2541")) && digits.Length == 12)
        {
            return digits;
        }

        return string.Empty;
    }
}
