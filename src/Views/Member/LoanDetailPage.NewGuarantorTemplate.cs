/*
 * Builds a list item template for guarantor entries: each item is a rounded, bordered card with
 * one label that reads "Add <member number> for KES <amount>", filled from the item's fields.
 */
using SaccoMobileApp.Helpers;
using SaccoMobileApp.Models;
using SaccoMobileApp.ViewModels.Member;

namespace SaccoMobileApp.Views.Member;

public partial class LoanDetailPage : ContentPage
{
    private static DataTemplate CreateGuarantorItemTemplate()
    {
        // The factory runs once for each item shown, so every card gets its own spans, and its
        // bindings resolve against that item.
        return new DataTemplate(() =>
        {
            var memberNoSpan = new Span { FontAttributes = FontAttributes.Bold };
            memberNoSpan.SetBinding(Span.TextProperty, new Binding(nameof(GuarantorEntryDto.GuarantorMemberNo)));

            var amountSpan = new Span { FontAttributes = FontAttributes.Bold };
            // An AmountGuaranteed of 25000 shows as "KES 25,000.00" under a culture that uses
            // commas as group separators.
            amountSpan.SetBinding(Span.TextProperty, new Binding(nameof(GuarantorEntryDto.AmountGuaranteed), stringFormat: "KES {0:N2}"));

            var formattedText = new FormattedString();
            formattedText.Spans.Add(new Span { Text = "Add " });
            formattedText.Spans.Add(memberNoSpan);
            formattedText.Spans.Add(new Span { Text = " for " });
            formattedText.Spans.Add(amountSpan);

            var label = new Label { FormattedText = formattedText };

            var card = new Frame
            {
                Padding = new Thickness(8),
                Margin = new Thickness(0, 2),
                CornerRadius = 5,
                Content = label
            };
            // The border is light gray in the light theme and dark gray in the dark theme.
            card.SetAppThemeColor(Microsoft.Maui.Controls.Frame.BorderColorProperty, Colors.LightGray, Colors.DarkGray);

            return card;
        });
    }
}
