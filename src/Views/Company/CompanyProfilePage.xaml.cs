/*
 * Welcome page: binds CompanyProfileViewModel and asks its BrandService to load the brand if
 * needed each time the page appears, showing any failure as the view model's error.
 */
using SaccoMobileApp.ViewModels;

namespace SaccoMobileApp.Views.Company;

public partial class CompanyProfilePage : ContentPage
{
    private readonly CompanyProfileViewModel _vm;

    public CompanyProfilePage(CompanyProfileViewModel vm)
    {
        InitializeComponent();
        _vm = vm;
        BindingContext = vm;
    }

    /// <summary>
    /// Being async void, this has no caller to receive an exception, so the brand load is wrapped
    /// and any failure becomes the error text.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            await _vm.BrandService.LoadBrandIfNeededAsync();
        }
        catch (Exception ex)
        {
            _vm.ErrorMessage = "A critical error occurred: " + ex.Message;
        }
    }
}
