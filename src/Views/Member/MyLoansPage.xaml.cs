/*
 * Binds the page to the injected view model and reloads the loans each time the page appears; an
 * exception from that load becomes the view model's error message.
 */
using SaccoMobileApp.ViewModels.Member;

namespace SaccoMobileApp.Views.Member;

public partial class MyLoansPage : ContentPage
{
    private readonly MyLoansViewModel _vm;

    public MyLoansPage(MyLoansViewModel vm)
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
            await _vm.LoadLoansAsync();
        }
        catch (Exception ex)
        {
            // async void cannot pass exceptions to the caller.
            _vm.ErrorMessage = "A critical error occurred: " + ex.Message;
        }
    }
}
