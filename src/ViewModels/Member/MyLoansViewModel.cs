/*
 * Loads the member's loans together with the loan products they qualify for, then marks each loan
 * as eligible for a top-up or waiting on guarantors before showing it. LoadLoansAsync requires a
 * parseable company id from secure storage, sends both requests at once, and fills the bound Loans
 * collection on the main thread. IsBusy stops loads from overlapping and disables RefreshCommand
 * while one runs. Tapping a loan opens the detail page, passing the loan id and its top-up flag in
 * the query string.
 */
using SaccoMobileApp.Helpers;
using SaccoMobileApp.Models;
using SaccoMobileApp.Services;
using System.Collections.ObjectModel;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Windows.Input;

namespace SaccoMobileApp.ViewModels.Member
{
    public class MyLoansViewModel : BaseViewModel
    {
        private readonly ApiClient _apiClient;
        private readonly SecureStorageService _secureStorage;

        public ObservableCollection<LoanItemDto> Loans { get; } = new ObservableCollection<LoanItemDto>();
        public ICommand RefreshCommand { get; }
        public ICommand GoToLoanDetailCommand { get; }

        // Internal storage for raw eligibility data
        private List<EligibleLoanDto> _allEligibleLoans = new();

        public MyLoansViewModel(ApiClient apiClient, SecureStorageService secureStorage)
        {
            _apiClient = apiClient;
            _secureStorage = secureStorage;
            // The canExecute check is only re-read when ChangeCanExecute is raised, which happens
            // in the finally block of LoadLoansAsync.
            RefreshCommand = new Command(async () => await LoadLoansAsync(), () => !IsBusy);

            GoToLoanDetailCommand = new Command<LoanItemDto>(async (loan) => await GoToLoanDetailAsync(loan));
        }

        public async Task LoadLoansAsync()
        {
            if (IsBusy) return;

            var companyIdString = await _secureStorage.GetCompanyIdAsync();
            // The parsed Guid is discarded because only its validity matters. This check runs
            // before SetBusy, so a failure here never leaves the view busy.
            if (string.IsNullOrWhiteSpace(companyIdString) || !Guid.TryParse(companyIdString, out _))
            {
                SetError("Company context missing or invalid. Please re-login.");
                return;
            }

            SetBusy(true);

            try
            {
                ErrorMessage = string.Empty;

                var loansTask = _apiClient.GetAsync("member-app/loans", true);
                var eligibilityTask = _apiClient.GetAsync("member-app/loans/eligible", true);

                // If either request throws, WhenAll rethrows and the catch below reports a generic
                // error. A non-success status on the eligibility call only empties the product
                // list.
                await Task.WhenAll(loansTask, eligibilityTask);

                var response = await loansTask;
                var eligibilityResponse = await eligibilityTask;
                // Eligibility is stored before the loans status is checked, so the product list is
                // refreshed even when the loans request fails.
                if (eligibilityResponse.IsSuccessStatusCode)
                {
                    var eligible = await eligibilityResponse.ReadJsonAsync<List<EligibleLoanDto>>();
                    _allEligibleLoans = eligible ?? new List<EligibleLoanDto>();
                }
                else
                {
                    _allEligibleLoans.Clear();
                }

                if (!response.IsSuccessStatusCode)
                {
                    var apiError = await response.ReadJsonAsync<ApiResponse>();
                    SetError(apiError?.Message ?? $"Failed to load loans ({(int)response.StatusCode})");
                    return;
                }

                var loans = await response.ReadJsonAsync<List<LoanItemDto>>();

                if (loans != null && loans.Any())
                {
                    // Match each loan against the eligible loan products
                    foreach (var loan in loans)
                    {
                        // A loan matches when its LoanProduct equals the product's name or code,
                        // ignoring case. For example, "dev01" matches a product whose ProductCode
                        // is "DEV01".
                        var matchedProduct = _allEligibleLoans.FirstOrDefault(e =>
                            string.Equals(e.ProductName, loan.LoanProduct, StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(e.ProductCode, loan.LoanProduct, StringComparison.OrdinalIgnoreCase));

                        // Only disbursed loans get the flag. A pending loan of an eligible product
                        // stays false.
                        loan.IsTopUpEligible = loan.Status.Equals("Disbursed", StringComparison.OrdinalIgnoreCase)
                                               && matchedProduct != null;

                        loan.IsPendingGuarantors = loan.Status.Equals("PendingGuarantors", StringComparison.OrdinalIgnoreCase);
                    }

                    // Loans is bound to the UI, so it is replaced on the main thread.
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        Loans.Clear();
                        foreach (var l in loans) Loans.Add(l);
                    });
                }
                else
                {
                    // A null or empty list clears the old items and shows a message instead of a
                    // blank screen.
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        Loans.Clear();
                        SetError("You do not have any active loans.");
                    });
                }
            }
            catch (Exception)
            {
                SetError("An unexpected error occurred while loading your loans.");
            }
            finally
            {
                SetBusy(false);
                (RefreshCommand as Command)?.ChangeCanExecute();
            }
        }

        private async Task GoToLoanDetailAsync(LoanItemDto loan)
        {
            if (loan == null) return;
            try
            {
                // The bool is written into the query string as "True" or "False".
                await Shell.Current.GoToAsync($"{nameof(SaccoMobileApp.Views.Member.LoanDetailPage)}?loanId={loan.LoanId}&IsTopUpEligible={loan.IsTopUpEligible}");
            }
            catch (Exception ex)
            {
                SetError($"Error opening loan details: {ex.Message}");
            }
        }
    }
}
