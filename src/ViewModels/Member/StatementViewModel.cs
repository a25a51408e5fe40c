/*
 * Loads a member's contribution accounts and, for the chosen account and date range, fetches
 * statement entries from the API and derives opening and closing balances for display.
 * InitializeAsync fills ContributionAccounts once and picks SelectedAccount. LoadStatementAsync,
 * which LoadStatementCommand runs, then queries the statement endpoint with that account's code
 * and the StartDate/EndDate range. Both methods check the IsBusy flag first, so a call made while
 * either is running returns at once and does nothing. Failures from the HTTP status, the response
 * payload or thrown exceptions are reported through SetError and are not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using SaccoMobileApp.Helpers;
using SaccoMobileApp.Models;
using SaccoMobileApp.Services;
using Microsoft.Maui.Controls;

namespace SaccoMobileApp.ViewModels.Member
{
    // StatementViewModel - Displays member's transaction statements by contribution account
    public class StatementViewModel : BaseViewModel
    {
        private readonly ApiClient _apiClient;
        private decimal _openingBalance;
        private decimal _closingBalance;
        private bool _hasStatementData;
        private ContributionAccountDto? _selectedAccount;
        /// <summary>
        /// The default range covers the month before construction time; both bounds keep the time
        /// of day from DateTime.Now, but only their date part is ever sent.
        /// </summary>
        private DateTime _startDate = DateTime.Now.AddMonths(-1);
        private DateTime _endDate = DateTime.Now;

        public StatementViewModel(ApiClient apiClient)
        {
            _apiClient = apiClient;
            StatementEntries = new ObservableCollection<StatementEntry>();
            ContributionAccounts = new ObservableCollection<ContributionAccountDto>();
            // The command's CanExecute reads IsBusy, so SetBusy below re-queries it; the IsBusy
            // guard inside LoadStatementAsync still prevents overlapping loads.
            LoadStatementCommand = new Command(async () => await LoadStatementAsync(), () => !IsBusy);
        }

        public override void SetBusy(bool busy)
        {
            base.SetBusy(busy);
            (LoadStatementCommand as Command)?.ChangeCanExecute();
        }

        public ObservableCollection<StatementEntry> StatementEntries { get; }
        public ObservableCollection<ContributionAccountDto> ContributionAccounts { get; }
        
        public ContributionAccountDto? SelectedAccount
        {
            get => _selectedAccount;
            set
            {
                // SelectedAccountCode is computed from SelectedAccount, so its change is raised
                // only when SetProperty reports that the selection actually changed.
                if (SetProperty(ref _selectedAccount, value))
                {
                    OnPropertyChanged(nameof(SelectedAccountCode));
                }
            }
        }
        
        public string SelectedAccountCode => SelectedAccount?.Code ?? string.Empty;

        public DateTime StartDate
        {
            get => _startDate;
            set => SetProperty(ref _startDate, value);
        }

        public DateTime EndDate
        {
            get => _endDate;
            set => SetProperty(ref _endDate, value);
        }

        /// <summary>
        /// N2 formats with two decimals and group separators in the current culture; for example,
        /// 1234.5 becomes 1,234.50 under an English culture.
        /// </summary>
        public string OpeningBalanceDisplay => _openingBalance.ToString("N2");
        public string ClosingBalanceDisplay => _closingBalance.ToString("N2");

        public bool HasStatementData
        {
            get => _hasStatementData;
            set => SetProperty(ref _hasStatementData, value);
        }

        public System.Windows.Input.ICommand LoadStatementCommand { get; }

        public async Task InitializeAsync()
        {
            if (IsBusy) return;

            try
            {
                SetBusy(true);
                ErrorMessage = string.Empty;
                
                // Accounts are fetched only once; a repeat call returns here, and the finally
                // block still clears the busy flag.
                if (ContributionAccounts.Any()) return;

                var accountsResponse = await _apiClient.GetAsync("member-app/contribution-accounts");
                if (!accountsResponse.IsSuccessStatusCode)
                {
                    SetError($"Failed to load accounts: {accountsResponse.StatusCode}");
                    return;
                }

                var accountsApi = await accountsResponse.ReadJsonAsync<ApiResponse<List<ContributionAccountDto>>>();
                ContributionAccounts.Clear();
                // A successful flag with an empty list counts as a failure, and the error falls
                // back to fixed text when the payload carries no message.
                if (accountsApi?.Success == true && accountsApi.Data != null && accountsApi.Data.Any())
                {
                    foreach (var acc in accountsApi.Data) ContributionAccounts.Add(acc);
                    // Default to account 004, else the first account
                    SelectedAccount = ContributionAccounts.FirstOrDefault(c => string.Equals(c.Code, "004", StringComparison.OrdinalIgnoreCase)) ?? ContributionAccounts.FirstOrDefault();
                }
                else SetError(accountsApi?.Message ?? "Could not load contribution accounts.");
            }
            catch (Exception ex)
            {
                SetError("Failed to load accounts: " + ex.Message);
            }
            finally
            {
                SetBusy(false);
            }
        }

        public async Task LoadStatementAsync()
        {
            // SetBusy(true) runs before the try block, so the finally below is where the flag is
            // cleared, and every early return inside the try still reaches it.
            if (IsBusy) return;
            SetBusy(true);
            ErrorMessage = string.Empty;
            // Previous results and balances are wiped before validation, so a rejected or failed
            // load shows an empty statement with zero balances instead of stale figures.
            StatementEntries.Clear();
            HasStatementData = false;
            _openingBalance = 0;
            _closingBalance = 0;
            OnPropertyChanged(nameof(OpeningBalanceDisplay));
            OnPropertyChanged(nameof(ClosingBalanceDisplay));

            try
            {
                if (SelectedAccount == null || string.IsNullOrWhiteSpace(SelectedAccount.Code))
                {
                    SetError("Please select an account.");
                    return;
                }
                
                // The invariant yyyy-MM-dd format keeps the query fixed whatever the device
                // culture.
                string fromDateStr = StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                string toDateStr = EndDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

                // EscapeDataString stops characters such as & or spaces in the account code from
                // breaking the query string.
                var endpoint = $"member-app/contributions/statement?from={fromDateStr}&to={toDateStr}&accountCode={Uri.EscapeDataString(SelectedAccount.Code)}";
                var response = await _apiClient.GetAsync(endpoint);

                if (!response.IsSuccessStatusCode)
                {
                    SetError($"API Error: {response.StatusCode}");
                    return;
                }

                var statementData = await response.ReadJsonAsync<List<StatementEntry>>();

                if (statementData != null && statementData.Any())
                {
                    // OrderBy is stable, so entries that share a date keep the server's order; the
                    // last entry after sorting supplies the closing balance.
                    var sortedData = statementData.OrderBy(e => e.TransDate).ToList();
                    
                    // A row described as Opening Balance, matched case-insensitively, gives the
                    // opening figure directly. Otherwise the figure is rebuilt by undoing the
                    // first entry's movement: a first row with Balance 1500, Credit 500 and Debit
                    // 0 gives 1500 - (500 - 0) = 1000.
                    var openingEntry = sortedData.FirstOrDefault(e => e.Description.Equals("Opening Balance", StringComparison.OrdinalIgnoreCase));
                    if (openingEntry != null) 
                        _openingBalance = openingEntry.Balance;
                    else if (sortedData.Any()) 
                        _openingBalance = sortedData.First().Balance - (sortedData.First().Credit - sortedData.First().Debit);
                    else 
                        _openingBalance = 0;

                    if (sortedData.Any()) 
                    {
                        _closingBalance = sortedData.Last().Balance;
                        // The whole sorted list is shown, including any Opening Balance row.
                        foreach (var entry in sortedData) StatementEntries.Add(entry);
                        HasStatementData = true;
                    }
                    else 
                    {
                        _closingBalance = _openingBalance;
                        SetError("No transactions found for the selected criteria.");
                        HasStatementData = false;
                    }
                }
                else 
                {
                    // A null body or an empty list is reported as no transactions, and both
                    // balances stay at zero from the reset above.
                    SetError("No transactions found for the selected criteria.");
                    HasStatementData = false;
                }
            }
            catch (Exception ex) 
            { 
                SetError("An error occurred: " + ex.Message); 
            }
            finally 
            { 
                SetBusy(false);
                // These are raised on every path, whether success, validation failure or
                // exception, because the balance fields are assigned without any notification of
                // their own.
                OnPropertyChanged(nameof(OpeningBalanceDisplay));
                OnPropertyChanged(nameof(ClosingBalanceDisplay));
            }
        }
    }
}
