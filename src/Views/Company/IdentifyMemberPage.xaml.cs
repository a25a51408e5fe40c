/*
 * Identify page: binds the IdentifyMemberViewModel it is given.
 */
using SaccoMobileApp.ViewModels;

namespace SaccoMobileApp.Views.Company;

public partial class IdentifyMemberPage : ContentPage
{
    public IdentifyMemberPage(IdentifyMemberViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
