/*
 * Sacco choice page: binds the SelectSaccoViewModel it is given.
 */
using SaccoMobileApp.ViewModels;

namespace SaccoMobileApp.Views.Company;

public partial class SelectSaccoPage : ContentPage
{
    public SelectSaccoPage(SelectSaccoViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
