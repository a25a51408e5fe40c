/*
 * Builds the page's XAML-defined controls, then binds them to the supplied view model.
 */
using SaccoMobileApp.ViewModels.Login;

namespace SaccoMobileApp.Views.Login;

public partial class RegisterPage : ContentPage
{
    public RegisterPage(RegisterViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
