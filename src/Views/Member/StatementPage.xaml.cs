/*
 * Binds the page to the injected view model and runs InitializeAsync each time the page appears;
 * an exception from it becomes the view model's error message.
 */
using SaccoMobileApp.ViewModels.Member;

namespace SaccoMobileApp.Views.Member;

public partial class StatementPage : ContentPage
{
    private readonly StatementViewModel _vm;

    public StatementPage(StatementViewModel vm)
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
            await _vm.InitializeAsync();
        }
        catch (Exception ex)
        {
            // async void cannot pass exceptions to the caller.
            _vm.ErrorMessage = "A critical error occurred: " + ex.Message;
        }
    }
}
