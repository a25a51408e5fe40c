/*
 * First activation page: binds the ActivateStep1ViewModel it is given.
 */
using SaccoMobileApp.ViewModels.Login;

namespace SaccoMobileApp.Views.Login;

public partial class ActivateStep1Page : ContentPage
{
    public ActivateStep1Page(ActivateStep1ViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
