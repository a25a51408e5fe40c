/*
 * Builds the loan detail page's view tree in code: a scrolling stack of messages, loan summary,
 * top-up, repayment form, statement and guarantor sections, with text, visibility and commands
 * bound by name to the binding context. Two elements are registered in the page's name scope and
 * kept in fields.
 */
namespace SaccoMobileApp.Views.Member;

using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using SaccoMobileApp.Helpers;

public partial class LoanDetailPage : global::Microsoft.Maui.Controls.ContentPage
{
	private ScrollView MainScroll;
	private Label RepaymentSection;

	[MemberNotNull("MainScroll")]
	[MemberNotNull("RepaymentSection")]
	private void InitializeComponent()
	{
		var stringToBoolConverter = new StringToBoolConverter();
		var inverseBoolConverter = new InverseBoolConverter();
		var statusColorConverter = new StatusColorConverter();

		var mainScroll = new ScrollView();
		var content = new VerticalStackLayout { Padding = new Thickness(16), Spacing = 16 };
		var repaymentSection = new Label
		{
			Text = "Make a Repayment",
			FontAttributes = FontAttributes.Bold,
			FontSize = 16
		};

		var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
		NameScope.SetNameScope(this, nameScope);
		nameScope.RegisterName("MainScroll", mainScroll);
		if (mainScroll.StyleId is null)
			mainScroll.StyleId = "MainScroll";
		nameScope.RegisterName("RepaymentSection", repaymentSection);
		if (repaymentSection.StyleId is null)
			repaymentSection.StyleId = "RepaymentSection";

		MainScroll = mainScroll;
		RepaymentSection = repaymentSection;

		Resources = new ResourceDictionary
		{
			{ "StringToBoolConverter", stringToBoolConverter },
			{ "InverseBoolConverter", inverseBoolConverter },
			{ "StatusColor", statusColorConverter }
		};
		Title = "Loan Details";
		Shell.SetNavBarIsVisible(this, true);

		// Messages and busy indicator
		var errorLabel = new Label { TextColor = Colors.Red, HorizontalOptions = LayoutOptions.Center };
		errorLabel.SetBinding(Label.TextProperty, new Binding("ErrorMessage"));
		errorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ErrorMessage", converter: stringToBoolConverter));
		content.Children.Add(errorLabel);

		var successLabel = new Label { TextColor = Colors.Green, HorizontalOptions = LayoutOptions.Center };
		successLabel.SetBinding(Label.TextProperty, new Binding("SuccessMessage"));
		successLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SuccessMessage", converter: stringToBoolConverter));
		content.Children.Add(successLabel);

		var busyIndicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center };
		busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy"));
		busyIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));
		content.Children.Add(busyIndicator);

		// Loan summary
		content.Children.Add(new Label { Text = "Loan Details", FontAttributes = FontAttributes.Bold, FontSize = 20 });

		var summaryGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Star)),
			RowDefinitions = new RowDefinitionCollection(
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto)),
			ColumnSpacing = 8,
			RowSpacing = 4
		};
		AddToGrid(summaryGrid, new Label { Text = "Product:", FontAttributes = FontAttributes.Bold }, 0, 0);
		var loanTypeLabel = new Label();
		loanTypeLabel.SetBinding(Label.TextProperty, new Binding("LoanTypeName"));
		AddToGrid(summaryGrid, loanTypeLabel, 1, 0);
		AddToGrid(summaryGrid, new Label { Text = "Amount:", FontAttributes = FontAttributes.Bold }, 0, 1);
		var loanAmountLabel = new Label();
		loanAmountLabel.SetBinding(Label.TextProperty, new Binding("LoanAmount", stringFormat: "KES {0:N2}"));
		AddToGrid(summaryGrid, loanAmountLabel, 1, 1);
		AddToGrid(summaryGrid, new Label { Text = "Status:", FontAttributes = FontAttributes.Bold }, 0, 2);
		var loanStatusLabel = new Label();
		loanStatusLabel.SetBinding(Label.TextProperty, new Binding("LoanStatus"));
		AddToGrid(summaryGrid, loanStatusLabel, 1, 2);
		content.Children.Add(summaryGrid);

		// Top-up
		var topUpLabel = new Label { Text = "Loan Top-Up", FontAttributes = FontAttributes.Bold, FontSize = 16 };
		topUpLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTopUpEligible"));
		content.Children.Add(topUpLabel);

		var topUpButton = new Button
		{
			Text = "Top-Up This Loan",
			BackgroundColor = Colors.MediumPurple,
			TextColor = Colors.White,
			Margin = new Thickness(0, 10, 0, 0)
		};
		topUpButton.SetBinding(Button.CommandProperty, new Binding("GoToTopUpCommand"));
		topUpButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTopUpEligible"));
		topUpButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsNotBusy"));
		content.Children.Add(topUpButton);

		content.Children.Add(CreateSeparator());

		// Repayment
		repaymentSection.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRepaymentAvailable"));
		content.Children.Add(repaymentSection);

		var repaymentFrame = new Frame { Padding = new Thickness(10), CornerRadius = 8f };
		repaymentFrame.SetAppThemeColor(Microsoft.Maui.Controls.Frame.BorderColorProperty, Colors.LightGray, Colors.DarkGray);
		repaymentFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRepaymentAvailable"));

		var repaymentLayout = new VerticalStackLayout { Spacing = 8 };
		repaymentLayout.Children.Add(new Label { Text = "Amount (KES)", FontSize = 12 });

		var paymentAmountEntry = new Entry { Placeholder = "Enter amount to pay", Keyboard = Keyboard.Numeric };
		paymentAmountEntry.SetBinding(Entry.TextProperty, new Binding("PaymentAmount", BindingMode.TwoWay));
		repaymentLayout.Children.Add(paymentAmountEntry);

		repaymentLayout.Children.Add(new Label
		{
			Text = "Phone Number for STK Push",
			FontSize = 12,
			Margin = new Thickness(0, 5, 0, 0)
		});

		var paymentPhoneEntry = new Entry { Placeholder = "e.g 0712345678", Keyboard = Keyboard.Telephone };
		paymentPhoneEntry.SetBinding(Entry.TextProperty, new Binding("PaymentPhoneNumber", BindingMode.TwoWay));
		repaymentLayout.Children.Add(paymentPhoneEntry);

		var payLoanButton = new Button { Text = "Pay Loan", Margin = new Thickness(0, 10, 0, 0) };
		payLoanButton.SetBinding(Button.CommandProperty, new Binding("PayLoanCommand"));
		payLoanButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsNotBusy"));
		repaymentLayout.Children.Add(payLoanButton);

		var paymentErrorLabel = new Label { TextColor = Colors.Red, HorizontalOptions = LayoutOptions.Center };
		paymentErrorLabel.SetBinding(Label.TextProperty, new Binding("PaymentErrorMessage"));
		paymentErrorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("PaymentErrorMessage", converter: stringToBoolConverter));
		repaymentLayout.Children.Add(paymentErrorLabel);

		repaymentFrame.Content = repaymentLayout;
		content.Children.Add(repaymentFrame);

		var paymentSuccessLabel = new Label
		{
			FontSize = 12,
			TextColor = Colors.Gray,
			HorizontalOptions = LayoutOptions.Center
		};
		paymentSuccessLabel.SetBinding(Label.TextProperty, new Binding("PaymentSuccessMessage"));
		paymentSuccessLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("PaymentSuccessMessage", converter: stringToBoolConverter));
		content.Children.Add(paymentSuccessLabel);

		content.Children.Add(CreateSeparator());

		// Loan statement
		content.Children.Add(new Label { Text = "Loan Statement", FontAttributes = FontAttributes.Bold, FontSize = 16 });

		var statementHeader = new Grid
		{
			ColumnDefinitions = CreateStatementColumns(),
			Padding = new Thickness(5, 0)
		};
		statementHeader.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasLoanStatementData"));
		AddToGrid(statementHeader, new Label { Text = "Description", FontAttributes = FontAttributes.Bold, FontSize = 12 }, 0, 0);
		AddToGrid(statementHeader, new Label { Text = "Debit", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.End, FontSize = 12 }, 1, 0);
		AddToGrid(statementHeader, new Label { Text = "Credit", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.End, FontSize = 12 }, 2, 0);
		AddToGrid(statementHeader, new Label { Text = "Balance", FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.End, FontSize = 12 }, 3, 0);
		content.Children.Add(statementHeader);

		var statementSeparator = CreateSeparator();
		statementSeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasLoanStatementData"));
		content.Children.Add(statementSeparator);

		var statementList = new CollectionView { EmptyView = "No statement lines found for this loan." };
		statementList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("LoanStatementLines"));
		statementList.ItemTemplate = new DataTemplate(CreateStatementRow);
		content.Children.Add(statementList);

		content.Children.Add(CreateSeparator());

		// Existing guarantors
		content.Children.Add(new Label { Text = "Current Guarantors", FontAttributes = FontAttributes.Bold, FontSize = 16 });

		var guarantorList = new CollectionView { EmptyView = "No guarantors have been added yet." };
		guarantorList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("ExistingGuarantors"));
		guarantorList.ItemTemplate = CreateGuarantorTemplate();
		content.Children.Add(guarantorList);

		content.Children.Add(CreateSeparator());

		// New guarantors
		var guarantorSection = new VerticalStackLayout { Spacing = 8 };

		var restrictionLabel = new Label
		{
			FontSize = 12,
			TextColor = Colors.Gray,
			HorizontalOptions = LayoutOptions.Center
		};
		restrictionLabel.SetBinding(Label.TextProperty, new Binding("GuarantorRestrictionMessage"));
		restrictionLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("GuarantorRestrictionMessage", converter: stringToBoolConverter));
		guarantorSection.Children.Add(restrictionLabel);

		var addGuarantorLayout = new VerticalStackLayout { Spacing = 8 };
		addGuarantorLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsGuarantorAdditionAllowed"));

		addGuarantorLayout.Children.Add(new Label { Text = "Add New Guarantor", FontAttributes = FontAttributes.Bold, FontSize = 16 });

		var guarantorErrorLabel = new Label { FontSize = 12, TextColor = Colors.Red };
		guarantorErrorLabel.SetBinding(Label.TextProperty, new Binding("ErrorMessage"));
		guarantorErrorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ErrorMessage", converter: stringToBoolConverter));
		addGuarantorLayout.Children.Add(guarantorErrorLabel);

		var guarantorSuccessLabel = new Label { FontSize = 12, TextColor = Colors.Green };
		guarantorSuccessLabel.SetBinding(Label.TextProperty, new Binding("SuccessMessage"));
		guarantorSuccessLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SuccessMessage", converter: stringToBoolConverter));
		addGuarantorLayout.Children.Add(guarantorSuccessLabel);

		var phoneGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Auto)),
			ColumnSpacing = 8,
			VerticalOptions = LayoutOptions.Center
		};
		var guarantorPhoneEntry = new Entry { Placeholder = "Guarantor Phone (07...)", Keyboard = Keyboard.Telephone };
		guarantorPhoneEntry.SetBinding(Entry.TextProperty, new Binding("NewGuarantorPhone", BindingMode.TwoWay));
		AddToGrid(phoneGrid, guarantorPhoneEntry, 0, 0);
		var pickButton = new Button { Text = "Pick", Padding = new Thickness(16, 12) };
		pickButton.SetBinding(Button.CommandProperty, new Binding("PickContactCommand"));
		AddToGrid(phoneGrid, pickButton, 1, 0);
		addGuarantorLayout.Children.Add(phoneGrid);

		var guarantorAmountEntry = new Entry { Placeholder = "Guarantor Amount (KES)", Keyboard = Keyboard.Numeric };
		guarantorAmountEntry.SetBinding(Entry.TextProperty, new Binding("NewGuarantorAmount", BindingMode.TwoWay));
		addGuarantorLayout.Children.Add(guarantorAmountEntry);

		var checkButton = new Button { Text = "Check Eligibility" };
		checkButton.SetBinding(Button.CommandProperty, new Binding("CheckGuarantorCommand"));
		addGuarantorLayout.Children.Add(checkButton);

		var checkResultLabel = new Label { TextColor = Colors.Green };
		checkResultLabel.SetBinding(Label.TextProperty, new Binding("CheckGuarantorSuccessMessage"));
		checkResultLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsGuarantorCheckDone"));
		addGuarantorLayout.Children.Add(checkResultLabel);

		var addToListButton = new Button { Text = "Add Guarantor To List" };
		addToListButton.SetBinding(Button.CommandProperty, new Binding("AddGuarantorToListCommand"));
		addToListButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsGuarantorCheckDone"));
		addGuarantorLayout.Children.Add(addToListButton);

		var newGuarantorList = new CollectionView { Margin = new Thickness(5) };
		newGuarantorList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("NewGuarantors"));
		newGuarantorList.ItemTemplate = CreateGuarantorItemTemplate();
		addGuarantorLayout.Children.Add(newGuarantorList);

		var submitButton = new Button { Text = "Submit All Guarantors" };
		submitButton.SetBinding(Button.CommandProperty, new Binding("SubmitGuarantorsCommand"));
		submitButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("HasNewGuarantors"));
		addGuarantorLayout.Children.Add(submitButton);

		guarantorSection.Children.Add(addGuarantorLayout);
		content.Children.Add(guarantorSection);

		content.Children.Add(new BoxView { HeightRequest = 40, Opacity = 0 });

		mainScroll.Content = content;
		Content = mainScroll;
	}

	private static BoxView CreateSeparator()
	{
		var separator = new BoxView { HeightRequest = 1 };
		separator.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.LightGray, Colors.DarkGray);
		return separator;
	}

	private static ColumnDefinitionCollection CreateStatementColumns()
	{
		// Star weights 1.5, 0.8, 0.8 and 1 share the width, so Description takes 1.5/4.1, about
		// 37%.
		return new ColumnDefinitionCollection(
			new ColumnDefinition(new GridLength(1.5, GridUnitType.Star)),
			new ColumnDefinition(new GridLength(0.8, GridUnitType.Star)),
			new ColumnDefinition(new GridLength(0.8, GridUnitType.Star)),
			new ColumnDefinition(GridLength.Star));
	}

	/// <summary>
	/// Sets the attached column and row before adding the view to the grid.
	/// </summary>
	private static void AddToGrid(Grid grid, View view, int column, int row)
	{
		Grid.SetColumn(view, column);
		Grid.SetRow(view, row);
		grid.Children.Add(view);
	}
}
