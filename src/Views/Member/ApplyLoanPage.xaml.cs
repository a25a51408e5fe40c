/*
 * Shows a page bound to the injected view model and, each time it appears, loads the eligible
 * products; an exception from that load becomes the view model's error message.
 */
using SaccoMobileApp.ViewModels.Member;

namespace SaccoMobileApp.Views.Member;

public partial class ApplyLoanPage : ContentPage
{
    private readonly ApplyLoanViewModel _vm;

    public ApplyLoanPage(ApplyLoanViewModel vm)
    {
        InitializeComponent();
        _vm = vm;
        BindingContext = _vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            await _vm.LoadEligibleProductsAsync();
        }
        catch (Exception ex)
        {
            // async void cannot pass exceptions to the caller.
            _vm.ErrorMessage = "A critical error occurred: " + ex.Message;
        }
    }
}
