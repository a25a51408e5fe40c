/*
 * Binds the page to its injected view model and sends hardware back presses to that view model's
 * login command.
 */
using SaccoMobileApp.ViewModels.Login;

namespace SaccoMobileApp.Views.Login;

public partial class RegistrationPaymentPage : ContentPage
{
    public RegistrationPaymentPage(RegistrationPaymentViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override bool OnBackButtonPressed()
    {
        (BindingContext as RegistrationPaymentViewModel)?.GoToLoginCommand.Execute(null);
        // Returning true marks the press as handled, so the default back navigation does not also
        // run.
        return true;
    }
}
