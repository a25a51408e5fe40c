/*
 * Shows one loan through an injected view model that also serves as the binding context. Each time
 * the page appears it prepares payment details, reloads the loan and, when the view model's
 * FocusSection is "repay", scrolls to the repayment section.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using SaccoMobileApp.ViewModels.Member;
using System;

namespace SaccoMobileApp.Views.Member;

public partial class LoanDetailPage : ContentPage
{
    private readonly LoanDetailViewModel _vm;

    public LoanDetailPage(LoanDetailViewModel vm)
    {
        InitializeComponent();
        _vm = vm;
        BindingContext = _vm;
    }

    /// <summary>
    /// Being async void, this override cannot pass exceptions to its caller, so the catch below
    /// reports them through the view model instead.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        
        try 
        {
            // Initialize payment details
            await _vm.InitializePaymentDetailsAsync();
            
            // Load latest details
            await _vm.LoadLoanDetails();

            // Only scroll if the repayment section was requested
            if (_vm.FocusSection == "repay")
            {
                // The scroll is a UI operation, so it runs on the main thread once both loads have
                // finished.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    if (MainScroll != null && RepaymentSection != null)
                    {
                        await MainScroll.ScrollToAsync(RepaymentSection, ScrollToPosition.Start, true);
                    }
                });
            }
        }
        catch (Exception ex)
        {
            // Only the exception text reaches the page, through the view model's ErrorMessage.
            if (_vm != null) _vm.ErrorMessage = "A critical error occurred: " + ex.Message;
        }
    }
}
