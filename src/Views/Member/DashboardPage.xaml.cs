/*
 * Binds the dashboard page to the injected view model and reloads it through LoadAsync each time
 * the page appears; an exception from the load becomes its error message.
 */
using SaccoMobileApp.ViewModels.Member;

namespace SaccoMobileApp.Views.Member;

public partial class DashboardPage : ContentPage
{
    private readonly DashboardViewModel _vm;

    public DashboardPage(DashboardViewModel vm)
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
            await _vm.LoadAsync();
        }
        catch (Exception ex)
        {
            // async void cannot pass exceptions to the caller.
            _vm.ErrorMessage = "A critical error occurred: " + ex.Message;
        }
    }
}
