/*
 * Sets up the app's Shell navigation: the constructor registers string routes for company, login
 * and member pages, loads the XAML shell, then binds it to the supplied BrandService.
 */
using SaccoMobileApp.Services;
using SaccoMobileApp.Views.Company;
using SaccoMobileApp.Views.Login;
using SaccoMobileApp.Views.Member;
using Microsoft.Maui.Controls;

namespace SaccoMobileApp
{
    public partial class AppShell : Shell
    {
        public AppShell(BrandService brandService)
        {
            // Routes are registered before the XAML shell loads; Routing.RegisterRoute is static,
            // so these names apply app-wide, not just to this instance.
            RegisterRoutes();
            InitializeComponent();

            // Expose BrandService as the shell's binding context
            BindingContext = brandService;
        }

        /// <summary>
        /// Each entry maps a route string to a page type, so navigating with that string builds the
        /// page and pushes it onto the navigation stack.
        /// </summary>
        private void RegisterRoutes()
        {
            // Company flow
            Routing.RegisterRoute("IdentifyMemberPage", typeof(IdentifyMemberPage));
            Routing.RegisterRoute("selectsacco", typeof(SelectSaccoPage));
            Routing.RegisterRoute("CompanyProfile", typeof(CompanyProfilePage));

            // Login
            Routing.RegisterRoute("memberlogin", typeof(MemberLoginPage));
            Routing.RegisterRoute("otp", typeof(OtpPage));
            // Activation and PIN reset each span two routes, one page per step.
            Routing.RegisterRoute("activatestep1", typeof(ActivateStep1Page));
            Routing.RegisterRoute("activatestep2", typeof(ActivateStep2Page));
            Routing.RegisterRoute("pinresetstep1", typeof(PinResetStep1Page));
            Routing.RegisterRoute("pinresetstep2", typeof(PinResetStep2Page));
            Routing.RegisterRoute("RegisterPage", typeof(RegisterPage));
            Routing.RegisterRoute("RegistrationPaymentPage", typeof(RegistrationPaymentPage));

            // Member inner pages
            Routing.RegisterRoute("statement", typeof(StatementPage));
            Routing.RegisterRoute("applyloan", typeof(ApplyLoanPage));
            Routing.RegisterRoute("mpesapayment", typeof(MpesaPaymentPage));
            Routing.RegisterRoute("LoanDetailPage", typeof(LoanDetailPage));
            Routing.RegisterRoute("LoanTopUpPage", typeof(LoanTopUpPage));
        }
    }
}
