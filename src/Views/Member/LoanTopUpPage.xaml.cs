using SaccoMobileApp.ViewModels.Member;

namespace SaccoMobileApp.Views.Member;

public partial class LoanTopUpPage : ContentPage
{
    public LoanTopUpPage(LoanTopUpViewModel vm)
    {
        InitializeComponent();
        // The view model loads by itself once Shell fills its query properties.
        BindingContext = vm;
    }
}
