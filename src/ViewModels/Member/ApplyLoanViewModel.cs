/*
 * Loads the products the member may borrow under and checks an application against the chosen
 * product before posting it. LoadEligibleProductsAsync fills EligibleProducts and restores the
 * earlier selection by product code. Choosing a product resets the period to that product's
 * maximum and refreshes the display texts. SubmitApplicationAsync checks the stored company id,
 * the product, the amount and the period in that order, stopping at the first failure. It then
 * posts the application and goes back after showing the server's message. IsBusy is checked at the
 * start of loading, submitting and going back.
 */
using SaccoMobileApp.Helpers;
using SaccoMobileApp.Models;
using SaccoMobileApp.Services;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace SaccoMobileApp.ViewModels.Member;

/// <summary>
/// A new loan application: the member picks one of the eligible products and enters an amount and
/// a period within that product's limits. The new loan then shows in My Loans as
/// PendingGuarantors.
/// </summary>
public class ApplyLoanViewModel : BaseViewModel
{
    private readonly ApiClient _apiClient;
    private readonly SecureStorageService _secureStorage;

    private EligibleLoanDto? _selectedProduct;
    private decimal _amount;
    private int _repaymentPeriodMonths;

    public ApplyLoanViewModel(ApiClient apiClient, SecureStorageService secureStorage)
    {
        _apiClient = apiClient;
        _secureStorage = secureStorage;

        // No CanExecute is given; the busy check inside the method does the guarding.
        SubmitApplicationCommand = new Command(async () => await SubmitApplicationAsync());
        NavigateBackCommand = new Command(async () =>
        {
            // Leaving is blocked while a load or submit is in flight.
            if (IsBusy) return;
            try
            {
                // A failed back navigation is swallowed, so the page stays put and shows no error.
                await Shell.Current.GoToAsync("..");
            }
            catch (Exception)
            {
            }
        });
    }

    /// <summary>
    /// Changed in place, never replaced, so a bound list sees every clear and add.
    /// </summary>
    public ObservableCollection<EligibleLoanDto> EligibleProducts { get; } = new();

    public ICommand SubmitApplicationCommand { get; }
    public ICommand NavigateBackCommand { get; }

    public EligibleLoanDto? SelectedProduct
    {
        get => _selectedProduct;
        set
        {
            // Runs only when the reference changes; picking the same object again keeps a period
            // the member edited.
            if (SetProperty(ref _selectedProduct, value))
            {
                // Starts at the longest allowed period, as top-up does.
                if (value != null)
                {
                    // A reload builds new objects, so the automatic re-selection also lands here
                    // and resets an edited period to the maximum.
                    RepaymentPeriodMonths = value.MaxRepaymentPeriod;
                }

                // When the selection becomes null, these are still raised, so the displays fall
                // back to 0 and 0 months.
                OnPropertyChanged(nameof(HasSelectedProduct));
                OnPropertyChanged(nameof(GrossMaxEligibleDisplay));
                OnPropertyChanged(nameof(MaxRepaymentPeriodDisplay));
            }
        }
    }

    public bool HasSelectedProduct => SelectedProduct != null;

    public decimal Amount
    {
        get => _amount;
        // Not checked when set; the limits apply only on submit.
        set => SetProperty(ref _amount, value);
    }

    public int RepaymentPeriodMonths
    {
        get => _repaymentPeriodMonths;
        set => SetProperty(ref _repaymentPeriodMonths, value);
    }

    // Display properties
    public string GrossMaxEligibleDisplay => $"KES {SelectedProduct?.GrossMaxEligible ?? 0:N2}";
    public string MaxRepaymentPeriodDisplay => $"{SelectedProduct?.MaxRepaymentPeriod ?? 0} months";

