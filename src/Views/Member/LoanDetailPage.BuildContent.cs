/*
 * Builds the loan detail screen in code as one vertical, scrollable stack whose labels, entries,
 * buttons and lists are bound by property name to a LoanDetailViewModel. The bindings name no
 * source, so they resolve against the page's BindingContext, which the child views inherit. The
 * constructor runs the generated XAML setup first and then BuildContent, which replaces the page
 * Content at its last step. Most visibility is driven by boolean view-model flags. Message labels
 * instead use a shared converter that shows a label only while its bound text is non-blank.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using SaccoMobileApp.ViewModels.Member;

namespace SaccoMobileApp.Views.Member
{
    [XamlFilePath("Views\\Member\\LoanDetailPage.xaml")]
    public partial class LoanDetailPage : ContentPage
    {
        /// <summary>
        /// Shared by every message label on the page. The converter keeps no state, so one static
        /// instance serves all bindings.
        /// </summary>
        private static readonly IValueConverter HasText = new HasTextConverter();

        public LoanDetailPage()
        {
            // Runs before BuildContent. Any Content set by the XAML is overwritten when
            // BuildContent assigns the ScrollView.
            InitializeComponent();
            BuildContent();
        }

        private void BuildContent()
        {
            var errorLabel = new Label();
            errorLabel.SetBinding(Label.TextProperty, nameof(LoanDetailViewModel.ErrorMessage));
            // Visibility is derived from the same text: null, empty or whitespace-only messages
            // such as "  " give false, so no blank red line is left on screen.
            errorLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(LoanDetailViewModel.ErrorMessage), converter: HasText);

            var successLabel = new Label();
            successLabel.SetBinding(Label.TextProperty, nameof(LoanDetailViewModel.SuccessMessage));
            successLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(LoanDetailViewModel.SuccessMessage), converter: HasText);

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(LoanDetailViewModel.IsBusy));
            // Both the spinner's running state and its visibility follow IsBusy, so the indicator
            // takes no layout space while idle.
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(LoanDetailViewModel.IsBusy));

            var loanTypeLabel = new Label();
            loanTypeLabel.SetBinding(Label.TextProperty, nameof(LoanDetailViewModel.LoanTypeName));

            var loanAmountLabel = new Label();
            // The N2 format gives group separators and two decimals, for example 1500 becomes
            // "1,500.00" under an en-US-style culture. The actual separators follow the culture
            // the binding uses.
            loanAmountLabel.SetBinding(Label.TextProperty, nameof(LoanDetailViewModel.LoanAmount), stringFormat: "{0:N2}");

            var loanStatusLabel = new Label();
            loanStatusLabel.SetBinding(Label.TextProperty, nameof(LoanDetailViewModel.LoanStatus));

            var topUpSection = new VerticalStackLayout();
            topUpSection.SetBinding(VisualElement.IsVisibleProperty, nameof(LoanDetailViewModel.IsTopUpEligible));

            var topUpButton = new Button { Text = "Top Up" };
            topUpButton.SetBinding(Button.CommandProperty, nameof(LoanDetailViewModel.GoToTopUpCommand));
            topUpButton.SetBinding(VisualElement.IsVisibleProperty, nameof(LoanDetailViewModel.IsTopUpEligible));
            // The button is disabled while IsNotBusy is false, which keeps the top-up navigation
            // from starting during a running operation.
            topUpButton.SetBinding(VisualElement.IsEnabledProperty, nameof(LoanDetailViewModel.IsNotBusy));
            topUpSection.Children.Add(topUpButton);

            var repaymentSection = new VerticalStackLayout();
            repaymentSection.SetBinding(VisualElement.IsVisibleProperty, nameof(LoanDetailViewModel.IsRepaymentAvailable));

            var repaymentHeader = new Label { Text = "Repayment" };
            repaymentHeader.SetBinding(VisualElement.IsVisibleProperty, nameof(LoanDetailViewModel.IsRepaymentAvailable));

            var paymentAmountEntry = new Entry { Keyboard = Keyboard.Numeric };
            // TwoWay pushes typed text back into PaymentAmount. Keyboard.Numeric only selects the
            // soft keyboard and does not stop other characters from reaching the property.
            paymentAmountEntry.SetBinding(Entry.TextProperty, nameof(LoanDetailViewModel.PaymentAmount), BindingMode.TwoWay);

            var paymentPhoneEntry = new Entry { Keyboard = Keyboard.Telephone };
            paymentPhoneEntry.SetBinding(Entry.TextProperty, nameof(LoanDetailViewModel.PaymentPhoneNumber), BindingMode.TwoWay);

            var payButton = new Button { Text = "Pay" };
            // The Pay button sends the payment through PayLoanCommand. The command reads the
            // amount and phone number from the two entries above through their two-way bindings.
            payButton.SetBinding(Button.CommandProperty, nameof(LoanDetailViewModel.PayLoanCommand));
            payButton.SetBinding(VisualElement.IsEnabledProperty, nameof(LoanDetailViewModel.IsNotBusy));

            var paymentErrorLabel = new Label();
            paymentErrorLabel.SetBinding(Label.TextProperty, nameof(LoanDetailViewModel.PaymentErrorMessage));
            paymentErrorLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(LoanDetailViewModel.PaymentErrorMessage), converter: HasText);

            var paymentSuccessLabel = new Label();
            paymentSuccessLabel.SetBinding(Label.TextProperty, nameof(LoanDetailViewModel.PaymentSuccessMessage));

            repaymentSection.Children.Add(repaymentHeader);
            repaymentSection.Children.Add(paymentAmountEntry);
            repaymentSection.Children.Add(paymentPhoneEntry);
            repaymentSection.Children.Add(payButton);
            repaymentSection.Children.Add(paymentErrorLabel);
            repaymentSection.Children.Add(paymentSuccessLabel);

            // A one-unit-high BoxView acts as a divider under the repayment block. It shares that
            // block's visibility flag, so it disappears along with the section.
            var repaymentFooter = new BoxView { HeightRequest = 1 };
            repaymentFooter.SetBinding(VisualElement.IsVisibleProperty, nameof(LoanDetailViewModel.IsRepaymentAvailable));

            var statementSection = new VerticalStackLayout();
            // The statement header and list are shown only while HasLoanStatementData is true,
            // whatever LoanStatementLines holds.
            statementSection.SetBinding(VisualElement.IsVisibleProperty, nameof(LoanDetailViewModel.HasLoanStatementData));

            var statementHeader = new Label { Text = "Statement" };
            statementHeader.SetBinding(VisualElement.IsVisibleProperty, nameof(LoanDetailViewModel.HasLoanStatementData));

            // The guarantor list stands outside statementSection, so a loan with guarantors but no
            // statement lines still shows them.
            var statementLines = new CollectionView();
            statementLines.SetBinding(ItemsView.ItemsSourceProperty, nameof(LoanDetailViewModel.LoanStatementLines));

            var guarantors = new CollectionView();
            guarantors.SetBinding(ItemsView.ItemsSourceProperty, nameof(LoanDetailViewModel.ExistingGuarantors));

            statementSection.Children.Add(statementHeader);
            statementSection.Children.Add(statementLines);

            var guarantorRestrictionLabel = new Label();
            guarantorRestrictionLabel.SetBinding(Label.TextProperty, nameof(LoanDetailViewModel.GuarantorRestrictionMessage));
            // The restriction text appears only when the view model supplies a non-blank message,
            // the same rule as the other message labels.
            guarantorRestrictionLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(LoanDetailViewModel.GuarantorRestrictionMessage), converter: HasText);

            var guarantorSection = new VerticalStackLayout();
            guarantorSection.SetBinding(VisualElement.IsVisibleProperty, nameof(LoanDetailViewModel.IsGuarantorAdditionAllowed));

            var bottomErrorLabel = new Label();
            // These labels bind to the same ErrorMessage and SuccessMessage as the top pair. A
            // message is therefore visible at both ends of a long, scrolled page.
            bottomErrorLabel.SetBinding(Label.TextProperty, nameof(LoanDetailViewModel.ErrorMessage));
            bottomErrorLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(LoanDetailViewModel.ErrorMessage), converter: HasText);

            var bottomSuccessLabel = new Label();
            bottomSuccessLabel.SetBinding(Label.TextProperty, nameof(LoanDetailViewModel.SuccessMessage));
            bottomSuccessLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(LoanDetailViewModel.SuccessMessage), converter: HasText);

            // The order of the Children.Add calls below sets the top-to-bottom order on screen.
            // Padding and Spacing apply to that whole stack.
            var root = new VerticalStackLayout { Padding = 16, Spacing = 8 };
            root.Children.Add(errorLabel);
            root.Children.Add(successLabel);
            root.Children.Add(busyIndicator);
            root.Children.Add(loanTypeLabel);
            root.Children.Add(loanAmountLabel);
            root.Children.Add(loanStatusLabel);
            root.Children.Add(topUpSection);
            root.Children.Add(repaymentSection);
            root.Children.Add(repaymentFooter);
            root.Children.Add(statementSection);
            root.Children.Add(guarantors);
            root.Children.Add(guarantorRestrictionLabel);
            root.Children.Add(guarantorSection);
            root.Children.Add(bottomErrorLabel);
            root.Children.Add(bottomSuccessLabel);

            // Wrapping the stack in a ScrollView lets the page scroll once the sections, lists and
            // messages outgrow the screen height.
            Content = new ScrollView { Content = root };
        }

        /// <summary>
        /// Turns any bound value into a visibility flag. Non-string values, as well as null, count
        /// as having no text.
        /// </summary>
        private sealed class HasTextConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The "as string" cast yields null for non-strings. IsNullOrWhiteSpace then treats
                // null, "" and whitespace alike, so only real text returns true.
                return !string.IsNullOrWhiteSpace(value as string);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Returns null because the converter is used only on one-way visibility bindings
                // and nothing is ever converted back.
                return null;
            }
        }
    }
}
