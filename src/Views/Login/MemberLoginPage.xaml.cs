using SaccoMobileApp.ViewModels.Login;

namespace SaccoMobileApp.Views.Login;

public partial class MemberLoginPage : ContentPage
{
    private readonly MemberLoginViewModel _vm;

    public MemberLoginPage(MemberLoginViewModel vm)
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
            await _vm.LoadBrandIfNeeded();
        }
        catch (Exception ex)
        {
            // async void cannot pass exceptions to the caller, so a failure is shown on the page.
            _vm.ErrorMessage = "A critical error occurred: " + ex.Message;
        }
    }
}
