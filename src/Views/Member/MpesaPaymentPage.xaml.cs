using SaccoMobileApp.Models;
using SaccoMobileApp.ViewModels.Member;

namespace SaccoMobileApp.Views.Member;

public partial class MpesaPaymentPage : ContentPage
{
    private readonly MpesaPaymentViewModel _vm;

    public MpesaPaymentPage(MpesaPaymentViewModel vm)
    {
        InitializeComponent();
        // Filled before the binding context is set, so the bound SelectedType finds its item.
        PaymentTypePicker.ItemsSource = Enum.GetValues<PaymentType>();
        _vm = vm;
        BindingContext = _vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            await _vm.InitializeAsync();
        }
        catch (Exception ex)
        {
            // async void cannot pass exceptions to the caller.
            _vm.ErrorMessage = "A critical error occurred: " + ex.Message;
        }
    }

    /// <summary>
    /// Text that is not a Guid clears the id, so payment stays disabled until it is valid.
    /// </summary>
    private void OnApplicationIdTextChanged(object? sender, TextChangedEventArgs e)
    {
        _vm.RegistrationApplicationId = Guid.TryParse(e.NewTextValue?.Trim(), out var id) ? id : null;
    }
}