    public async Task LoadEligibleProductsAsync()
    {
        // Returns without touching any message.
        if (IsBusy) return;

        var companyIdStr = await _secureStorage.GetCompanyIdAsync();
        // The company id is not sent; it is only checked so a broken session surfaces first.
        if (string.IsNullOrWhiteSpace(companyIdStr) || !Guid.TryParse(companyIdStr, out _))
        {
            SetError("Company context missing or invalid. Please re-login.");
            return;
        }

        SetBusy(true);
        // Cleared only after the company check, so that check's error stays visible.
        ErrorMessage = string.Empty;

        try
        {
            var response = await _apiClient.GetAsync("member-app/loans/eligible", true);
            if (!response.IsSuccessStatusCode)
            {
                // The error body is read as the non-generic form; an unreadable body gives the
                // local fallback text.
                var err = await response.ReadJsonAsync<ApiResponse>();
                SetError(err?.Message ?? "Could not load eligible loan products.");
                return;
            }

            // An empty or unreadable success body gives an empty list, which leads to the
            // not-eligible message below.
            var products = await response.ReadJsonAsync<List<EligibleLoanDto>>() ?? new List<EligibleLoanDto>();

            // A reload keeps the member's choice when that product is still offered.
            var selectedCode = SelectedProduct?.ProductCode;
            EligibleProducts.Clear();
            foreach (var product in products) EligibleProducts.Add(product);
            // Compared by code because the reloaded products are new objects; when nothing
            // matches, the selection becomes null.
            SelectedProduct = EligibleProducts.FirstOrDefault(p =>
                string.Equals(p.ProductCode, selectedCode, StringComparison.OrdinalIgnoreCase));

            if (EligibleProducts.Count == 0)
            {
                SetError("You are not eligible for any loan product at the moment.");
            }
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

    private async Task SubmitApplicationAsync()
    {
        if (IsBusy) return;

        ErrorMessage = string.Empty;
        // Both are cleared, so a message from an earlier attempt does not linger.
        SuccessMessage = string.Empty;

        var companyIdStr = await _secureStorage.GetCompanyIdAsync();
        if (string.IsNullOrWhiteSpace(companyIdStr) || !Guid.TryParse(companyIdStr, out _))
        {
            SetError("Company context missing or invalid. Please re-login.");
            return;
        }

        // Read once, so every check below and the payload use one product.
        var product = SelectedProduct;
        if (product == null)
        {
            SetError("Please select a loan product.");
            return;
        }
        if (Amount <= 0)
        {
            SetError("Amount must be greater than zero.");
            return;
        }
        // Equal to the maximum passes; see GrossMaxEligible.
        if (Amount > product.GrossMaxEligible)
        {
            SetError($"Amount cannot exceed the maximum eligible of {product.GrossMaxEligible:N2}.");
            return;
        }
        // An inclusive range: with a maximum of 24, periods 1 to 24 pass, and 0 and 25 fail.
        if (RepaymentPeriodMonths <= 0 || RepaymentPeriodMonths > product.MaxRepaymentPeriod)
        {
            SetError($"Period must be between 1 and {product.MaxRepaymentPeriod} months.");
            return;
        }

        SetBusy(true);

        var payload = new
        {
            ProductCode = product.ProductCode,
            Amount = Amount,
            RepaymentPeriodMonths = RepaymentPeriodMonths
        };

        try
        {
            var response = await _apiClient.PostAsync("member-app/loans/apply", payload, true);

            if (!response.IsSuccessStatusCode)
            {
                var err = await response.ReadJsonAsync<ApiResponse>();
                SetError(err?.Message ?? "Could not submit the loan application.");
                return;
            }

            var result = await response.ReadJsonAsync<ApiResponse<LoanApplicationResponseDto>>();
            // A null or blank server message gives the local success text.
            SetSuccess(string.IsNullOrWhiteSpace(result?.Message) ? "Loan application submitted!" : result.Message);

            // Leaves the success message visible for two seconds before going back.
            await Task.Delay(2000);
            // Still busy here, so the back command cannot start a second navigation during the
            // delay.
            await Shell.Current.GoToAsync("..");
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
