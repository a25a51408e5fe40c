/*
 * Exercises a member's loan screens on the shared app: the loan list and detail, STK repayments,
 * checking and submitting guarantors, topping up and new applications. The figures follow the
 * server's rules. A guarantor may pledge deposits not already pledged on uncleared loans. A
 * product's limit is deposits times its multiplier, less balances owed on disbursed loans of other
 * products, capped at its ceiling. New loans start as PendingGuarantors and the limit counts only
 * disbursed loans, so the loans added here change no other test's limit.
 */
using SaccoMobileApp.Views.Member;
using Xunit;

namespace SaccoMobileApp.Tests;

/// <summary>
/// Member screens, loans: My Loans and a loan's detail, repaying, adding guarantors, topping up
/// and applying. Jane (M001) logs in for each test; tests that add to the server's data assert
/// only on what they added, so they hold in any order.
/// </summary>
[Collection("App")]
public class MemberLoanTests(AppFixture app)
{
    /// <summary>
    /// The status keeps this line unique after top-ups add further Development Loan lines, which
    /// are PendingGuarantors.
    /// </summary>
    private const string DevLoan = "Development Loan | Disbursed";      // 101: balance 90,000
    /// <summary>
    /// Amount 30,000.00 matches neither the 123,000.00 nor the 23,000.00 pending loans other tests
    /// add, so Tap still opens this one.
    /// </summary>
    private const string PendingLoan = "PendingGuarantors | Amount: 30,000.00"; // 102

    /// <summary>Logs Jane in and opens the loan whose line in My Loans contains the text.</summary>
    private async Task OpenLoan(string line)
    {
        await app.LogInAsync();
        await app.Phone.Do("go //MyLoansPage");
        await app.Tap(line);
        Assert.IsType<LoanDetailPage>(app.Phone.CurrentPage);
    }

    [Fact]
    public async Task MyLoans_OpenALoan_ShowsItsSummaryStatementAndGuarantors()
    {
        await app.LogInAsync();
        await app.Phone.Do("go //MyLoansPage");
        // The disbursed loan shows its balance; the cleared one is matched by amount alone.
        app.Phone.Find("item: Development Loan | Disbursed | Amount: 150,000.00 | Balance: 90,000.00");
        app.Phone.Find("item: Emergency Loan | Cleared | Amount: 20,000.00");

        await app.Tap(DevLoan);

        Assert.IsType<LoanDetailPage>(app.Phone.CurrentPage);
        app.Phone.Find("KES 150,000.00");
        app.Phone.Find("Loan disbursement |");
        // A statement row with debit 0.00, credit 10,000.00 and running balance 90,000.00;
        // Loan.Balance sums debits less credits.
        app.Phone.Find("| 0.00 | 10,000.00 | 90,000.00");
        app.Phone.Find("item: Peter Otieno | Approved | Member No: M002 | Amount: KES 40,000.00");
        app.Phone.Find("Guarantors cannot be added because loan status is Disbursed.");
        app.Phone.Find("button \"Top-Up This Loan\"");
    }

    [Fact]
    public async Task ClearedLoan_OffersNeitherRepaymentNorTopUp()
    {
        await OpenLoan("Emergency Loan | Cleared");

        app.Phone.Find("No repayment required. Current status: Cleared.");
        var page = app.Phone.Show();
        Assert.DoesNotContain("Pay Loan", page);
        Assert.DoesNotContain("Top-Up", page);
    }

    [Fact]
    public async Task Repay_AmountWithThePhoneFromStorage_ShowsTheStkPushMessage()
    {
        await OpenLoan(DevLoan);
        app.Phone.Find("entry \"e.g 0712345678\": 0712345678");

        await app.Type("Enter amount to pay", "5000");
        Assert.Null(await app.Tap("button \"Pay Loan\""));

        app.Phone.Find("STK Push for KES 5,000.00 sent to 0712345678. Please enter your PIN");
        // Once the prompt is sent, Pay Loan is disabled.
        app.Phone.Find("button \"Pay Loan\" (disabled)");
    }

    [Fact]
    public async Task Repay_MoreThanTheBalance_ShowsTheServersRefusal()
    {
        await OpenLoan(DevLoan);

        // 95,000 is 5,000 over the 90,000 balance, so the server refuses and no prompt is sent.
        await app.Type("Enter amount to pay", "95000");
        await app.Tap("button \"Pay Loan\"");

        app.Phone.Find("The amount exceeds the loan balance of 90,000.00.");
        Assert.DoesNotContain("STK Push for", app.Phone.Show());
    }

    [Fact]
    public async Task Guarantor_CheckAddAndSubmit_ShowsThemAmongTheCurrentGuarantors()
    {
        await OpenLoan(PendingLoan);

        await app.Type("Guarantor Phone", "0733000222");
        await app.Tap("button \"Check Eligibility\"");
        // The figure is the member's free deposits: deposits less pledges on loans neither Cleared
        // nor Rejected, leaving out declined pledges.
        app.Phone.Find("Mary Akinyi (M003) is eligible to guarantee up to 30,000.00 KES.");
        await app.Type("Guarantor Amount", "20000");
        await app.Tap("button \"Add Guarantor To List\"");
        app.Phone.Find("item: Add M003 for KES 20,000.00");
        await app.Tap("button \"Submit All Guarantors\"");

        app.Phone.Find("1 guarantor(s) added.");
        // Once submitted, the guarantor shows as Pending on the loan and leaves the list still to
        // add.
        app.Phone.Find("item: Mary Akinyi | Pending | Member No: M003 | Amount: KES 20,000.00");
        Assert.DoesNotContain("item: Add M003", app.Phone.Show());
    }

