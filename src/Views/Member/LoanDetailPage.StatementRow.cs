/*
 * Builds in code the visual row for one loan statement line: a grid whose first column stacks a
 * wrapped description over a themed date, followed by three right-aligned amount columns. Every
 * cell binds by property name to LoanStatementLineDto, so the row shows whatever binding context
 * it is given.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SaccoMobileApp.Models;

namespace SaccoMobileApp.Views.Member;

public partial class LoanDetailPage : ContentPage
{
    // Row of the statement list: description and date, then debit, credit and balance.
    static object CreateStatementRow()
    {
        // Star weights 1.5, 0.8, 0.8 and 1 sum to 4.1, so the description gets about 37% of the
        // width, debit and credit about 20% each, and balance about 24%.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(1.5, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0.8, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0.8, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Star)),
            Padding = new Thickness(5, 8)
        };

        var descriptionStack = new VerticalStackLayout { Spacing = 2 };
        Grid.SetColumn(descriptionStack, 0);

        var descriptionLabel = new Label { FontSize = 14, LineBreakMode = LineBreakMode.WordWrap };
        descriptionLabel.SetBinding(Label.TextProperty, new Binding(nameof(LoanStatementLineDto.Description)));
        descriptionStack.Children.Add(descriptionLabel);

        var dateLabel = new Label { FontSize = 12 };
        // Shows TranDate as two-digit day, abbreviated month name and four-digit year joined by
        // hyphens; the month name follows the current culture.
        dateLabel.SetBinding(Label.TextProperty, new Binding(nameof(LoanStatementLineDto.TranDate), stringFormat: "{0:dd-MMM-yyyy}"));
        // First color applies in the light theme, second in the dark theme.
        dateLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Gray, Colors.LightGray);
        descriptionStack.Children.Add(dateLabel);

        grid.Children.Add(descriptionStack);

        // Debit label
        grid.Children.Add(AmountLabel(nameof(LoanStatementLineDto.Debit), 1, false));
        // Credit label
        grid.Children.Add(AmountLabel(nameof(LoanStatementLineDto.Credit), 2, false));
        // Balance label
        grid.Children.Add(AmountLabel(nameof(LoanStatementLineDto.Balance), 3, true));

        return grid;

        // Shared by the debit, credit and balance cells; N2 renders 1234.5 as 1,234.50 under an
        // English culture.
        static Label AmountLabel(string path, int column, bool bold)
        {
            var label = new Label
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            if (bold)
                label.FontAttributes = FontAttributes.Bold;
            Grid.SetColumn(label, column);
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: "{0:N2}"));
            return label;
        }
    }
}
