/*
 * Loads the page's XAML, then binds it to the injected view model.
 */
using SaccoMobileApp.ViewModels.Login;

namespace SaccoMobileApp.Views.Login;

public partial class ActivateStep2Page : ContentPage
{
    public ActivateStep2Page(ActivateStep2ViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
