/*
 * Drives the loan top-up screen. Shell navigation supplies the loan id, its current balance and
 * its loan type. Once both the id and the type are present, the view model fetches the member's
 * eligible loans and keeps the rules for that type, which set the maximum total and the longest
 * repayment period. The bound properties then turn the entered new total into a cash message.
 * Submitting re-checks the same limits, posts a top-up request for the original loan and, on
 * success, goes back two levels after a short pause. The _eligibilityLoaded flag gates both the
 * cash message and any further load.
 */
using SaccoMobileApp.Helpers;
using SaccoMobileApp.Models;
using SaccoMobileApp.Services;
using System.Net.Http; 
using System.Text.Json;
using System.Windows.Input; 

namespace SaccoMobileApp.ViewModels.Member;

[QueryProperty(nameof(LoanId), "loanId")]
[QueryProperty(nameof(CurrentBalance), "currentBalance")]
[QueryProperty(nameof(LoanType), "loanType")]
public class LoanTopUpViewModel : BaseViewModel
{
    private readonly ApiClient _apiClient;
    private readonly SecureStorageService _secureStorage;
    private readonly BrandService _brandService;

    private int _loanId;
    private decimal _currentBalance;
    private string? _loanType;
    private decimal _grossMaxEligible;
    private decimal _newTotalAmount;
    private int _repaymentPeriodMonths;
    /// <summary>
    /// _maxRepaymentPeriod has no public property, and only LoadEligibility writes it, so that
    /// method raises the change notices for its two display strings itself.
    /// </summary>
    private int _maxRepaymentPeriod;
    /// <summary>
    /// This flag is set only after a successful load. While it is false, the cash message shows a
    /// loading text and later load attempts still run, so a failed load is retried when LoanId or
    /// LoanType changes again.
    /// </summary>
    private bool _eligibilityLoaded;

    public LoanTopUpViewModel(ApiClient apiClient, SecureStorageService secureStorage, BrandService brandService)
    {
        _apiClient = apiClient;
        _secureStorage = secureStorage;
        _brandService = brandService;

        // The can-execute check reads IsBusy only when re-evaluated; nothing shown calls
        // ChangeCanExecute on this command, so the IsBusy guard inside SubmitTopUpAsync is what
        // stops a second tap from posting another application.
        SubmitTopUpCommand = new Command(async () => await SubmitTopUpAsync(), () => !IsBusy);
        // Back navigation is ignored while a load or a submit is running, and any exception thrown
        // by navigating is swallowed so the tap never shows an error.
        NavigateBackCommand = new Command(async () =>
        {
            if (IsBusy) return;
            try
            {
                await Shell.Current.GoToAsync("..");
            }
            catch (Exception)
            {
            }
        });
    }

    public ICommand SubmitTopUpCommand { get; }
    public ICommand NavigateBackCommand { get; }

    /// <summary>
    /// This is set from the loanId query parameter. A changed value starts the eligibility load,
    /// and because the setter does not await that task, the setter returns before the request
    /// finishes.
    /// </summary>
    public int LoanId
    {
        get => _loanId;
        set
        {
            if (SetProperty(ref _loanId, value))
            {
                TryLoadEligibilityAsync();
            }
        }
    }

    public decimal CurrentBalance
    {
        get => _currentBalance;
        set
        {
            if (SetProperty(ref _currentBalance, value))
            {
                OnPropertyChanged(nameof(CurrentBalanceDisplay));
                OnPropertyChanged(nameof(TopUpAmountMessage));
            }
        }
    }

    /// <summary>
    /// A changed type refreshes the title and also tries the load, so whichever of LoanId and
    /// LoanType is set second is the one that actually starts it.
    /// </summary>
    public string? LoanType
    {
        get => _loanType;
        set
        {
            if (SetProperty(ref _loanType, value))
            {
                OnPropertyChanged(nameof(LoanTopUpTitle));
                TryLoadEligibilityAsync();
            }
        }
    }

    public string LoanTopUpTitle => $"Topping up {LoanType}";

    public decimal GrossMaxEligible
    {
        get => _grossMaxEligible;
        set
        {
            if (SetProperty(ref _grossMaxEligible, value))
            {
                OnPropertyChanged(nameof(GrossMaxEligibleDisplay));
            }
        }
    }

    public int RepaymentPeriodMonths
    {
        get => _repaymentPeriodMonths;
        set => SetProperty(ref _repaymentPeriodMonths, value);
    }

    public decimal NewTotalAmount
    {
        get => _newTotalAmount;
        set
        {
            if (SetProperty(ref _newTotalAmount, value))
            {
                OnPropertyChanged(nameof(TopUpAmountMessage));
            }
        }
    }

    // Display properties
    public string CurrentBalanceDisplay => $"KES {CurrentBalance:N2}";
    public string GrossMaxEligibleDisplay => $"KES {GrossMaxEligible:N2}";
    public string MaxRepaymentPeriodDisplay => $"{_maxRepaymentPeriod} months";

    /// <summary>
    /// The text is rebuilt from the current numbers. Example: a balance of 40,000, a new total of
    /// 100,000 and a maximum of 150,000 give 100,000 - 40,000 = 60,000 cash. A total of 30,000
    /// gives -10,000 and the below-balance text. A total equal to the balance shows 0.00 cash here,
    /// although submitting rejects it.
    /// </summary>
    public string TopUpAmountMessage
    {
        get
        {
            if (!_eligibilityLoaded)
            {
                return "Loading eligibility...";
            }

            var cashAmount = NewTotalAmount - CurrentBalance;

            if (cashAmount < 0)
            {
                return "Total amount must be more than the current balance.";
            }

            if (NewTotalAmount > GrossMaxEligible)
            {
                return $"Amount exceeds maximum of {GrossMaxEligible:N2} KES.";
            }

            return $"This will give you {cashAmount:N2} KES in cash.";
        }
    }

