using SaccoMobileApp.ViewModels.Login;

namespace SaccoMobileApp.Views.Login;

public partial class PinResetStep1Page : ContentPage
{
    private readonly PinResetStep1ViewModel _vm;

    public PinResetStep1Page(PinResetStep1ViewModel vm)
    {
        InitializeComponent();
        _vm = vm;
        BindingContext = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            await _vm.LoadPhoneNumberAsync();
        }
        catch (Exception ex)
        {
            // async void cannot pass exceptions to the caller, so a failure is shown on the page.
            _vm.ErrorMessage = "A critical error occurred: " + ex.Message;
        }
    }
}
