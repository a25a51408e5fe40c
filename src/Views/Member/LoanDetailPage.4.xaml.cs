using SaccoMobileApp.ViewModels.Member;

namespace SaccoMobileApp.Views.Member;

public partial class LoanDetailPage : ContentPage
{
    /// <summary>
    /// The page's XAML bindings resolve against the view model passed in here.
    /// </summary>
    public LoanDetailPage(LoanDetailViewModel vm)
    { InitializeComponent(); BindingContext = vm; }
}
