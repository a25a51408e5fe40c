/*
 * Builds the item template for the page's guarantor list. Each item is a themed frame with a
 * header row of name and approval status, then lines for member number and guaranteed amount. All
 * labels bind to LoanStatementGuarantorDto property names, so items need that shape as their
 * binding context.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SaccoMobileApp.Models;

namespace SaccoMobileApp.Views.Member;

public partial class LoanDetailPage : ContentPage
{
	private DataTemplate CreateGuarantorTemplate()
	{
		return new DataTemplate(() =>
		{
			var frame = new Frame
			{
				Padding = new Thickness(10),
				Margin = new Thickness(0, 5),
				CornerRadius = 8
			};
			// Border colour follows the app's light or dark theme.
			frame.SetAppThemeColor(Microsoft.Maui.Controls.Frame.BorderColorProperty, Colors.LightGray, Colors.DarkGray);

			var stack = new VerticalStackLayout
			{
				Spacing = 4
			};

			// The star column gives the name the leftover width, and the auto column sizes the
			// status to its text.
			var headerGrid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition(GridLength.Star),
					new ColumnDefinition(GridLength.Auto)
				}
			};

			var nameLabel = new Label
			{
				FontAttributes = FontAttributes.Bold,
				FontSize = 16
			};
			Grid.SetColumn(nameLabel, 0);
			nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(LoanStatementGuarantorDto.GuarantorName)));
			headerGrid.Children.Add(nameLabel);

			var statusLabel = new Label
			{
				FontAttributes = FontAttributes.Bold,
				FontSize = 14
			};
			Grid.SetColumn(statusLabel, 1);
			statusLabel.SetBinding(Label.TextProperty, new Binding(nameof(LoanStatementGuarantorDto.ApprovalStatus)));

			object statusConverter;
			// Page resources are searched first, then application resources. If neither holds an
			// IValueConverter under this key, the colour binding gets no converter.
			if (!Resources.TryGetValue("StatusColor", out statusConverter))
				Application.Current?.Resources.TryGetValue("StatusColor", out statusConverter);
			statusLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(LoanStatementGuarantorDto.ApprovalStatus), converter: statusConverter as IValueConverter));
			headerGrid.Children.Add(statusLabel);

			stack.Children.Add(headerGrid);

			var memberLabel = new Label
			{
				FontSize = 12,
				TextColor = Colors.Gray
			};
			memberLabel.SetBinding(Label.TextProperty, new Binding(nameof(LoanStatementGuarantorDto.GuarantorId), stringFormat: "Member No: {0}"));
			stack.Children.Add(memberLabel);

			var amountLabel = new Label
			{
				FontSize = 12,
				TextColor = Colors.Gray
			};
			// N2 shows two decimals with group separators, so 15000 shows as "Amount: KES
			// 15,000.00" in an English culture.
			amountLabel.SetBinding(Label.TextProperty, new Binding(nameof(LoanStatementGuarantorDto.AmountGuaranteed), stringFormat: "Amount: KES {0:N2}"));
			stack.Children.Add(amountLabel);

			frame.Content = stack;
			return frame;
		});
	}
}
