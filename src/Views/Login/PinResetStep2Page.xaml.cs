/*
 * Loads the page's XAML and binds it to the injected view model.
 */
using SaccoMobileApp.ViewModels.Login;

namespace SaccoMobileApp.Views.Login;

public partial class PinResetStep2Page : ContentPage
{
    public PinResetStep2Page(PinResetStep2ViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