    [Fact]
    public async Task Guarantor_UnknownPhoneOrOverTheirLimit_IsNotAdded()
    {
        await OpenLoan(PendingLoan);

        await app.Type("Guarantor Phone", "0799999999");
        await app.Tap("button \"Check Eligibility\"");
        app.Phone.Find("No member of Umoja Sacco has this phone number.");
        // With no member found, adding stays disabled.
        app.Phone.Find("button \"Add Guarantor To List\" (disabled)");

        // Peter has 80,000 in deposits, 40,000 of them guaranteeing loan 101.
        await app.Type("Guarantor Phone", "0722000111");
        await app.Tap("button \"Check Eligibility\"");
        // 80,000 less the 40,000 pledged on loan 101 leaves 40,000 free.
        app.Phone.Find("Peter Otieno (M002) is eligible to guarantee up to 40,000.00 KES.");
        // One over the free amount.
        await app.Type("Guarantor Amount", "40001");
        await app.Tap("button \"Add Guarantor To List\"");

        app.Phone.Find("Amount cannot exceed 40,000.00 KES.");
        Assert.DoesNotContain("item: Add M002", app.Phone.Show());
        app.Phone.Find("button \"Submit All Guarantors\" (disabled)");
    }

    [Fact]
    public async Task TopUp_NewTotalAndPeriod_SubmitsAndListsTheNewApplication()
    {
        await OpenLoan(DevLoan);
        await app.Tap("button \"Top-Up This Loan\"");

        Assert.IsType<LoanTopUpPage>(app.Phone.CurrentPage);
        app.Phone.Find("Topping up DEV");
        app.Phone.Find("Current balance: KES 90,000.00");
        // A top-up is held to its own product's limit: Eligible subtracts only other products'
        // balances, so the 90,000 owed on this loan does not lower it.
        app.Phone.Find("Maximum eligible: KES 240,000.00");
        await app.Type("New total amount", "123000");
        // Cash is the new total less the balance: 123,000 - 90,000 = 33,000.
        app.Phone.Find("This will give you 33,000.00 KES in cash.");
        await app.Type("Repayment period", "24");
        await app.Tap("button \"Submit\"");

        app.Phone.Find("Top-up application received: 33,000.00 after clearing the balance of 90,000.00.");
        await app.Phone.Do("wait 3");
        // After the confirmation the app returns to My Loans by itself.
        Assert.IsType<MyLoansPage>(app.Phone.CurrentPage);
        app.Phone.Find("item: Development Loan | PendingGuarantors | Amount: 123,000.00");
    }

    [Fact]
    public async Task TopUp_TotalOverTheMaximum_IsRefused()
    {
        await OpenLoan(DevLoan);
        await app.Tap("button \"Top-Up This Loan\"");

        await app.Type("New total amount", "240001");
        // The page warns as soon as the total passes 240,000; Submit then brings the server's
        // refusal.
        app.Phone.Find("Amount exceeds maximum of 240,000.00 KES.");
        await app.Tap("button \"Submit\"");

        app.Phone.Find("New amount cannot exceed the maximum eligible of 240,000.00.");
        await app.Phone.Do("wait 3");
        Assert.IsType<LoanTopUpPage>(app.Phone.CurrentPage);
    }

    [Fact]
    public async Task ApplyLoan_ProductAmountAndPeriod_NewLoanShowsAsPendingGuarantors()
    {
        await app.LogInAsync();
        await app.Tap("button \"Apply for a Loan\"");
        Assert.IsType<ApplyLoanPage>(app.Phone.CurrentPage);

        // Index 1 selects Emergency Loan, as the next line confirms.
        await app.Phone.Do($"pick {app.Phone.Find("picker \"Select loan product\"")} 1");
        app.Phone.Find("Emergency Loan  [");
        // Jane's 80,000 deposits x 2, less the 90,000 she owes on her Development Loan.
        app.Phone.Find("Maximum eligible: KES 70,000.00");
        await app.Type("Amount", "23000");
        await app.Type("Repayment period", "6");
        await app.Tap("button \"Submit Application\"");

        app.Phone.Find("Loan application received.");
        await app.Phone.Do("wait 3");
        Assert.IsType<DashboardPage>(app.Phone.CurrentPage);
        await app.Phone.Do("go //MyLoansPage");
        app.Phone.Find("item: Emergency Loan | PendingGuarantors | Amount: 23,000.00");
    }

    [Fact]
    public async Task ApplyLoan_OverTheProductsAmountOrPeriod_IsRefused()
    {
        await app.LogInAsync();
        await app.Tap("button \"Apply for a Loan\"");
        await app.Phone.Do($"pick {app.Phone.Find("picker \"Select loan product\"")} 1");

        // One over the 70,000 limit.
        await app.Type("Amount", "70001");
        await app.Tap("button \"Submit Application\"");
        app.Phone.Find("Amount cannot exceed the maximum eligible of 70,000.00.");

        await app.Type("Amount", "20000");
        // One month over the product's longest period of 12.
        await app.Type("Repayment period", "13");
        await app.Tap("button \"Submit Application\"");
        app.Phone.Find("Period must be between 1 and 12 months.");
        // Both refusals keep the form open.
        Assert.IsType<ApplyLoanPage>(app.Phone.CurrentPage);
    }
}