    public string RepaymentPeriodMessage => $"Enter a period up to {_maxRepaymentPeriod} months";

    /// <summary>
    /// The load only proceeds when nothing is loaded yet, LoanId is non-zero and LoanType has text.
    /// These checks let both query setters call it in either order without starting a load too
    /// early.
    /// </summary>
    public async Task TryLoadEligibilityAsync()
    {
        if (_eligibilityLoaded)
        {
            return;
        }

        if (LoanId == 0)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(LoanType))
        {
            return;
        }

        await LoadEligibility();
    }


    private async Task LoadEligibility()
    {
        SetBusy(true);

        try
        {
            var companyIdStr = await _secureStorage.GetCompanyIdAsync();

            // The parsed company id is thrown away; the check only blocks the request when storage
            // holds no usable Guid text.
            if (string.IsNullOrWhiteSpace(companyIdStr) || !Guid.TryParse(companyIdStr, out _))
            {
                SetError("Company context missing or invalid. Please re-login.");
                return;
            }

            // The member's whole eligibility list is fetched, and the matching product is picked
            // out on the client.
            var response = await _apiClient.GetAsync("member-app/loans/eligible", true);
            if (!response.IsSuccessStatusCode)
            {
                SetError("Could not load loan eligibility details.");
                return;
            }

            // ReadJsonAsync<T> returns T? (for reference types)
            var eligibleLoans = await response.ReadJsonAsync<List<EligibleLoanDto>>();

            // Find the specific loan type detail
            var loanDetails = eligibleLoans?.FirstOrDefault(l =>
                string.Equals(l.ProductCode, LoanType, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(l.ProductName, LoanType, StringComparison.OrdinalIgnoreCase));

            // The first product whose code or name equals LoanType, ignoring case, is used. No
            // match, or a null list from the response, ends the load here with an error.
            if (loanDetails == null)
            {
                SetError($"Could not find eligibility rules for loan type '{LoanType}'.");
                return;
            }

            // The steps run in this order so the period starts at the maximum and the new total
            // starts equal to the balance before the loaded flag flips. The cash message is then
            // raised once, with the final values.
            GrossMaxEligible = loanDetails.GrossMaxEligible;
            _maxRepaymentPeriod = loanDetails.MaxRepaymentPeriod;
            RepaymentPeriodMonths = _maxRepaymentPeriod; // Default to max period

            NewTotalAmount = CurrentBalance; // Start by showing net amount zero cash
            OnPropertyChanged(nameof(RepaymentPeriodMessage));
            OnPropertyChanged(nameof(MaxRepaymentPeriodDisplay));

            _eligibilityLoaded = true;
            OnPropertyChanged(nameof(TopUpAmountMessage));
        }
        catch (Exception ex)
        {
            SetError($"Error: {ex.Message}");
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async Task SubmitTopUpAsync()
    {
        if (IsBusy) return;

        var companyIdStr = await _secureStorage.GetCompanyIdAsync();
        if (string.IsNullOrWhiteSpace(companyIdStr) || !Guid.TryParse(companyIdStr, out _))
        {
            SetError("Company context missing or invalid. Please re-login.");
            return;
        }

        // These checks run before SetBusy, so a rejected form never toggles the busy state. A new
        // total equal to the balance fails here.
        if (NewTotalAmount <= CurrentBalance)
        {
            SetError("New total amount must be greater than the current balance.");
            return;
        }
        // The maximum is still zero when eligibility never loaded, so this test also serves as the
        // loaded check before the upper-bound test.
        if (_grossMaxEligible <= 0)
        {
            SetError("Eligibility not loaded. Cannot check maximum amount.");
            return;
        }
        if (NewTotalAmount > _grossMaxEligible)
        {
            SetError($"New amount cannot exceed the maximum eligible of {_grossMaxEligible:N2}.");
            return;
        }
        // Example: with a maximum period of 24, the values 1 to 24 pass, while 0 and 25 fail.
        if (RepaymentPeriodMonths <= 0 || RepaymentPeriodMonths > _maxRepaymentPeriod)
        {
            SetError($"Period must be between 1 and {_maxRepaymentPeriod} months.");
            return;
        }

        SetBusy(true);

        var payload = new LoanTopUpRequestDto
        {
            OriginalLoanId = LoanId,
            NewTotalAmount = NewTotalAmount,
            RepaymentPeriodMonths = RepaymentPeriodMonths
        };

        try
        {
            var response = await _apiClient.PostAsync("member-app/loans/topup", payload, true);

            if (!response.IsSuccessStatusCode)
            {
                // A failed status reads the body as a plain ApiResponse and shows its Message, or
                // a generic text when there is none.
                var err = await response.ReadJsonAsync<ApiResponse>();
                SetError(err?.Message ?? "An unknown error occurred.");
                return;
            }

            var topUpResult = await response.ReadJsonAsync<ApiResponse<LoanApplicationResponseDto>>();

            SetSuccess(topUpResult.Message ?? "Top-Up successful!");

            // The two-second pause keeps the success message visible before navigation pops two
            // levels of the Shell stack.
            await Task.Delay(2000);
            await Shell.Current.GoToAsync("../..");
        }
        catch (Exception ex)
        {
            SetError($"Error: {ex.Message}");
        }
        finally
        {
            SetBusy(false);
        }
    }
}
